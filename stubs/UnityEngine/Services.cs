// Stand-in for the Unity engine (UnityEngine.dll): not Unity's code; only what the game's scripts and the console host use.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace UnityEngine
{
	public static class Debug
	{
		public static void Log(object message) => Write(LogType.Log, Text(message), "");
		public static void LogWarning(object message) => Write(LogType.Warning, Text(message), "");
		public static void LogError(object message) => Write(LogType.Error, Text(message), "");

		static string Text(object message) => message == null ? "Null" : message.ToString();

		internal static void Write(LogType type, string text, string stackTrace)
		{
			Console.Error.WriteLine("[" + type + "] " + text);
			Application.Raise(text, stackTrace, type);
		}
	}

	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);

		public static event LogCallback logMessageReceived;

		static bool raising;
		static string data = AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);

		/// <summary>Unity's, and settable as the host's part: the folder that holds Resources/.</summary>
		public static string dataPath { get => data; set => data = value; }

		/// <summary>
		/// Only prints the address; Unity's OpenURL opens it in the browser.
		/// </summary>
		public static void OpenURL(string url) => Console.WriteLine("OpenURL: " + url);

		internal static void ClearHandlers() => logMessageReceived = null;

		internal static void Raise(string text, string stackTrace, LogType type)
		{
			LogCallback handlers = logMessageReceived;
			if (handlers == null || raising) return;
			raising = true;
			try
			{
				foreach (LogCallback h in handlers.GetInvocationList())
				{
					try { h(text, stackTrace, type); }
					catch (Exception e) { Console.Error.WriteLine("[Exception] " + e.GetType().Name + ": " + e.Message); }
				}
			}
			finally { raising = false; }
		}
	}

	public static class Screen
	{
		public static ScreenOrientation orientation { get; set; }
	}

	public static class PlayerPrefs
	{
		internal sealed class Stored
		{
			public Dictionary<string, int> ints { get; set; } = new Dictionary<string, int>();
			public Dictionary<string, float> floats { get; set; } = new Dictionary<string, float>();
			public Dictionary<string, string> strings { get; set; } = new Dictionary<string, string>();
		}

		static readonly Dictionary<string, object> values = new Dictionary<string, object>();
		static readonly JsonSerializerOptions options = new JsonSerializerOptions { WriteIndented = true, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping, NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals };
		static string file;

		public static int GetInt(string key) => GetInt(key, 0);
		public static int GetInt(string key, int defaultValue) => values.TryGetValue(key, out object v) && v is int i ? i : defaultValue;
		public static float GetFloat(string key) => GetFloat(key, 0);
		public static float GetFloat(string key, float defaultValue) => values.TryGetValue(key, out object v) && v is float f ? f : defaultValue;
		public static string GetString(string key) => GetString(key, "");
		public static string GetString(string key, string defaultValue) => values.TryGetValue(key, out object v) && v is string s ? s : defaultValue;
		public static void SetInt(string key, int value) => values[key] = value;
		public static void SetFloat(string key, float value) => values[key] = value;
		public static void SetString(string key, string value) => values[key] = value ?? "";
		public static bool HasKey(string key) => values.ContainsKey(key);
		public static void DeleteKey(string key) => values.Remove(key);
		public static void DeleteAll() => values.Clear();

		/// <summary>
		/// Nothing is written until Load has named a file; Unity's Save always writes to the
		/// platform's preference store.
		/// </summary>
		public static void Save()
		{
			if (file == null) return;
			Stored s = new Stored();
			foreach (KeyValuePair<string, object> kv in values)
			{
				if (kv.Value is int i) s.ints[kv.Key] = i;
				else if (kv.Value is float f) s.floats[kv.Key] = f;
				else s.strings[kv.Key] = (string)kv.Value;
			}
			string full = Path.GetFullPath(file), temp = full + ".tmp";
			Directory.CreateDirectory(Path.GetDirectoryName(full));
			File.WriteAllText(temp, JsonSerializer.Serialize(s, options));
			File.Move(temp, full, true);
		}

		/// <summary>The host's part, not Unity's API: names the file Save writes (null = memory only) and replaces the values with the file's (none when it is missing).</summary>
		public static void Load(string file)
		{
			PlayerPrefs.file = file;
			values.Clear();
			if (file == null || !File.Exists(file)) return;
			try
			{
				Stored s = JsonSerializer.Deserialize<Stored>(File.ReadAllText(file), options);
				foreach (KeyValuePair<string, int> kv in s?.ints ?? new Dictionary<string, int>()) values[kv.Key] = kv.Value;
				foreach (KeyValuePair<string, float> kv in s?.floats ?? new Dictionary<string, float>()) values[kv.Key] = kv.Value;
				foreach (KeyValuePair<string, string> kv in s?.strings ?? new Dictionary<string, string>()) values[kv.Key] = kv.Value ?? "";
			}
			catch (Exception e) { Debug.LogWarning("PlayerPrefs: could not read " + file + ": " + e.Message); }
		}
	}

	public static class Resources
	{
		static readonly string[] images = { ".png", ".jpg", ".jpeg" };

		/// <summary>
		/// Only image files are returned, as empty named Sprites; Unity's LoadAll returns every
		/// asset in the folder with its contents.
		/// </summary>
		public static Object[] LoadAll(string path)
		{
			string dir = Path.Combine(Application.dataPath, "Resources", path ?? "");
			if (!Directory.Exists(dir)) return new Object[0];
			return Directory.GetFiles(dir)
				.Where(f => images.Contains(Path.GetExtension(f).ToLowerInvariant()))
				.OrderBy(Path.GetFileNameWithoutExtension, StringComparer.Ordinal)
				.ThenBy(Path.GetFileName, StringComparer.Ordinal)
				.Select(f => (Object)new Sprite { name = Path.GetFileNameWithoutExtension(f) })
				.ToArray();
		}
	}

	public static class GUI
	{
		internal static string click;

		/// <summary>
		/// Nothing is drawn: it is true only for the label the host passed to Click; Unity's Button
		/// reads the mouse.
		/// </summary>
		public static bool Button(Rect position, string text) => EngineLoop.inGui && click != null && click == text;

		/// <summary>The host's part, not Unity's API: GUI.Button with this label returns true during the next frame's OnGUI pass.</summary>
		public static void Click(string label) => click = label;
	}

	public static class GUILayout
	{
		/// <summary>The host's part, not Unity's API: called with the text of every GUILayout.Label.</summary>
		public static Action<string> onLabel;

		public static void Label(string text) => onLabel?.Invoke(text);
	}

	public static class Mathf
	{
		public static float Clamp01(float value) => value < 0 ? 0 : value > 1 ? 1 : value;
	}

	public static class Time
	{
		/// <summary>The length of the current (or last) EngineLoop.Step, in seconds.</summary>
		public static float deltaTime => EngineLoop.delta;
	}

	public static class Random
	{
		static readonly System.Random shared = new System.Random();

		public static int Range(int minInclusive, int maxExclusive) => maxExclusive <= minInclusive ? minInclusive : shared.Next(minInclusive, maxExclusive);
		/// <summary>
		/// NextDouble stays below 1, so maxInclusive itself never comes back, unlike Unity's, which
		/// can return it.
		/// </summary>
		public static float Range(float minInclusive, float maxInclusive) => minInclusive + (float)shared.NextDouble() * (maxInclusive - minInclusive);
	}
}

namespace UnityEngine.SceneManagement
{
	public static class SceneManager { }
}

namespace UnityEngine.Analytics
{
	public static class Analytics
	{
		/// <summary>
		/// Only logs a line and returns nothing; Unity's CustomEvent sends the event and returns an
		/// AnalyticsResult.
		/// </summary>
		public static void CustomEvent(string customEventName, IDictionary<string, object> eventData)
		{
			string pairs = eventData == null ? "" : string.Join(", ", eventData.Select(kv => kv.Key + "=" + kv.Value));
			Debug.Log("Analytics.CustomEvent " + customEventName + " {" + pairs + "}");
		}
	}
}
