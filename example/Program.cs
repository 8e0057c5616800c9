// The start: plays the engine's part for the game. It loads the scene built in GameScene, runs
// the frame loop in real time and takes a player's commands from standard input, one a line:
//   click X   clicks the first shown button whose object name or label is X (choices and a
//             bubble with a link by their text)
//   type TEXT fills the input field on screen
//   slide V   moves the slider on screen to V
//   wait S    lets S seconds pass before the next command
// Standard output shows what a player would see change; the game's logs go to standard error.
// At the end of input it saves PlayerPrefs (PlayerPrefs.json in the current folder) and exits.
// Arguments: names of the controller's debug flags to switch on, e.g. DEBUG_PRINT_LOGS.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

public static class Program {
	public static void Main(string[] args) {
		PlayerPrefs.Load(Path.Combine(Directory.GetCurrentDirectory(), "PlayerPrefs.json"));
		GameScene scene = GameScene.Load(args);
		ScreenPrinter screen = new ScreenPrinter(scene);
		GUILayout.onLabel = screen.Overlay;

		ConcurrentQueue<string> commands = new ConcurrentQueue<string>();
		bool inputEnded = false;
		Thread reader = new Thread(() => {
			string line;
			while ((line = Console.ReadLine()) != null) {
				commands.Enqueue(line.Trim());
			}
			inputEnded = true;
		});
		reader.IsBackground = true;
		reader.Start();

		Stopwatch clock = Stopwatch.StartNew();
		double last = 0, waitUntil = 0;
		while (true) {
			double now = clock.Elapsed.TotalSeconds;
			EngineLoop.Step((float)(now - last));
			last = now;
			screen.Print();
			string command;
			if (now < waitUntil) {
			} else if (commands.TryDequeue(out command)) {
				waitUntil = now + Perform(scene, command);
			} else if (inputEnded) {
				break;
			}
			Thread.Sleep(33);
		}
		PlayerPrefs.Save();
	}

	/// Carries out one command; returns the seconds to wait before the next.
	static double Perform(GameScene scene, string command) {
		if (command.Length == 0) return 0;
		Console.WriteLine("> " + command);
		int space = command.IndexOf(' ');
		string verb = space < 0 ? command : command.Substring(0, space);
		string argument = space < 0 ? string.Empty : command.Substring(space + 1);
		float number;
		if (verb == "click") {
			Button button = scene.Click(argument);
			if (button == null) Console.WriteLine("  (no button " + argument + " on screen)");
			else if (!button.interactable || !button.enabled) Console.WriteLine("  (" + argument + " can't be pressed)");
		} else if (verb == "type") {
			if (!scene.Type(argument)) Console.WriteLine("  (no input field on screen)");
		} else if (verb == "slide" && float.TryParse(argument, NumberStyles.Float, CultureInfo.InvariantCulture, out number)) {
			if (!scene.Slide(number)) Console.WriteLine("  (no slider on screen)");
		} else if (verb == "wait" && float.TryParse(argument, NumberStyles.Float, CultureInfo.InvariantCulture, out number)) {
			return number;
		} else {
			Console.WriteLine("  commands: click X | type TEXT | slide V | wait S");
		}
		return 0;
	}
}

/// Prints what changes on screen: bubbles, choices, screens and panels, and other text.
class ScreenPrinter {
	readonly GameScene scene;
	readonly Dictionary<Text, string> seen = new Dictionary<Text, string>();
	readonly Dictionary<GameObject, bool> shown = new Dictionary<GameObject, bool>();
	int overlayPrinted;

	public ScreenPrinter(GameScene scene) {
		this.scene = scene;
	}

	public void Print() {
		foreach (GameObject panel in scene.panels) {
			bool active = panel.activeInHierarchy, before;
			if (shown.TryGetValue(panel, out before) && before == active) continue;
			shown[panel] = active;
			if (!active && !before) continue;
			Console.WriteLine("[" + panel.name + (active ? " shown" + Buttons(panel) : " hidden") + "]");
		}
		foreach (Text text in UnityEngine.Object.FindObjectsOfType<Text>()) {
			string value = text.text, old;
			bool first = !seen.TryGetValue(text, out old);
			if (value == old) continue;
			seen[text] = value;
			if (string.IsNullOrEmpty(value)) continue;
			Transform holder = text.transform.parent;
			if (holder.parent == scene.messageDisplayPanel.transform) {
				Color color = holder.GetComponent<Image>().color;
				string who = holder.name.StartsWith("MsgReceived") ? "NPC" : holder.name.StartsWith("MsgSent") ? "You" : "System";
				Console.WriteLine(who + ": " + value + (color == Color.white ? string.Empty : "   (bubble " + color + ")"));
			} else if (holder.parent == scene.responseDisplayPanel.transform) {
				Console.WriteLine("  choice: " + value);
			} else if (!first || holder.GetComponent<Button>() == null) {
				Console.WriteLine("  " + holder.name + "/" + text.name + ": " + value);
			}
		}
	}

	static string Buttons(GameObject panel) {
		List<string> names = new List<string>();
		AddButtons(panel.transform, names);
		return names.Count == 0 ? string.Empty : ": " + string.Join(", ", names);
	}

	static void AddButtons(Transform node, List<string> names) {
		foreach (Transform child in node) {
			Button button = child.GetComponent<Button>();
			if (!child.gameObject.activeSelf) continue;
			if (button != null) names.Add(button.name + (button.interactable ? string.Empty : " (locked)"));
			AddButtons(child, names);
		}
	}

	/// The log the game draws on screen with DEBUG_PRINT_LOGS: only what is new.
	public void Overlay(string text) {
		if (text == null || text.Length <= overlayPrinted) return;
		Console.WriteLine("[on-screen log]" + text.Substring(overlayPrinted).Replace("\n", "\n  "));
		overlayPrinted = text.Length;
	}
}
