/*
 * Checks what outlasts a restart through PlayerPrefs: settings saved as strings, saved answers
 * replayed up to LastNodeID, unlocked chapters, and the last chapter leading to the ending. Each
 * test either seeds PlayerPrefs or plays through the PlayTest helpers, then calls Load again to
 * act as a second start. The new bubbles are read from the shown list, which keeps growing across
 * loads.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ProgressTests : PlayTest {
	[Fact]
	public void TheLoadingScreenGivesWayToTheMenuAndTheSettingsAreReadBack() {
		// The settings are stored as strings, so the asserts check they are parsed into the typing
		// speed, the controller's music volume and its first child's sound volume.
		PlayerPrefs.SetString("TypingSpeed", "0.1");
		PlayerPrefs.SetString("BG_Volume", "0.3");
		PlayerPrefs.SetString("SE_Volume", "0.2");
		Load();
		Assert.True(scene.displays[6].activeSelf);
		Run(1);
		Assert.False(scene.displays[6].activeSelf);
		Assert.True(scene.displays[1].activeSelf);
		Assert.Equal(0.1, scene.controller.typingSpeed, 5);
		Assert.Equal(0.3f, scene.controller.GetComponent<AudioSource>().volume);
		Assert.Equal(0.2f, scene.controller.transform.GetChild(0).GetComponent<AudioSource>().volume);
	}

	[Fact]
	public void ASecondStartReplaysTheSavedAnswersToTheLastNodeThenPlayGoesOn() {
		LaunchToChapter0();
		Choose("Guess it");
		Type("Sam");
		Run(2);
		Assert.Equal(5, PlayerPrefs.GetInt("LastNodeID"));
		// before marks where the second start's bubbles begin in shown.
		int before = shown.Count;

		// The same PlayerPrefs are reloaded without flags. The saved answers come back as "You"
		// bubbles up to node 5, and the menu is left showing.
		Load();
		Run(3);
		Assert.Equal(new[] { "NPC: Hey there!", "NPC: Looks like the app matched us.", "NPC: So, do I get a name?", "You: Guess it",
			"NPC: I'm bad at guessing. Just tell me.", "You: Sam", "NPC: Nice to meet you, Sam!", "NPC: Do you like pizza, Sam?" }, shown.GetRange(before, shown.Count - before));
		Assert.True(scene.displays[1].activeSelf);
		Click("Play");
		Run(1);
		Choose("Not really");
		Run(5);
		Assert.Equal("NPC: Quick quiz: which city has the Eiffel Tower?", shown[shown.Count - 1]);
	}

	[Fact]
	public void CatchUpStopsAtABlankAnswer() {
		PlayerPrefs.SetInt("Current_Dialogue_ID", 0);
		PlayerPrefs.SetInt("LastNodeID", 5);
		// The blank answer saved under 0-1 makes the replay stop before it. Only the three opening
		// lines appear, and that node's choices are offered again.
		PlayerPrefs.SetString("0-1", " ");
		Load();
		Run(3);
		Assert.Equal(new[] { "NPC: Hey there!", "NPC: Looks like the app matched us.", "NPC: So, do I get a name?" }, shown);
		Assert.True(scene.displays[1].activeSelf);
		Assert.Equal(new[] { "Sure", "Guess it" }, Choices());
	}

	[Fact]
	public void FinishingAChapterUnlocksAndStartsTheNextAndTheLastLeadsToTheEnding() {
		// With 2 unlocked, Chapter 3 can be pressed, and finishing it raises the value to 3. NAME
		// is what fills Sam into the NPC's lines.
		PlayerPrefs.SetInt("Levels_Unlocked", 2);
		PlayerPrefs.SetString("NAME", "Sam");
		Load("DEBUG_SKIP_DIALOGUE");
		PickChapter("Chapter 3");
		Choose("Yes");
		Run(1);
		Assert.Equal(3, PlayerPrefs.GetInt("Levels_Unlocked"));
		Assert.Equal("NPC: One last thing, Sam: are we friends?", shown[shown.Count - 1]);
		Choose("Friends");
		Run(3);
		Assert.Equal(new[] { "NPC: Good to know.", "System: Message failed to send!" }, shown.GetRange(shown.Count - 2, 2));
		Choose("I thought I knew you");
		Run(4);
		// The ending passes from NotAvailableDisplay to StaticDisplay to the credits, each a few
		// seconds apart. The name is filled in, while AGE and PLACE appear as they stand.
		Assert.True(scene.panels.Find(panel => panel.name == "NotAvailableDisplay").activeSelf);
		Run(4);
		Assert.True(scene.panels.Find(panel => panel.name == "StaticDisplay").activeSelf);
		Run(10);
		Assert.True(scene.credits.activeSelf);
		Assert.Contains("Final Chapter: Sam, AGE", scene.txtFinalNote.text);
		Assert.Contains("Location: PLACE", scene.txtFinalNote.text);
		Run(41);
		Click("Menu");
		Run(1);
		Assert.True(scene.panels.Find(panel => panel.name == "EmailUs").activeSelf);
	}

	[Fact]
	public void LockedChaptersCantBePressedAndAnUnlockedOneStartsOnACleanScreen() {
		// Chapter 3 is still locked, so pressing it leaves display 5 up. Chapter 2 starts the
		// chapter, and a child count of 4 shows the three replayed bubbles were not kept next to
		// the two new ones.
		PlayerPrefs.SetInt("Levels_Unlocked", 1);
		PlayerPrefs.SetInt("Current_Dialogue_ID", 0);
		PlayerPrefs.SetInt("LastNodeID", 1);
		Load("DEBUG_SKIP_DIALOGUE");
		Run(2);
		Assert.Equal(3, shown.Count);
		Click("Chapters");
		Run(1);
		Click("Chapter 3");
		Run(1);
		Assert.True(scene.displays[5].activeSelf);
		Click("Chapter 2");
		Run(2);
		Assert.False(scene.displays[5].activeSelf);
		Assert.Equal(new[] { "NPC: Hi again, NAME.", "NPC: What do you like most about me?" }, shown.GetRange(3, 2));
		Assert.Equal(4, scene.messageDisplayPanel.transform.childCount);
	}

	[Fact]
	public void PickingAChapterDuringABreakLeavesTheBreakBehind() {
		// Answering "paris" starts the NPC's break, shown by npcBusyDisplay. Picking a chapter
		// from the menu hides it and offers that chapter's first choices.
		LaunchToQuiz("DEBUG_UNLOCK_ALL_CHAPTERS");
		Type("paris");
		Run(2);
		Assert.True(scene.npcBusyDisplay.activeSelf);
		Click("Menu");
		PickChapter("Chapter 2");
		Assert.False(scene.npcBusyDisplay.activeSelf);
		Click("Reply");
		Run(1);
		Assert.Equal(new[] { "Your humour", "Your taste in pizza" }, Choices());
	}

	[Fact]
	public void ReplayingAChapterLowersNoUnlockAndClearsTheFinalChaptersAnswers() {
		// Finishing chapter 2 leaves Levels_Unlocked at 3, so replaying never lowers it. Picking
		// the chapter already cleared the answer saved under 3-0.
		PlayerPrefs.SetInt("Levels_Unlocked", 3);
		PlayerPrefs.SetString("3-0", "Friends");
		Load("DEBUG_SKIP_DIALOGUE");
		PickChapter("Chapter 2");
		Assert.Equal(string.Empty, PlayerPrefs.GetString("3-0"));
		Choose("Your humour");
		Choose("What photo?");
		Run(1);
		Assert.Equal(3, PlayerPrefs.GetInt("Levels_Unlocked"));
		Assert.Equal("NPC: Sorry, I've been slow to answer lately.", shown[shown.Count - 2]);
	}
}
