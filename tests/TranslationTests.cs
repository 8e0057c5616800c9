/*
 * Exercises the static Translation store, which keeps text in PlayerPrefs under keys of the form
 * dialogue-node:response, with -1 used for a node's own text. The constructor resets EngineLoop
 * and hooks the log, so errors and printouts can be asserted. The assembly attribute runs tests
 * one at a time, because they share PlayerPrefs, Application.dataPath and the console.
 */
using System.Collections.Generic;
using System.IO;
using Microsoft.Data.Sqlite;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class TranslationTests : PlayTest {
	public TranslationTests() {
		EngineLoop.Reset();
		Application.logMessageReceived += (text, stack, type) => logs.Add(type + ": " + text);
	}

	[Fact]
	public void SavedTextReadsBackAndMissingTextIsNull() {
		Translation.SaveTranslation(2, 5, -1, "Hello there");

		Assert.Equal("Hello there", Translation.GetTranslation(2, 5, -1));
		Assert.Equal("Hello there", PlayerPrefs.GetString("2-5:-1"));
		// A missing key returns the text "NULL" and logs an error naming that key.
		Assert.Equal("NULL", Translation.GetTranslation(2, 5, 0));
		Assert.Contains("Error: No text saved for node: 2-5:0", logs);
	}

	[Fact]
	public void PrintListsDialogueZeroTheHighestNodeAndResponseSix() {
		Translation.SaveTranslation(0, 0, -1, "first");
		Translation.SaveTranslation(1, 7, 6, "last");
		Translation.SaveTranslation(1, 3, -1, "lower");

		Translation.PrintTranslations();

		Assert.Contains("Log: 0-0:-1\nfirst", logs);
		Assert.Contains("Log: 1-7:6\nlast", logs);
		Assert.Contains("Log: 1-3:-1\nlower", logs);
		// Dialogue 1 has nodes 3 and 7 saved, so its highest node index is 7.
		Assert.Contains("Log: Dialoguer ID: 1 Highest node index: 7", logs);
	}

	[Fact]
	public void ExportInsertsTheRowsIntoTranslationsDb() {
		string folder = Directory.CreateTempSubdirectory().FullName;
		File.Copy(Path.Combine(System.AppContext.BaseDirectory, "Translations.db"), Path.Combine(folder, "Translations.db"));
		Application.dataPath = folder;
		Translation.SaveTranslation(0, 1, -1, "It's \"quoted\"");
		Translation.SaveTranslation(0, 1, 2, "second");

		// Rows go into the copy of Translations.db in the folder set as dataPath. Node 0 has no
		// saved text and is stored as NULL, and the quotes in a text are kept as they are.
		Translation.SaveTranslations(0);

		List<string> rows = new List<string>();
		using (SqliteConnection connection = new SqliteConnection("Data Source=" + Path.Combine(folder, "Translations.db"))) {
			connection.Open();
			SqliteCommand command = connection.CreateCommand();
			command.CommandText = "SELECT Value, English FROM Translations";
			using (SqliteDataReader reader = command.ExecuteReader()) {
				while (reader.Read()) rows.Add(reader.GetString(0) + "=" + reader.GetString(1));
			}
		}
		Assert.Equal(new[] { "0-0:-1=NULL", "0-1:-1=It's \"quoted\"", "0-1:2=second" }, rows);
	}
}
