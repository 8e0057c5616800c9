/*
 * Covers the features that keep values in PlayerPrefs: the typing-speed slider, bubble colours
 * bought with Flubbertons, the hints balance, the reset and the debug flags. Each test seeds
 * PlayerPrefs, opens a screen through OpenSettings or a button, and checks both the scene and the
 * saved keys. Several tests reload to show the value is read back on the next start.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class SettingsTests : PlayTest {
	void OpenSettings() {
		Run(1);
		Click("Settings");
		Run(1);
	}

	/// <summary>
	/// The Text lookup is null-safe, so children without a Text child are skipped. A repeated line
	/// resolves to its latest bubble.
	/// </summary>
	Image Bubble(string text) => scene.messageDisplayPanel.transform.Cast<Transform>()
		.Last(b => b.FindChild("Text")?.GetComponent<Text>().text == text).GetComponent<Image>();

	[Fact]
	public void TypingSpeedSliderIsUsedSavedAndReadBackOnTheNextStart() {
		Load();
		OpenSettings();
		// The slider sets the speed at once and saves it as the string "0.1".
		Assert.True(scene.Slide(0.1f));
		Assert.Equal(0.1, scene.controller.typingSpeed, 5);
		Assert.Equal("0.1", PlayerPrefs.GetString("TypingSpeed"));
		Load();
		Run(1);
		Assert.Equal(0.1, scene.controller.typingSpeed, 5);
	}

	[Fact]
	public void SavedTypingSpeedStaysPointOneUnderADecimalCommaCulture() {
		CultureInfo culture = CultureInfo.CurrentCulture;
		try {
			// de-DE uses a decimal comma, yet "0.1" must still read as 0.1 and a new speed must
			// save with a point. The finally restores the culture for the later tests.
			CultureInfo.CurrentCulture = new CultureInfo("de-DE");
			PlayerPrefs.SetString("TypingSpeed", "0.1");
			Load();
			Run(1);
			Assert.Equal(0.1, scene.controller.typingSpeed, 5);
			Click("Settings");
			Run(1);
			Assert.Equal(0.1, scene.controller.typingSpeed, 5);
			scene.Slide(0.15f);
			Assert.Equal("0.15", PlayerPrefs.GetString("TypingSpeed"));
		} finally {
			CultureInfo.CurrentCulture = culture;
		}
	}

	[Fact]
	public void FiveFlubbertonsBuyColoursAndThePickedPairTintsBubblesAfterARestart() {
		PlayerPrefs.SetInt("NUM_FLUBS", 5);
		Load("DEBUG_SKIP_INTRO", "DEBUG_SKIP_DIALOGUE");
		OpenSettings();
		// Before buying, the Ocean colour can't be clicked, so Click returns null.
		Assert.Null(scene.Click("Ocean"));
		// With exactly 5 Flubbertons, Unlock spends all 5, sets BOUGHT_COLOR to 1 and hides the
		// paywall.
		Click("Unlock");
		Assert.Equal(0, PlayerPrefs.GetInt("NUM_FLUBS"));
		Assert.Equal(1, PlayerPrefs.GetInt("BOUGHT_COLOR"));
		Assert.False(scene.colorPaywall.activeSelf);
		Click("Candy");
		Click("Ocean");
		Transform colors = scene.colorPaywall.transform.parent, ocean = colors.FindChild("Ocean").GetChild(0);
		// Only the last picked pair shows its highlight, so Candy then Ocean leaves Ocean on.
		Assert.Equal(new[] { false, true, false }, new[] { "Plain", "Ocean", "Candy" }.Select(n => colors.FindChild(n).GetComponent<RawImage>().enabled));
		Color sent = ocean.GetComponent<Image>().color, received = ocean.GetChild(0).GetComponent<RawImage>().color;
		// The pair is saved as eight floats, sent then received, each in RGBA order. The default
		// of -1 makes a missing key fail the match.
		Assert.Equal(new[] { sent.r, sent.g, sent.b, sent.a, received.r, received.g, received.b, received.a },
			new[] { "SENT", "RECEIVED" }.SelectMany(side => "RGBA".Select(c => PlayerPrefs.GetFloat("MESSAGE_COLOR_" + side + "_" + c, -1))));

		Click("Back");
		Run(1);
		Click("Play");
		Run(1);
		Choose("Too long, didn't read.");
		Run(4); // opening Settings put the saved typing speed back over DEBUG_SKIP_DIALOGUE
		Choose("Sure");
		Assert.Equal(received, Bubble("Hey there!").color);
		Assert.Equal(sent, Bubble("Sure").color);

		Load("DEBUG_SKIP_INTRO", "DEBUG_SKIP_DIALOGUE");
		Run(2);
		// After the restart, the viewer reads the saved sent colour and the replayed bubbles keep
		// both tints.
		Assert.Equal(sent, scene.viewer.messageSentColor);
		Assert.Equal(received, Bubble("Hey there!").color);
		Assert.Equal(sent, Bubble("Sure").color);
	}

	[Fact]
	public void UnlockUnderFiveFlubbertonsOpensThePayWallAndSpendsNothing() {
		Load();
		OpenSettings();
		Click("Unlock");
		Run(1);
		// With no balance, and again with 4, Unlock opens display 4 and changes no saved key.
		Assert.True(scene.displays[4].activeSelf);
		Assert.False(PlayerPrefs.HasKey("NUM_FLUBS"));
		PlayerPrefs.SetInt("NUM_FLUBS", 4);
		Click("Back");
		OpenSettings();
		Click("Unlock");
		Run(1);
		Assert.True(scene.displays[4].activeSelf);
		Assert.Equal(4, PlayerPrefs.GetInt("NUM_FLUBS"));
		Assert.False(PlayerPrefs.HasKey("BOUGHT_COLOR"));
		Assert.True(scene.colorPaywall.activeSelf);
	}

	[Fact]
	public void HintsScreenShowsTheBalanceAndHideHidesTheSuggestion() {
		PlayerPrefs.SetInt("NUM_FLUBS", 3);
		Load();
		Run(1);
		Click("Hints");
		Run(1);
		Assert.Equal("3", scene.displays[7].transform.FindChild("Flubbertons").GetComponent<Text>().text);
		Click("Hide");
		Assert.False(scene.hintsSuggestion.activeSelf);
	}

	[Fact]
	public void PrintLogsDrawsTheLogOnScreenAndWithoutItTheLabelIsEmpty() {
		List<string> labels = new List<string>();
		Load("DEBUG_PRINT_LOGS");
		// onLabel collects each label drawn. With DEBUG_PRINT_LOGS the last label holds the log
		// text; without the flag, labels are still drawn but empty.
		GUILayout.onLabel = labels.Add;
		Run(1);
		Assert.Contains("\n [Log] : Starting ====", labels.Last());
		Load();
		labels.Clear();
		GUILayout.onLabel = labels.Add;
		Run(1);
		Assert.NotEmpty(labels);
		Assert.All(labels, label => Assert.True(string.IsNullOrEmpty(label)));
	}

	[Fact]
	public void ResetInSettingsClearsTheSavedProgress() {
		LaunchToChapter0();
		Choose("Sure");
		Assert.Equal("Sure", PlayerPrefs.GetString("0-1"));
		Click("Menu");
		OpenSettings();
		Click("Reset");
		Assert.Equal(-1, PlayerPrefs.GetInt("Current_Dialogue_ID"));
		Assert.Equal(-1, PlayerPrefs.GetInt("Levels_Unlocked"));
		// The "unset" default shows the answer key now holds an empty string rather than having
		// been removed.
		Assert.Equal("", PlayerPrefs.GetString("0-1", "unset"));
	}

	[Fact]
	public void UnlockAllChaptersMakesEveryChapterButtonPressable() {
		Load("DEBUG_UNLOCK_ALL_CHAPTERS");
		Run(1);
		Click("Chapters");
		Run(1);
		// With only the debug flag and no saved progress, every child under Chapters can be
		// pressed.
		Assert.All(scene.displays[5].transform.FindChild("Chapters").Cast<Transform>(), chapter => Assert.True(chapter.GetComponent<Button>().interactable));
	}
}
