// The game's scene, built in code as the engine would load it from the scene file: objects,
// components, their serialized fields and the buttons' click targets. The start and the tests
// both load it through this class.
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Builds the whole hierarchy under one root and keeps two lists beside the serialized fields:
/// panels, whose showing and hiding the start prints, and covers, which Click treats as blocking
/// what lies before them. Every object must exist before it is handed to a field, which sets the
/// order of steps inside Build.
/// </summary>
public class GameScene {
	/// <summary>
	/// Order matters: Build picks displays by index (0 InGame, 1 MainMenu, 2 Settings, 4 Upgrade, 5
	/// SelectChapter, 6 LoadingScreen, 7 Hints) and gives Back buttons from index 2 on. The same
	/// list goes to the controller as gameDisplays, and these names are also the strings the
	/// ChangeDisplays components pass on.
	/// </summary>
	public static readonly string[] DisplayNames = { "InGame", "MainMenu", "Settings", "Credits", "Upgrade", "SelectChapter", "LoadingScreen", "Hints" };

	public MessageDisplayController controller;
	public MessageViewer viewer;
	public GameObject messageDisplayPanel, responseDisplayPanel, messageResponseDisplay, customInput, npcBusyDisplay, timedInputDisplay, hurryPanel, ratingRequest, colorPaywall, hintsSuggestion, credits;
	public Scrollbar mainScrollBar;
	public Text txtFinalNote;
	public UI_AnimatorFromFolder cover;
	/// <summary>
	/// Filled in DisplayNames order, one object per name.
	/// </summary>
	public List<GameObject> displays = new List<GameObject>();
	/// The objects whose showing and hiding the start reports.
	public List<GameObject> panels = new List<GameObject>();
	/// Panels that, while shown, take the clicks meant for what they cover: the objects before
	/// them under the same parent, as later siblings are drawn on top.
	public List<GameObject> covers = new List<GameObject>();

	GameObject root;

	/// Loads the scene with the given debug flags of the controller switched on. A new load drops
	/// the engine's objects and the dialogue runner's handlers, as the engine's reload does.
	public static GameScene Load(params string[] debugFlags) {
		EngineLoop.Reset();
		Dialoguer.events = new DialoguerEvents();
		GameScene scene = new GameScene();
		scene.Build(debugFlags);
		return scene;
	}

