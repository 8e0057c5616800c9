/*
 * Plays a first launch with no saved progress through the full introduction. After Play and Reply,
 * the two term choices appear, and accepting plays the system lines and the NPC's greeting. The
 * saved dialogue ID and unlocked level are then both 0, so only the first chapter button on
 * display 5 can be pressed.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class LaunchTests : PlayTest {
	[Fact]
	public void FirstLaunchPlaysTheIntroductionThenChapter0() {
		Load();
		Run(1);
		Assert.True(scene.displays[1].activeSelf);
		Assert.False(scene.displays[6].activeSelf);
		Click("Play");
		Run(1);
		Click("Reply");
		Run(1);
		Assert.Equal(new[] { "I have read the terms in their entirety and willingly accept!", "Too long, didn't read." }, Choices());
		Click("I have read the terms in their entirety and willingly accept!");
		// No skip flags are set, so 25 simulated seconds are needed for the typing delays to show
		// all nine bubbles.
		Run(25);

		Assert.Equal(new[] { "System: You lying fool...", "System: You'll fit in just fine ;)", "System: Let's find you a conversation partner...",
			"System: Searching...", "System: Still searching...", "System: Found!", "System: Connecting you two...", "System: Have fun!", "NPC: Hey there!" }, shown.GetRange(0, 9));
		Assert.Equal(0, PlayerPrefs.GetInt("Current_Dialogue_ID"));
		Assert.Equal(0, PlayerPrefs.GetInt("Levels_Unlocked"));
		Transform chapters = scene.displays[5].transform.FindChild("Chapters");
		Assert.True(chapters.GetChild(0).GetComponent<Button>().interactable);
		Assert.False(chapters.GetChild(1).GetComponent<Button>().interactable);
	}
}
