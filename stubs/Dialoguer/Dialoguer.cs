// Replacement for the Dialoguer dialogue runner (a third-party Unity script package that no
// registry serves): not its code, a small runner written from the game's calls. It reads the
// game's dialogues from <dataPath>/Resources/dialoguer_data.json: dialogues in the order of
// DialoguerDialogues, each a list of phases {id, type (a DialogueEditorPhaseTypes name), text,
// choices, outs (the id of the phase each out leads to)}; the first phase is where it starts.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using DialoguerEditor;
using UnityEngine;

public delegate void DialoguerTextPhaseCallback(DialoguerTextData data);

public struct DialoguerTextData {
	public int nodeID;
	public string text;
	public DialoguerTextPhaseType windowType;
	public string[] choices;
}

public class DialoguerEvents {
	public event DialoguerTextPhaseCallback onTextPhase;
	public event DialoguerCallback onEnded;

	internal void TextPhase(DialoguerTextData data) {
		if (onTextPhase != null) onTextPhase(data);
	}

	internal void Ended() {
		if (onEnded != null) onEnded();
	}
}

public static class Dialoguer {
	public static DialoguerEvents events = new DialoguerEvents();

	class Phase {
		public int id;
		public string type;
		public string text = string.Empty;
		public string[] choices = new string[0];
		public int[] outs = new int[0];
	}

	class DialogueData {
		public string name;
		public List<Phase> phases;
	}

	class DataFile {
		public List<DialogueData> dialogues;
	}

	static string loadedFrom;
	static List<DialogueData> dialogues;
	static DialogueData current;
	static Phase phase;

	/// Loads the dialogues once for each data folder; the handlers already added stay.
	public static void Initialize() {
		string file = Path.Combine(Application.dataPath, "Resources", "dialoguer_data.json");
		if (file == loadedFrom) return;
		JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };
		dialogues = JsonSerializer.Deserialize<DataFile>(File.ReadAllText(file), options).dialogues;
		loadedFrom = file;
		current = null;
		phase = null;
	}

	public static void StartDialogue(int dialogueID) {
		current = dialogues[dialogueID];
		Enter(current.phases[0]);
	}

	public static void ContinueDialogue(int outIndex) {
		if (phase == null) {
			Debug.LogWarning("Dialoguer: no dialogue is running");
			return;
		}
		if (outIndex < 0 || outIndex >= phase.outs.Length) {
			Debug.LogError("Dialoguer: phase " + phase.id + " of " + current.name + " has no out " + outIndex);
			return;
		}
		Enter(current.phases.Find(p => p.id == phase.outs[outIndex]));
	}

	static void Enter(Phase next) {
		phase = next;
		DialogueEditorPhaseTypes type = (DialogueEditorPhaseTypes)Enum.Parse(typeof(DialogueEditorPhaseTypes), next.type);
		if (type == DialogueEditorPhaseTypes.EndPhase) {
			phase = null;
			current = null;
			events.Ended();
			return;
		}
		DialoguerTextData data = new DialoguerTextData();
		data.nodeID = next.id;
		data.text = next.text;
		data.windowType = type == DialogueEditorPhaseTypes.BranchedTextPhase ? DialoguerTextPhaseType.BranchedText : DialoguerTextPhaseType.Text;
		data.choices = type == DialogueEditorPhaseTypes.BranchedTextPhase ? next.choices : new string[0];
		events.TextPhase(data);
	}
}