	void Build(string[] debugFlags) {
		root = new GameObject("Scene");
		// While the root is inactive, every object below reports activeInHierarchy false, so
		// FindObjectsOfType and GameObject.Find see none of them until the end of Build switches
		// the root on.
		root.SetActive(false);

		GameObject prefabs = Add("Prefabs", root);
		// Stays inactive after the root is switched on, since activeInHierarchy also needs each
		// object's own flag. So the bubble and choice templates are never found, printed or
		// clicked.
		prefabs.SetActive(false);
		Image msgSent = Bubble("MsgSent", prefabs);
		Image systemMsg = Bubble("SystemMsg", prefabs);
		Image msgReceived = Bubble("MsgReceived", prefabs);
		GameObject receivedText = msgReceived.transform.FindChild("Text").gameObject;
		Button link = receivedText.AddComponent<Button>();
		// The link sits on the bubble's own Text object, which is why Label falls back to the
		// button's own Text. While disabled it is still returned by FindObjectsOfType, so a click
		// reaches it and the start reports that it can't be pressed.
		link.enabled = false;
		link.onClick.AddListener(receivedText.AddComponent<NS_LinkManager>().OpenWebLink);
		Button response = Labelled("Response", prefabs, string.Empty);
		response.onClick.AddListener(response.gameObject.AddComponent<reportPlayerResponse>().ProcessChoice);


		GameObject gui = Add("GUI_Display", root);
		controller = gui.AddComponent<MessageDisplayController>();
		AudioSource background = gui.AddComponent<AudioSource>();
		// The effects source gets its own child because GetComponent<AudioSource> on GUI_Display
		// returns the first one added, the background source.
		Add("SoundEffects", gui).AddComponent<AudioSource>();
		Set(gui.AddComponent<Fading>(), "fadeOverlay", Overlay("Fade", root));

		GameObject viewerObject = Add("MessageViewer", root);
		viewer = viewerObject.AddComponent<MessageViewer>();
		Set(viewerObject.AddComponent<Fading>(), "fadeOverlay", Overlay("ViewerFade", root));

		foreach (string name in DisplayNames) {
			GameObject display = Add(name, root);
			// Only the game and loading screens start shown. LoadingScreen comes after InGame
			// under the root and is a cover, so until it hides, every InGame button counts as
			// covered.
			display.SetActive(name == "InGame" || name == "LoadingScreen");
			displays.Add(display);
			panels.Add(display);
			covers.Add(display);
		}
		// These indexes follow DisplayNames; reordering that array without changing them wires the
		// wrong screens.
		GameObject inGame = displays[0], mainMenu = displays[1], settings = displays[2], selectChapter = displays[5], loading = displays[6], hints = displays[7];

		// In game: the conversation, the choices, the typed input and the panels over them.
		GameObject topSection = Add("TopSection", inGame);
		ScrollRect scrollRect = topSection.AddComponent<ScrollRect>();
		// The start prints a text as a bubble only when its holder is a direct child of
		// messageDisplayPanel, and as a choice only when the holder is a direct child of
		// responseDisplayPanel.
		messageDisplayPanel = Add("MessageDisplayPanel", topSection);
		Add("Header", messageDisplayPanel);
		GameObject loadingAnimation = Add("LoadingAnimation", messageDisplayPanel);
		loadingAnimation.AddComponent<Image>();
		UI_Animator typing = loadingAnimation.AddComponent<UI_Animator>();
		typing.images = new Sprite[] { new Sprite { name = "dot1" }, new Sprite { name = "dot2" }, new Sprite { name = "dot3" } };
		loadingAnimation.SetActive(false);

		messageResponseDisplay = Add("MessageResponseDisplay", inGame);
		responseDisplayPanel = Add("ResponseDisplayPanel", Add("Viewport", messageResponseDisplay));
		messageResponseDisplay.SetActive(false);
		panels.Add(messageResponseDisplay);

		GameObject scrollBarObject = Add("MainScrollBar", inGame);
		mainScrollBar = scrollBarObject.AddComponent<Scrollbar>();
		scrollRect.verticalScrollbar = mainScrollBar;
		RestrainScrolling restrain = scrollBarObject.AddComponent<RestrainScrolling>();
		restrain.mainScrollBar = mainScrollBar;
		restrain.Gviewer = viewerObject;
		GameObject quickScrollBar = Add("QuickScrollBar", inGame);
		quickScrollBar.AddComponent<Image>();

		Button reply = Labelled("MessageDisplayButton", inGame, "Reply");
		reply.onClick.AddListener(viewer.toggleResponseDisplay);
		Button returnToMenu = Labelled("ReturnToMainMenu", inGame, "Menu");
		// Change adds a ChangeDisplays on the button's own object, and the listener is that
		// component's method, so the switch goes through the controller.
		returnToMenu.onClick.AddListener(Change(returnToMenu.gameObject, "InGame", "MainMenu").ChangeDisplay);

		customInput = Add("CustomInput", inGame);
		customInput.AddComponent<InputField>();
		customInput.AddComponent<Animator>();
		customInput.SetActive(false);
		panels.Add(customInput);

		GameObject[] clickHints = { Add("ClickHint1", inGame), Add("ClickHint2", inGame) };
		foreach (GameObject hint in clickHints) {
			hint.AddComponent<Text>().text = "Tap Reply to answer";
		}

		npcBusyDisplay = Panel("NPCBusyDisplay", inGame);
		Add("TimeLeft", npcBusyDisplay).AddComponent<Text>();
		hurryPanel = Panel("HurryPanel", npcBusyDisplay);
		Button hurry = Labelled("Hurry", npcBusyDisplay, "Hurry");
		hurry.onClick.AddListener(() => hurryPanel.SetActive(true));
		GameObject hurryAdam = Add("HurryAdam", hurryPanel);
		NS_HurryAdam hurryScript = hurryAdam.AddComponent<NS_HurryAdam>();
		Set(hurryScript, "yourNumFlubs", Add("YourFlubs", hurryAdam).AddComponent<Text>());
		Set(hurryScript, "_controller", controller);
		// This ChangeDisplays is wired to no button; only the script holds it.
		Set(hurryScript, "changeDisplays", Change(hurryAdam, "InGame", "Upgrade"));
		Labelled("UseAFlubberton", hurryAdam, "Use a flubberton").onClick.AddListener(hurryScript.UseAFlubberton);
		Labelled("PlayAnAd", hurryAdam, "Watch an ad").onClick.AddListener(hurryScript.PlayAnAd);
		Labelled("WaitForAdam", hurryAdam, "Wait").onClick.AddListener(hurryScript.WaitForAdam);
		npcBusyDisplay.SetActive(false);
		// Both start hidden. hurryPanel is switched off on its own flag too, so showing
		// npcBusyDisplay leaves it hidden until Hurry is clicked.
		hurryPanel.SetActive(false);

		timedInputDisplay = Panel("TimedInputDisplay", inGame);
		Add("TimeLeft", timedInputDisplay).AddComponent<Text>();
		timedInputDisplay.SetActive(false);

		txtFinalNote = Add("FinalNote", inGame).AddComponent<Text>();
		credits = Panel("CreditsRoll", inGame);
		Add("Names", credits).AddComponent<Text>().text = "Made by the team";
		credits.SetActive(false);
		GameObject staticDisplay = Panel("StaticDisplay", inGame), notAvailable = Panel("NotAvailableDisplay", inGame), emailUs = Panel("EmailUs", inGame);
		Add("Prompt", notAvailable).AddComponent<Text>().text = "User is not available";
		Add("Prompt", emailUs).AddComponent<Text>().text = "Tell us what you thought: email the team";
		staticDisplay.SetActive(false);
		notAvailable.SetActive(false);
		emailUs.SetActive(false);

		RateUs rateUs = Add("RateUs", inGame).AddComponent<RateUs>();
		ratingRequest = Panel("RatingRequest", rateUs.gameObject);
		Add("Prompt", ratingRequest).AddComponent<Text>().text = "Enjoying the game? Rate us!";
		Labelled("NotNow", ratingRequest, "Not now").onClick.AddListener(() => ratingRequest.SetActive(false));
		ratingRequest.SetActive(false);
		covers.Add(ratingRequest);
		Set(rateUs, "ratingRequest", ratingRequest);

		// The menu and the screens it leads to.
		ChangeButton(mainMenu, "Play", "MainMenu", "InGame");
		ChangeButton(mainMenu, "Chapters", "MainMenu", "SelectChapter");
		ChangeButton(mainMenu, "Settings", "MainMenu", "Settings");
		ChangeButton(mainMenu, "Credits", "MainMenu", "Credits");
		ChangeButton(mainMenu, "Hints", "MainMenu", "Hints");
		// Indexes 0 and 1 get no Back button, and LoadingScreen gets none either. For example, i =
		// 4 adds a Back under Upgrade that leaves Upgrade for MainMenu.
		for (int i = 2; i < DisplayNames.Length; i++) {
			if (DisplayNames[i] != "LoadingScreen") {
				ChangeButton(displays[i], "Back", DisplayNames[i], "MainMenu");
			}
		}

		GameObject chapterSelection = Add("Chapters", selectChapter);
		for (int i = 0; i <= MessageDisplayController.INDEX_OF_FINAL_DIALOGUE; i++) {
			// A copy per pass: without it the lambdas would share i and all pass its value after
			// the loop ends. Labels are 1-based, the argument 0-based, and the bound is inclusive,
			// so a final index of 3 gives Chapter 1 to Chapter 4, calling SelectChapter(0) to
			// SelectChapter(3).
			int chapter = i;
			Labelled("Chapter " + (i + 1), chapterSelection, "Chapter " + (i + 1)).onClick.AddListener(() => controller.SelectChapter(chapter));
		}

		GameObject sliderObject = Add("TypingSpeed", settings);
		Slider slider = sliderObject.AddComponent<Slider>();
		slider.maxValue = 0.2f;
		slider.value = 0.075f;
		SetTypingSpeed typingSpeed = sliderObject.AddComponent<SetTypingSpeed>();
		Set(typingSpeed, "_Controller", controller);
		slider.onValueChanged.AddListener(value => typingSpeed.UpdateTypingSpeed());
		Labelled("Reset", settings, "Reset game").onClick.AddListener(controller.ResetGame);

		GameObject colors = Add("MessageColors", settings);
		NS_UnlockMessageColors unlock = colors.AddComponent<NS_UnlockMessageColors>();
		NS_SetMessageColor setColor = colors.AddComponent<NS_SetMessageColor>();
		setColor._Viewer = viewer;
		// One row per entry of pairNames, sent colour first; rows and names must match in count,
		// as i indexes both.
		Color[,] pairs = { { Color.white, Color.white }, { new Color(0.2f, 0.6f, 1f), new Color(0.9f, 0.9f, 0.9f) }, { new Color(1f, 0.4f, 0.7f), new Color(1f, 0.9f, 0.5f) } };
		string[] pairNames = { "Plain", "Ocean", "Candy" };
		setColor.buttons = new GameObject[pairNames.Length];
		for (int i = 0; i < pairNames.Length; i++) {
			// Child 0 holds the sent colour, and its child 0 the received one.
			GameObject pairObject = Add(pairNames[i], colors);
			Button pair = pairObject.AddComponent<Button>();
			pairObject.AddComponent<RawImage>().enabled = false;
			GameObject sent = Add("Sent", pairObject);
			sent.AddComponent<Image>().color = pairs[i, 0];
			Add("Received", sent).AddComponent<RawImage>().color = pairs[i, 1];
			setColor.buttons[i] = pair.gameObject;
			GameObject caller = pair.gameObject;
			// caller is declared inside the loop, so each listener gets its own button object.
			pair.onClick.AddListener(() => setColor.setColor(caller));
		}

		// The pay wall is the last child, so it covers the colour buttons until they are bought.
		colorPaywall = Panel("ColorPaywall", colors);
		covers.Add(colorPaywall);
		Set(unlock, "paywall", colorPaywall);
		Set(unlock, "numFlubs", Add("Flubbertons", colors).AddComponent<Text>());
		Set(unlock, "changeDisplays", Change(colors, "Settings", "Upgrade"));
		Labelled("Unlock", colorPaywall, "Unlock colours").onClick.AddListener(unlock.TryPurchase);

		// Index 4 is Upgrade, the screen both purchase paths switch to.
		Add("Offer", displays[4]).AddComponent<Text>().text = "Not enough flubbertons: get more in the store";

		LoadingScreen loadingScreen = loading.AddComponent<LoadingScreen>();
		Set(loadingScreen, "_Controller", controller);
		GameObject coverObject = Add("Cover", loading);
		coverObject.AddComponent<Image>();
		cover = coverObject.AddComponent<UI_AnimatorFromFolder>();
		cover.images = new List<Sprite>();

		NS_Hints hintsScript = hints.AddComponent<NS_Hints>();
		hintsSuggestion = Panel("Suggestion", hints);
		Add("Tip", hintsSuggestion).AddComponent<Text>().text = "Stuck? Ask for a hint in the conversation.";
		Labelled("Hide", hintsSuggestion, "Hide").onClick.AddListener(hintsScript.HideSuggestion);
		Set(hintsScript, "HintsSuggestion", hintsSuggestion);
		Set(hintsScript, "numberOfFlubbertons", Add("Flubbertons", hints).AddComponent<Text>());

		// The viewer's and the controller's serialized fields.
		Set(viewer, "_Controller", controller);
		Set(viewer, "EmailUs", emailUs);
		Set(viewer, "MessagingDisplay", topSection);
		Set(viewer, "messageDisplayPanel", messageDisplayPanel);
		Set(viewer, "InGame", inGame);
		Set(viewer, "StaticDisplay", staticDisplay);
		Set(viewer, "NotAvailableDisplay", notAvailable);
		viewer.loadingAnimation = loadingAnimation;
		Set(viewer, "TopSection", topSection);
		Set(viewer, "returnToMainMenuButton", returnToMenu.gameObject);
		Set(viewer, "quickScrollBar", quickScrollBar);
		Set(viewer, "MessageResponseDisplay", messageResponseDisplay);
		Set(viewer, "MessageDisplayButton", reply);
		Set(viewer, "MessageResponseButtonText", reply.transform.FindChild("Text").GetComponent<Text>());
		Set(viewer, "customInput", customInput.GetComponent<InputField>());

		Set(controller, "msgSentPrefab", msgSent);
		Set(controller, "systemMsgPrefab", systemMsg);
		Set(controller, "msgReceivedPrefab", msgReceived);
		Set(controller, "msgResponsePrefab", response);
		Set(controller, "messageDisplayPanel", messageDisplayPanel);
		Set(controller, "responseDisplayPanel", responseDisplayPanel);
		Set(controller, "_MessageViewer", viewer);
		Set(controller, "loadingScreen", loadingScreen);
		Set(controller, "gameDisplays", displays);
		Set(controller, "mainScrollBar", mainScrollBar);
		Set(controller, "NPCBusyDisplay", npcBusyDisplay);
		Set(controller, "TimedInputDisplay", timedInputDisplay);
		Set(controller, "txtFinalNote", txtFinalNote);
		Set(controller, "credits", credits);
		Set(controller, "chapterSelection", chapterSelection);
		Set(controller, "UserRatingRequest", rateUs);
		controller.clickHints = clickHints;
		foreach (string clip in new[] { "AC_staticSounds", "AC_peppersTheme", "AC_msgRecieved", "AC_msgSent", "AC_error" }) {
			Set(controller, clip, new AudioClip { name = clip });
		}
		background.clip = new AudioClip { name = "Theme" };
		// Each flag must name a field of the controller. An unknown name throws
		// MissingFieldException, and a field that can't hold a bool makes FieldInfo.SetValue
		// throw.
		foreach (string flag in debugFlags) {
			Set(controller, flag, true);
		}

		// Loaded: every object wakes as the scene becomes active.
		root.SetActive(true);
	}

