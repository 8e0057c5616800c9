/*
 * Lays out a chat-style conversation screen: message bubbles stack downward in a scrollable panel,
 * response buttons stack in a separate list, and a fade switches between the two views. Two
 * running y cursors, messageDisplayY and responseDisplayY, start at fixed defaults and move down
 * by each element's scaled height plus padding; only the reset methods move them back. When a
 * custom input prompt is active, toggleResponseDisplay hands the typed text to the controller
 * instead of switching views. A loading animation is kept just below the last message.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class MessageViewer : MonoBehaviour {
	static int CHARS_PER_RESPONSE_LINE = 20;
	static int MESSAGE_PADDING = 5;
	static int MESSAGE_DISPLAY_Y_DEFAULT = -60;
	static int RESPONSE_DISPLAY_Y_DEFAULT = -100;
	/// <summary>
	/// resetMessageDisplay uses this as the message panel's height, not the response list's.
	/// </summary>
	static int RESPONSE_DISPLAY_HEIGHT = 300;

	[SerializeField] private MessageDisplayController _Controller;

	[SerializeField] private GameObject EmailUs, MessagingDisplay, messageDisplayPanel, InGame, StaticDisplay, NotAvailableDisplay;
	public GameObject loadingAnimation;
	private bool isLoading;

	private bool isMessageResponsesDisplaying, isAwaitingCustomResponse;
	[SerializeField] private GameObject TopSection, returnToMainMenuButton, quickScrollBar, MessageResponseDisplay;
	[SerializeField] private Button MessageDisplayButton;
	[SerializeField] private Text MessageResponseButtonText;
	[SerializeField] private InputField customInput;
	/// <summary>
	/// Empty means a custom reply picks the conversation path; any other value names the personal
	/// input to save.
	/// </summary>
	private string customInputTypeWeAreAwaiting = string.Empty;
	public Color messageSentColor, messageRecievedColor;

	/// <summary>
	/// Y of the next message bubble; it only decreases until resetMessageDisplay runs.
	/// </summary>
	private float messageDisplayY = MESSAGE_DISPLAY_Y_DEFAULT;
	private float responseDisplayY = RESPONSE_DISPLAY_Y_DEFAULT;

	void OnEnable() {
		Screen.orientation = ScreenOrientation.Portrait;
	}

	void Awake() {
		Dialoguer.Initialize ();
		isLoading = false;
		isMessageResponsesDisplaying = false;
		// The colours NS_SetMessageColor saved, white where nothing is saved.
		messageSentColor = new Color(PlayerPrefs.GetFloat("MESSAGE_COLOR_SENT_R", 1), PlayerPrefs.GetFloat("MESSAGE_COLOR_SENT_G", 1), PlayerPrefs.GetFloat("MESSAGE_COLOR_SENT_B", 1), PlayerPrefs.GetFloat("MESSAGE_COLOR_SENT_A", 1));
		messageRecievedColor = new Color(PlayerPrefs.GetFloat("MESSAGE_COLOR_RECEIVED_R", 1), PlayerPrefs.GetFloat("MESSAGE_COLOR_RECEIVED_G", 1), PlayerPrefs.GetFloat("MESSAGE_COLOR_RECEIVED_B", 1), PlayerPrefs.GetFloat("MESSAGE_COLOR_RECEIVED_A", 1));
	}

	public float getMessageY() {
		return messageDisplayY;
	}

	public string getCustomInputTypeWeAreAwaiting() {
		return customInputTypeWeAreAwaiting;
	}

	/// <summary>
	/// Destroy takes effect at the end of the frame, so the old response buttons are still children
	/// during this frame.
	/// </summary>
	public void setResponseDisplayButtonDisplay(bool setDisplaying) {
		MessageDisplayButton.gameObject.SetActive (setDisplaying);
		if (setDisplaying) {	//clear responses!
			GameObject buttonsHolder = MessageResponseDisplay.transform.GetChild(0).GetChild(0).gameObject;
			foreach (Transform child in buttonsHolder.transform) {
				Destroy (child.gameObject);
			}
		}
	}

	public void setStaticDisplay(bool isDisplaying) {
		StaticDisplay.SetActive (isDisplaying);
	}

	public void EmailUsDisplay() {
		EmailUs.SetActive (true);
	}


	public void setUserNotAvailableDisplay(bool isDisplaying) {
		NotAvailableDisplay.SetActive (isDisplaying);
	}
	public void setReturnToMainMenuButtonDisplay(bool setDisplaying) {
		returnToMainMenuButton.gameObject.SetActive (setDisplaying);
	}

	public void setQuickScrollBarDisplay(bool setDisplaying) {
		// Only the Image is disabled, so the scrollbar object stays active;
		// toggleResponseDisplayFade instead toggles the GameObject itself.
		quickScrollBar.GetComponent<Image> ().enabled = setDisplaying;
	}

	public void displayConversationText(Image msgDisp, string text) {
		Text textObject = msgDisp.transform.FindChild("Text").GetComponent<Text>();
		textObject.text = text;


		// Example: 75 characters gives scale 2.5 (double division), the under-4 band, offsetB 25
		// and offsetT 0.2, so the bubble is 25 + 125 = 150 tall and its text 10 + 125 = 135.
		double N_normal = 30;
		double N_response = 0;
		double M_normal = 50;

		double scale = N_response + text.Length / N_normal;
	
		// Texts under 30 characters get scale 1, so the smallest bubble is 100 tall with text 75
		// tall.
		if (scale < 1) {
			scale = 1;
		}
	
		double offsetT;
		double offsetB;

		if (scale < 2) { //normal height
			offsetB = M_normal;
			offsetT = 0.5;
		} else if (scale < 4) {
			offsetB = M_normal * .5;
			offsetT = 0.2;
		} else if (scale < 6) {
			// In this band the text is 50 shorter than the bubble.
			offsetB = M_normal * 0;
			offsetT = -1;
		} else {
			offsetB = M_normal * 0.05;
			offsetT = -2;
		}
	
		msgDisp.rectTransform.sizeDelta = new Vector2 (msgDisp.rectTransform.rect.width, (float)(offsetB + M_normal * scale));
	
		// Placed at the cursor before it moves, so the first bubble sits at -60.
		msgDisp.rectTransform.localPosition = new Vector2 (msgDisp.rectTransform.localPosition.x, messageDisplayY);
	
		Text nestedText = msgDisp.transform.GetComponentInChildren<Text>();
		// The text is two-thirds as wide as its bubble.
		nestedText.rectTransform.sizeDelta = new Vector2 (msgDisp.rectTransform.rect.width / 1.5f,
			(float)(M_normal * offsetT + M_normal * scale));

		// Height times local y scale plus 5 of padding; a 100-high bubble at scale 1 moves the
		// cursor from -60 to -165.
		float offsetForNextDisplayText = msgDisp.rectTransform.rect.height * msgDisp.rectTransform.localScale.y + MESSAGE_PADDING;
		messageDisplayY -= offsetForNextDisplayText;

		//expand display to fit bigger display!
		RectTransform rt = messageDisplayPanel.GetComponent<RectTransform>();
		// The panel grows by the same step, so the scroll area keeps pace with the stacked
		// bubbles.
		rt.sizeDelta = new Vector2(rt.sizeDelta.x, rt.sizeDelta.y + offsetForNextDisplayText);

		// Gives the scroll view a vertical velocity after each new bubble.
		TopSection.GetComponent<ScrollRect>().velocity = new Vector2(0, 150f);
	}

	public void displayResponseChoice(Button responseDisp, string text) {
		Transform t = responseDisp.transform.FindChild("Text");
		Text textObject = t.GetComponent<Text>();
		textObject.text = text;

		int N_normal = 2;
		double N_response = 0;
		// text.Length / CHARS_PER_RESPONSE_LINE is integer division: 45 characters add 2, giving
		// scale 4 and height 20 + 88 = 108.
		double scale = N_response + N_normal + text.Length / CHARS_PER_RESPONSE_LINE;
		
		// Replies under 20 characters reach scale 2.5 here, so a 10-character reply is 20 + 55 =
		// 75 tall.
		if (scale < 2.5) {
			scale = 2.5;
		}

		int offsetB = 0;
		int M_normal = 22;
		if (scale > 2) {
			offsetB += 20;
		}
		responseDisp.image.rectTransform.sizeDelta = new Vector2 (responseDisp.image.rectTransform.rect.width, (float)(offsetB + M_normal * scale));
		
		responseDisp.image.rectTransform.localPosition = new Vector2 (responseDisp.image.rectTransform.localPosition.x, responseDisplayY);
		// The text height leaves out the 20 added to the button.
		t.GetComponent<Text> ().rectTransform.sizeDelta = new Vector2 (t.GetComponent<Text> ().rectTransform.rect.width, (float)(M_normal * scale));

		float offsetForNextDisplayText = responseDisp.image.rectTransform.rect.height * responseDisp.image.rectTransform.localScale.y + MESSAGE_PADDING;
		responseDisplayY -= offsetForNextDisplayText;

		// Laying out any response choice also turns the loading animation on.
		setLoadingDisplay(true);
	}

	public void scrollToBottom() {
		TopSection.GetComponent<ScrollRect>().verticalNormalizedPosition = 0;
	}
	
	public void resetResponseDisplay() {
		responseDisplayY = RESPONSE_DISPLAY_Y_DEFAULT;
	}

	public void resetMessageDisplay() {
		messageDisplayY = MESSAGE_DISPLAY_Y_DEFAULT;
		RectTransform rt = messageDisplayPanel.GetComponent<RectTransform>();
		// Undoes the growth displayConversationText added to the message panel.
		rt.sizeDelta = new Vector2(rt.sizeDelta.x, RESPONSE_DISPLAY_HEIGHT);
	}
	public void ScrollToTop() {
		TopSection.GetComponent<ScrollRect>().verticalNormalizedPosition = 1;
	}

	public void setLoadingDisplay(bool isLoadingDesired) {
		if (!isLoadingDesired) {	//if loading is already disabled or we want it disabled 
			loadingAnimation.SetActive (false);
			isLoading = false;
		} else {					//if loading isn't already OR we want it, enable it!
			loadingAnimation.SetActive(true);
			// Sits 30 below the message cursor, under the last bubble.
			loadingAnimation.transform.localPosition = new Vector2(loadingAnimation.transform.localPosition.x, messageDisplayY - 6 * MESSAGE_PADDING);
			isLoading = true;
		}
	}
	
	/// <summary>
	/// Always returns to the conversation view, hides the response list and clears the field; the
	/// stored inputType decides where toggleResponseDisplayFade sends the text.
	/// </summary>
	internal void setCustomInputPromptDisplay(bool displayPrompt, string inputType) {
		TopSection.SetActive (true);
		MessageResponseDisplay.SetActive (false);
		isMessageResponsesDisplaying = false;
		
		customInput.gameObject.SetActive (displayPrompt);
		customInput.text = string.Empty;
		MessageResponseButtonText.text = (displayPrompt) ? "Send" : "Reply";
		isAwaitingCustomResponse = displayPrompt;
		customInputTypeWeAreAwaiting = inputType;
	}

	public void toggleResponseDisplay() {
		StartCoroutine( toggleResponseDisplayFade() );
	}

	public void ShowConvoNotResponses(){
		// Toggles only while the response list shows and no prompt is active; otherwise the toggle
		// would submit input or open the responses.
		if (!isAwaitingCustomResponse && isMessageResponsesDisplaying) {
			toggleResponseDisplay();
		}
	}

	public IEnumerator toggleResponseDisplayFade() {
		// With a prompt active no fade or view change happens, and this method leaves
		// isAwaitingCustomResponse set.
		if (isAwaitingCustomResponse) {
			//above condition doubles as a check to see if you're awaiting a response :D it only happens for custom inputs!
			if (!customInputTypeWeAreAwaiting.Equals(string.Empty)) {	//we wait for either a personalInput or a button response (not both b/c the only player input capable here rn is custom input)
				_Controller.SaveCustomPersonalInput(customInput.text, customInputTypeWeAreAwaiting);
			} else {	//customInput is for custom convo paths
				_Controller.EvaluateCustomResponse(customInput.text);
			}

		} else {										//toggle viewing
			GetComponent<Fading> ().BeginFade (false);					//fade to black
			// The view swap below runs after the controller's transition delay and after the fade
			// back has begun.
			yield return new WaitForSeconds(_Controller.getTransitionDelay ());	//wait until you're in black-land
			GetComponent<Fading> ().BeginFade (true);							//fade to reveal again

			if (isMessageResponsesDisplaying) {	//swap back to the main conversation display
				TopSection.SetActive (true);
				MessageResponseDisplay.SetActive (false);
				MessageResponseButtonText.text = "Reply";
				isMessageResponsesDisplaying = false;
		
				returnToMainMenuButton.gameObject.SetActive(true);
				quickScrollBar.gameObject.SetActive(true);
			} else {	//swap to responses display
					// Only element 1 of the controller's clickHints is checked and hidden, when it
					// is not null.
					if(_Controller.clickHints[1] != null){
						_Controller.clickHints[1].SetActive(false);
					}
					MessageResponseDisplay.SetActive (true);
					MessageResponseButtonText.text = "Return";
					isMessageResponsesDisplaying = true;

					returnToMainMenuButton.gameObject.SetActive(false);
					quickScrollBar.gameObject.SetActive(false);
			}
		}
	}

	internal void BadInputAnimation() {
		// Fires the "BadInput" trigger and clears the field; the prompt stays open.
		customInput.gameObject.GetComponent<Animator> ().SetTrigger ("BadInput");
		customInput.text = string.Empty;
	}
}
