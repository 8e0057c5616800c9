/*
 * xUnit tests that drive the chat game through the PlayTest helpers, then check the lines shown,
 * the choices offered, the saved PlayerPrefs values and which panels are active. Each test
 * launches to a point in the story, either the first chapter or the quiz. It then types answers or
 * clicks buttons by label and runs frames before asserting. Several tests reload with Load and
 * check that the conversation resumes where it was saved.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ChatTests : PlayTest {
	[Fact]
	public void SplitLinesShowInOrderAndThePickedChoiceIsSentSavedAndFollowed() {
		LaunchToChapter0();
		// Right after launch the opening message already shows as three separate NPC lines, in
		// order.
		Assert.Equal(new[] { "NPC: Hey there!", "NPC: Looks like the app matched us.", "NPC: So, do I get a name?" }, shown);
		Click("Reply");
		Run(1);
		Assert.Equal(new[] { "Sure", "Guess it" }, Choices());
		Click("Guess it");
		Run(2);
		Assert.Equal(new[] { "You: Guess it", "NPC: I'm bad at guessing. Just tell me." }, shown.GetRange(3, 2));
		// The pick is stored by its text, not by its position among the choices.
		Assert.Equal("Guess it", PlayerPrefs.GetString("0-1"));
	}

	[Fact]
	public void AMatchingTypedAnswerInAnyCaseGoesOn() {
		LaunchToQuiz();
		// Paris is matched inside a longer sentence and in upper case, yet the whole typed text is
		// echoed and saved.
		Type("Oh, PARIS of course");
		Run(2);
		Assert.Equal(new[] { "You: Oh, PARIS of course", "NPC: Correct! Back in a minute." }, shown.GetRange(shown.Count - 2, 2));
		Assert.Equal("Oh, PARIS of course", PlayerPrefs.GetString("0-28"));
	}

	[Fact]
	public void WrongTypedAnswersShakeAndGetTheHintsInOrderThenGiveUpOnBranch1() {
		LaunchToQuiz();
		Animator shake = scene.customInput.GetComponent<Animator>();
		// Empty and blank answers only shake the input field: no line is added and the question
		// stays last.
		Type("");
		Type("   ");
		Assert.Equal(2, shake.triggers.Count);
		Assert.Equal("NPC: Quick quiz: which city has the Eiffel Tower?", shown[shown.Count - 1]);
		Type("London");
		Assert.Equal(new[] { "You: London", "NPC: Hint: it's in France." }, shown.GetRange(shown.Count - 2, 2));
		Type("Rome");
		// The second wrong answer gets one of several stock replies, so the test accepts any of
		// them.
		Assert.Contains(shown[shown.Count - 1], new[] { "NPC: No, that's not quite right.", "NPC: Not exactly.", "NPC: That does not look right", "NPC: Sorry, that's not right.", "NPC: No that's wrong." });
		Type("Berlin");
		Assert.Equal("NPC: It starts with a P.", shown[shown.Count - 1]);
		Type("Madrid");
		Run(2);
		// Six shakes: two blank answers plus four wrong ones; after the hints run out the quiz
		// gives up and saves "*No Response*".
		Assert.Equal(6, shake.triggers.Count);
		Assert.Contains("NPC: It was Paris! Anyway, back in a minute.", shown);
		Assert.Equal("*No Response*", PlayerPrefs.GetString("0-28"));

		// After reload the give-up line is last again and the NPC is still busy, so the saved
		// point is restored rather than replayed from scratch.
		Load();
		Run(3);
		Assert.Equal("NPC: It was Paris! Anyway, back in a minute.", shown[shown.Count - 1]);
		Assert.True(scene.npcBusyDisplay.activeSelf);
	}

	[Fact]
	public void APersonalFieldIsSavedAndShownInLaterLines() {
		LaunchToChapter0();
		Choose("Sure");
		// Blank names are refused just as blank quiz answers are: the prompt stays the last line.
		Type("");
		Type("   ");
		Assert.Equal("NPC: Great, type it in.", shown[shown.Count - 1]);
		// Surrounding spaces are trimmed before the name is saved under NAME and put into later
		// lines.
		Type("  Sam ");
		Run(2);
		Assert.Equal("Sam", PlayerPrefs.GetString("NAME"));
		Assert.Equal(new[] { "You: Sam", "NPC: Nice to meet you, Sam!", "NPC: Do you like pizza, Sam?" }, shown.GetRange(shown.Count - 3, 3));
	}

	[Fact]
	public void ABreakCountsDownInMinutesThenTheChoicesComeAndAnUnansweredTimedAnswerTakesBranch1() {
		LaunchToQuiz();
		Type("paris");
		Run(2);
		Assert.True(scene.npcBusyDisplay.activeSelf);
		// The countdown begins with 00:00:5, so just under a minute of the break remains right
		// after it starts.
		Assert.StartsWith("00:00:5", scene.npcBusyDisplay.transform.FindChild("TimeLeft").GetComponent<Text>().text);
		WaitRunsOut();
		Assert.False(scene.npcBusyDisplay.activeSelf);
		Choose("Of course");
		Run(2);
		Assert.True(scene.timedInputDisplay.activeSelf);
		Assert.True(scene.customInput.activeSelf);
		// Letting the timed answer run out takes branch 1: "*No Response*" is saved under "0-46"
		// and the NPC says "Too slow!".
		WaitRunsOut();
		Run(1);
		Assert.False(scene.timedInputDisplay.activeSelf);
		Assert.Equal("*No Response*", PlayerPrefs.GetString("0-46"));
		Assert.Contains("NPC: Too slow!", shown);

		int before = shown.Count;
		Load();
		Run(3);
		List<string> replayed = shown.GetRange(before, shown.Count - before);
		// The replay ends with the question, the timeout reply and the next line, so the missed
		// answer is restored, not asked again.
		Assert.Equal(new[] { "NPC: Speed round! What's 2 + 2?", "NPC: Too slow!", "NPC: Talk again tomorrow?" }, replayed.GetRange(replayed.Count - 3, 3));
	}

	[Fact]
	public void ABreakRightAfterATimedAnswerThatRanOutIsKept() {
		string folder = Directory.CreateTempSubdirectory().FullName;
		Directory.CreateDirectory(Path.Combine(folder, "Resources"));
		string chapters = File.ReadAllText(Path.Combine(Application.dataPath, "Resources", "dialoguer_data.json"));
		// The chapters are copied to a temporary folder with a break marker appended to "Too
		// slow!"; the backslash is escaped twice, once for C# and once for JSON, giving \\*1* in
		// the file.
		File.WriteAllText(Path.Combine(folder, "Resources", "dialoguer_data.json"), chapters.Replace("\"Too slow!\"", "\"Too slow!\\\\*1*\""));
		// Pointing dataPath at the copy makes the game load the edited chapters from its Resources
		// folder.
		Application.dataPath = folder;
		LaunchToQuiz();
		Type("paris");
		Run(2);
		WaitRunsOut();
		Choose("Who are you?");
		Run(2);
		WaitRunsOut();
		Assert.Equal("NPC: Too slow!", shown[shown.Count - 1]);
		// The break after the timed-out answer is kept: "Too slow!" is the last line and the NPC
		// is busy.
		Assert.True(scene.npcBusyDisplay.activeSelf);
	}

	[Fact]
	public void RunningOutOfHintsInATimedAnswerEndsItsTimerOnBranch1() {
		LaunchToQuiz();
		Type("paris");
		Run(2);
		WaitRunsOut();
		Choose("Of course");
		Run(2);
		// Two wrong answers use up the hints, which ends the timer early on branch 1, the same as
		// a timeout.
		Type("5");
		Type("5");
		Run(2);
		Assert.False(scene.timedInputDisplay.activeSelf);
		Assert.Equal("*No Response*", PlayerPrefs.GetString("0-46"));
		Click("Reply");
		Run(1);
		// The story then goes on past the timed question to its next choices.
		Assert.Equal(new[] { "Sure", "Can't wait" }, Choices());
	}

	[Fact]
	public void HurryingWithoutCurrencyOpensThePayWallWithOneSpendsItAndWaitingOnlyClosesThePanel() {
		LaunchToQuiz();
		Type("paris");
		Run(2);
		Click("Hurry");
		Click("WaitForAdam");
		Assert.False(scene.hurryPanel.activeSelf);
		Click("Hurry");
		// With no currency, spending opens the pay wall (display 4) while the break goes on.
		Click("UseAFlubberton");
		Run(1);
		Assert.True(scene.displays[4].activeSelf);
		Assert.True(scene.npcBusyDisplay.activeSelf);
		// With one unit in stock, the second try spends it, ends the break and counts no ad.
		PlayerPrefs.SetInt("NUM_FLUBS", 1);
		Click("Back");
		Run(1);
		Click("Play");
		Run(1);
		Click("Hurry");
		Click("UseAFlubberton");
		Run(1);
		Assert.Equal(0, PlayerPrefs.GetInt("NUM_FLUBS"));
		Assert.False(scene.npcBusyDisplay.activeSelf);
		Assert.Equal(0, PlayerPrefs.GetInt("Ads_Watched"));
	}

	[Fact]
	public void TheAdRouteShowsAnAdCountsItAndEndsTheWait() {
		LaunchToQuiz();
		Type("paris");
		Run(2);
		Click("Hurry");
		Click("PlayAnAd");
		Run(1);
		Assert.Contains("Log: Heyzap stand-in: incentivized ad shown", logs);
		Assert.Equal(1, PlayerPrefs.GetInt("Ads_Watched"));
		Assert.False(scene.npcBusyDisplay.activeSelf);
		Run(2);
		Assert.Equal("NPC: I'm back. Did you miss me? My photos are on mytravels.com", shown[shown.Count - 1]);
	}
}