	/// Runs frames of the given length until that much game time has passed.
	public void Run(float seconds, float frame = 1 / 30f) {
		// The last frame may go past the target: Run(0.1f, 0.04f) steps at 0, 0.04 and 0.08, three
		// frames or 0.12 s. Zero or less runs none.
		for (float passed = 0; passed < seconds; passed += frame) {
			EngineLoop.Step(frame);
		}
	}

	/// A player's click: the first shown button, not covered, whose object name or label is the
	/// given one; else a label drawn with GUI.Button. Returns the button, or null.
	public Button Click(string label) {
		// Buttons come in EngineLoop's list order, so on a shared name or label the one added
		// first wins. Only buttons on active objects are listed, enabled or not, and interactable
		// is not checked.
		foreach (Button button in Object.FindObjectsOfType<Button>()) {
			if ((button.name == label || Label(button) == label) && !Covered(button.transform)) {
				button.Click();
				return button;
			}
		}
		// Labels drawn with GUI have no Button component, so the name goes to GUI.Click, and null
		// is returned whether it matched or not.
		GUI.Click(label);
		return null;
	}

	/// A button's label: its child "Text", or its own text (a bubble's link).
	public static string Label(Button button) {
		// FindChild looks only at direct children, so a label deeper down is not found and the
		// button's own Text is tried.
		Transform text = button.transform.FindChild("Text");
		Text label = text == null ? button.GetComponent<Text>() : text.GetComponent<Text>();
		return label == null ? null : label.text;
	}

