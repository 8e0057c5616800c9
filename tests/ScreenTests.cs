/*
 * Checks screen switching and the message button. Switching screens darkens a Fade image, swaps
 * the displays once it is dark, then clears it. An unknown target logs an error and leaves the
 * current displays on. The button's label follows its state: Reply, then Return while the choices
 * are open, then Send once a choice asks for typed text.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ScreenTests : PlayTest {
	[Fact]
	public void NamedScreensSwapBehindAFade() {
		Load();
		Run(1);
		Image fade = GameObject.Find("Fade").GetComponent<Image>();
		Click("Credits");
		Run(0.3f);
		// At 0.3 s the fade is past half and the old screen still shows; by 0.5 s the swap is
		// done.
		Assert.True(fade.color.a > 0.5f);
		Assert.True(scene.displays[1].activeSelf);
		Run(0.2f);
		Assert.False(scene.displays[1].activeSelf);
		Assert.True(scene.displays[3].activeSelf);
		Run(0.5f);
		Assert.Equal(0, fade.color.a);
	}

	[Fact]
	public void AnUnknownScreenNameStaysInGame() {
		Load();
		Run(1);
		scene.controller.TransitionDisplays("MainMenu", "Nowhere");
		Run(1);
		Assert.Contains("Error: Scenes to transition to/from not recognized.", logs);
		Assert.True(scene.displays[0].activeSelf);
		Assert.True(scene.displays[1].activeSelf);
	}

	[Fact]
	public void TheReplyButtonSwapsViewsAndSendsTypedText() {
		LaunchToChapter0();
		Text label = GameObject.Find("MessageDisplayButton").transform.FindChild("Text").GetComponent<Text>();
		Click("Reply");
		Run(1);
		Assert.True(scene.messageResponseDisplay.activeSelf);
		Assert.Equal("Return", label.text);
		Click("Return");
		Run(1);
		Assert.False(scene.messageResponseDisplay.activeSelf);
		Assert.Equal("Reply", label.text);
		Choose("Sure");
		Assert.Equal("Send", label.text);
		scene.Type("Sam");
		Click("Send");
		Run(1);
		Assert.False(scene.messageResponseDisplay.activeSelf);
		Assert.Contains("You: Sam", shown);
	}
}
