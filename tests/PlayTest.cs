using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// Loads the start's scene with fresh PlayerPrefs and plays it on a virtual clock.
public abstract class PlayTest {
	protected GameScene scene;
	protected readonly List<string> logs = new List<string>();

	protected PlayTest() {
		PlayerPrefs.Load(null);
		Application.dataPath = AppContext.BaseDirectory.TrimEnd('/');
	}

	protected void Load(params string[] debugFlags) {
		scene = GameScene.Load(debugFlags);
		Application.logMessageReceived += (text, stack, type) => logs.Add(type + ": " + text);
	}

	/// Every bubble shown so far, in order, as "NPC: ...", "You: ..." or "System: ...".
	protected readonly List<string> shown = new List<string>();
	readonly HashSet<Transform> counted = new HashSet<Transform>();

	protected void Run(float seconds) {
		for (float passed = 0; passed < seconds; passed += 1 / 30f) {
			EngineLoop.Step(1 / 30f);
			foreach (Transform bubble in scene.messageDisplayPanel.transform) {
				Transform text = bubble.FindChild("Text");
				if (text == null || text.GetComponent<Text>().text == string.Empty || !counted.Add(bubble)) continue;
				string who = bubble.name.StartsWith("MsgReceived") ? "NPC" : bubble.name.StartsWith("MsgSent") ? "You" : "System";
				shown.Add(who + ": " + text.GetComponent<Text>().text);
			}
		}
	}

	protected void Click(string label) {
		Assert.NotNull(scene.Click(label));
	}

	protected void Type(string text) {
		Assert.True(scene.Type(text));
		Click("Send");
		Run(0.5f);
	}

	/// Opens the choices with Reply and picks one.
	protected void Choose(string choice) {
		Click("Reply");
		Run(1);
		Click(choice);
		Run(1);
	}

	protected List<string> Choices() {
		List<string> choices = new List<string>();
		foreach (Transform choice in scene.responseDisplayPanel.transform) {
			choices.Add(choice.FindChild("Text").GetComponent<Text>().text);
		}
		return choices;
	}

	/// A first launch with the introduction and typing delays skipped, up to chapter 0's first choice.
	protected void LaunchToChapter0(params string[] moreFlags) {
		List<string> flags = new List<string> { "DEBUG_SKIP_INTRO", "DEBUG_SKIP_DIALOGUE" };
		flags.AddRange(moreFlags);
		Load(flags.ToArray());
		Run(1);
		Click("Play");
		Run(1);
		Choose("Too long, didn't read.");
		Run(1);
	}

	/// From a first launch to the typed answer of chapter 0, with the name Sam given.
	protected void LaunchToQuiz(params string[] moreFlags) {
		LaunchToChapter0(moreFlags);
		Choose("Sure");
		Type("Sam");
		Run(1);
		Choose("Love it");
		Run(1);
	}

	/// From the menu, picks a chapter on the chapter screen.
	protected void PickChapter(string chapter) {
		Run(1);
		Click("Chapters");
		Run(1);
		Click(chapter);
		Run(2);
	}

	/// The NPC's wait, counted on the real clock, runs out.
	protected void WaitRunsOut() {
		Field(scene.controller, "NPCReturnTime", DateTime.Now.AddSeconds(-1));
		Run(1);
	}

	protected static object Field(object target, string name, object value = null) {
		FieldInfo field = target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
		if (value != null) field.SetValue(target, value);
		return field.GetValue(target);
	}
}