	bool Covered(Transform node) {
		// Walks up from the button; at each level, any sibling after the current node that is
		// itself active and listed in covers hides it. Example: a pair button under MessageColors
		// is covered while ColorPaywall, its later sibling, is active.
		for (; node.parent != null; node = node.parent) {
			bool after = false;
			foreach (Transform sibling in node.parent) {
				if (after && sibling.gameObject.activeSelf && covers.Contains(sibling.gameObject)) {
					return true;
				}
				// Set after the test, so the node itself and siblings before it are never counted.
				after = after || sibling == node;
			}
		}
		return false;
	}

	/// A player's typing into the input field on screen; false when none is shown.
	public bool Type(string text) {
		InputField[] fields = Object.FindObjectsOfType<InputField>();
		if (fields.Length > 0) {
			// If several fields are shown, the first one found gets the text.
			fields[0].text = text;
		}
		return fields.Length > 0;
	}

	/// A player's move of the slider on screen; false when none is shown.
	public bool Slide(float value) {
		Slider[] sliders = Object.FindObjectsOfType<Slider>();
		if (sliders.Length > 0) {
			sliders[0].value = value;
		}
		return sliders.Length > 0;
	}

	static GameObject Add(string name, GameObject parent) {
		GameObject child = new GameObject(name);
		child.transform.SetParent(parent.transform, false);
		return child;
	}

