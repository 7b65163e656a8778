/*
 * Static helpers shared by the game: logging through Unity's Debug, and lookup in a text table
 * that is loaded from texts.txt on the first lookup. The text overloads then replace each {name}
 * placeholder with its value.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class App {

	public static AmoebaWarSettings param;

	private static Dictionary<string, string> texts;

	public static void log(string message) {
		Debug.Log(message);
	}

	public static void logError(string message) {
		Debug.LogError(message);
	}

	public static string text(string key) {
		if (texts == null) {
			loadTexts();
		}
		string value;
		// A missing key, or a table left empty because the file was absent, gives back the key
		// itself.
		return texts.TryGetValue(key, out value) ? value : key;
	}

	public static string text(string key, string paramName, string paramValue) {
		return text(key).Replace("{" + paramName + "}", paramValue);
	}

	public static string text(string key, Dictionary<string, string> parameters) {
		string result = text(key);
		foreach (KeyValuePair<string, string> p in parameters) {
			result = result.Replace("{" + p.Key + "}", p.Value);
		}
		return result;
	}

	// texts.txt next to the assembly: one key=value per line, '#' starts a comment line
	private static void loadTexts() {
		// The table is created before the file check, so a missing file is reported once and is
		// not read again on later lookups.
		texts = new Dictionary<string, string>();
		string path = Path.Combine(AppContext.BaseDirectory, "texts.txt");
		if (!File.Exists(path)) {
			logError("Texts file not found: " + path);
			return;
		}
		foreach (string line in File.ReadAllLines(path)) {
			int i = line.IndexOf('=');
			// i > 0 skips lines without '=' and lines with an empty key; a later duplicate key
			// overwrites the earlier one.
			if (i > 0 && !line.StartsWith("#")) {
				texts[line.Substring(0, i).Trim()] = line.Substring(i + 1).Trim().Replace("\\n", "\n");
			}
		}
	}
}
