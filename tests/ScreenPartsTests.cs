/*
 * Covers the smaller screen parts: links in NPC bubbles, story-beat logging with the rating
 * request, sprite animations, the older layout components and the scrollbar limit. Opened
 * redirects Console.Out to capture what a press writes. Frames steps one frame at a time and
 * records each change of an image's sprite name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ScreenPartsTests : PlayTest {
	static string Opened(Action press) {
		TextWriter console = Console.Out;
		StringWriter output = new StringWriter();
		Console.SetOut(output);
		// finally restores the console even if the press throws, so later output still reaches it.
		try { press(); } finally { Console.SetOut(console); }
		return output.ToString().Trim();
	}

	List<string> Frames(Image image, float seconds) {
		List<string> frames = new List<string>();
		for (float passed = 0; passed < seconds; passed += 1 / 30f) {
			Run(1 / 30f);
			string name = image.sprite?.name;
			// Only changes are kept, and null sprites are skipped: frames showing 1,1,2,2,3 give
			// "1","2","3".
			if (name != null && (frames.Count == 0 || frames.Last() != name)) frames.Add(name);
		}
		return frames;
	}

	[Fact]
	public void ALinkInAnNpcLineEnablesItsBubbleAndOpensWithHttpAdded() {
		LaunchToQuiz("DEBUG_SKIP_WAITING");
		Type("paris");
		Run(3);
		const string line = "I'm back. Did you miss me? My photos are on mytravels.com";
		Assert.Contains("NPC: " + line, shown);
		Assert.Equal("OpenURL: http://mytravels.com", Opened(() => Click(line)));
	}

	[Fact]
	public void ALinkAlreadyStartingWithHttpOpensAsItIs() {
		Load();
		// The received-bubble prefab is private, so it is read by reflection and filled by hand.
		// Run(0.1f) lets the scene pick up the link before the click, and the URL ends at the
		// following space.
		Image bubble = UnityEngine.Object.Instantiate((Image)Field(scene.controller, "msgReceivedPrefab"));
		bubble.transform.SetParent(scene.messageDisplayPanel.transform, false);
		Text text = bubble.transform.FindChild("Text").GetComponent<Text>();
		text.text = "Deals at https://shop.example.com/sale today";
		Run(0.1f);
		Assert.Equal("OpenURL: https://shop.example.com/sale", Opened(text.GetComponent<Button>().Click));
	}

	void PlayChapter2ToThePhotoNode() {
		PlayerPrefs.SetInt("Levels_Unlocked", 1);
		Load("DEBUG_SKIP_DIALOGUE");
		PickChapter("Chapter 2");
		Assert.False(scene.ratingRequest.activeSelf);
		Choose("Your humour");
	}

	[Fact]
	public void StoryBeatsAreLoggedAtTheirNodesAndBeatSixAsksForARating() {
		PlayChapter2ToThePhotoNode();
		// Splitting on '=' and ',' leaves the value after BeatReached=, so "{BeatReached=5,..."
		// gives "5".
		Assert.Equal(new[] { "5", "6" }, logs.Where(l => l.StartsWith("Log: Analytics.CustomEvent StoryBeat {")).Select(l => l.Split('=', ',')[1]));
		Assert.True(scene.ratingRequest.activeSelf);
	}

	[Fact]
	public void BeatSixAsksNoRatingOnceAppRatingIsThree() {
		PlayerPrefs.SetInt("appRating", 3);
		PlayChapter2ToThePhotoNode();
		Assert.Contains(logs, l => l.Contains("StoryBeat {BeatReached=6,") && l.EndsWith("appRating=3}"));
		Assert.False(scene.ratingRequest.activeSelf);
	}

	[Fact]
	public void TypingDotsAndTheCoverCycleTheirFrames() {
		Load();
		Assert.Equal(new[] { "1", "2", "3" }, Frames(scene.cover.GetComponent<Image>(), 0.25f));
		Run(1);
		Click("Play");
		Run(1);
		Click("Reply");
		Run(1);
		Click("Too long, didn't read.");
		// Take(4) keeps one full cycle of dots plus the return to dot1.
		Assert.Equal(new[] { "dot1", "dot2", "dot3", "dot1" }, Frames(scene.viewer.loadingAnimation.GetComponent<Image>(), 1.5f).Take(4));
	}

	[Fact]
	public void CoverOrdersItsTwelveFramesByNumber() {
		Load();
		Run(0.1f);
		// The order is numeric, 1 to 12, rather than the text order 1, 10, 11, 12, 2.
		Assert.Equal(Enumerable.Range(1, 12).Select(n => n.ToString()), scene.cover.images.Select(s => s.name));
	}

	[Fact]
	public void OlderLayoutPartsStackEachViewerFromTheTopAndResizeTheirRect() {
		Load();
		Image prefab = (Image)Field(scene.controller, "msgReceivedPrefab");
		for (int viewer = 0; viewer < 2; viewer++) {
			Image bubble = UnityEngine.Object.Instantiate(prefab);
			// Each new viewer places its first bubble at y -10, rather than below the previous
			// viewer's bubble.
			new GameObject("Viewer").AddComponent<MessageDisplayViewer>().displayConversationText(bubble, "Hi");
			Assert.Equal(-10, bubble.rectTransform.localPosition.y);
		}
		customResizer resizer = new GameObject("Resizer").AddComponent<customResizer>();
		resizer.myText = new GameObject("Text").AddComponent<Text>();
		resizer.myText.rectTransform.sizeDelta = new Vector2(100, 3);
		Run(0.1f);
		// The width follows the text's 100, while a text 3 high gives a height of 60.
		Assert.Equal(new Vector2(100, 60), resizer.GetComponent<RectTransform>().sizeDelta);
	}

	[Fact]
	public void ScrollbarIsKeptWithinTheMessagesLaidOut() {
		LaunchToQuiz();
		// least is the lowest value the scrollbar allows. If getMessageY gave -1000, least would
		// be 1 - (0.2 + 0.07) = 0.73, and half of that is pushed back up to it.
		float least = 1 - (-scene.viewer.getMessageY() / 5000 + 0.07f);
		scene.mainScrollBar.value = least / 2;
		Assert.Equal(least, scene.mainScrollBar.value, 4);
		scene.mainScrollBar.value = 0.95f;
		Assert.Equal(0.95f, scene.mainScrollBar.value);
	}
}