	/// A black overlay, clear until a fade.
	static Image Overlay(string name, GameObject parent) {
		Image overlay = Add(name, parent).AddComponent<Image>();
		// Alpha 0 makes it clear; Fading raises the alpha to darken the screen.
		overlay.color = new Color(0, 0, 0, 0);
		return overlay;
	}

	GameObject Panel(string name, GameObject parent) {
		GameObject panel = Add(name, parent);
		// Registered for the start's reports only, not as a cover.
		panels.Add(panel);
		return panel;
	}

	static Image Bubble(string name, GameObject parent) {
		Image bubble = Add(name, parent).AddComponent<Image>();
		Add("Text", bubble.gameObject).AddComponent<Text>();
		return bubble;
	}

	static Button Labelled(string name, GameObject parent, string label) {
		GameObject buttonObject = Add(name, parent);
		buttonObject.AddComponent<Image>();
		Add("Text", buttonObject).AddComponent<Text>().text = label;
		return buttonObject.AddComponent<Button>();
	}

	/// <summary>
	/// Each call adds a new ChangeDisplays to the holder, with the controller and both display
	/// names set as a scene file would.
	/// </summary>
	ChangeDisplays Change(GameObject holder, string leave, string enter) {
		ChangeDisplays change = holder.AddComponent<ChangeDisplays>();
		Set(change, "_Controller", controller);
		Set(change, "displayToLeave", leave);
		Set(change, "displayToEnter", enter);
		return change;
	}

	void ChangeButton(GameObject display, string name, string leave, string enter) {
		Button button = Labelled(name, display, name);
		button.onClick.AddListener(Change(button.gameObject, leave, enter).ChangeDisplay);
	}

	/// Fills a serialized field, private ones too, as the engine does when it loads a scene.
	static void Set(object target, string field, object value) {
		// Walks the base classes because GetField with NonPublic does not return private fields
		// declared on a base type.
		for (System.Type type = target.GetType(); type != null; type = type.BaseType) {
			FieldInfo info = type.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			if (info != null) {
				info.SetValue(target, value);
				return;
			}
		}
		// Reached when no type in the chain declares the field.
		throw new System.MissingFieldException(target.GetType().Name, field);
	}
}
