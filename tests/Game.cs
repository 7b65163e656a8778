using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Facebook.Unity;
using UnityEngine;

// Test harness: a fresh "main" scene as the start builds it, on a fresh PlayerPrefs file and backbone stand-in,
// with the game's static state (SESSION, caches, the Messenger table) as it was at process start.
public static class Game {
	/// <summary>
	/// Each static field of the game assembly with its value at first use; dictionaries and lists
	/// are kept as copies, since the game goes on changing those same instances.
	/// </summary>
	static readonly List<KeyValuePair<FieldInfo, object>> statics = new List<KeyValuePair<FieldInfo, object>>();
	static string backboneUrl;

	static Game() {
		foreach (Type t in typeof(SESSION).Assembly.GetTypes()) {
			// An open generic type's static fields cannot be read without type arguments.
			if (t.IsGenericTypeDefinition) continue;
			foreach (FieldInfo f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)) {
				// Literals cannot be set; names holding '<' cannot be declared in C# source and
				// are left out.
				if (f.IsLiteral || f.Name.Contains("<")) continue;
				object v = f.GetValue(null);
				if (v is IDictionary d) v = new Hashtable(d);
				else if (v is IList l && !(v is Array)) v = new ArrayList(l);
				statics.Add(new KeyValuePair<FieldInfo, object>(f, v));
			}
		}
	}

	/// <summary>
	/// Collections are refilled in place, so readonly ones and references held elsewhere stay
	/// valid; other readonly fields keep their current value.
	/// </summary>
	static void RestoreStatics() {
		foreach (KeyValuePair<FieldInfo, object> s in statics) {
			object now = s.Key.GetValue(null);
			if (now is IDictionary d && s.Value is Hashtable h) {
				d.Clear();
				foreach (DictionaryEntry e in h) d[e.Key] = e.Value;
			} else if (now is IList l && !(now is Array) && s.Value is ArrayList a) {
				l.Clear();
				foreach (object o in a) l.Add(o);
			} else if (!s.Key.IsInitOnly) {
				s.Key.SetValue(null, s.Value);
			}
		}
	}

	// keepPrefs: the same PlayerPrefs file as the last boot (a second start of the game).
	public static void Boot(bool keepPrefs = false, string replies = null) {
		// A new temp file per boot gives an empty store; PlayerPrefs reloads whenever this path
		// changes, and keepPrefs leaves it as it was.
		if (!keepPrefs) Environment.SetEnvironmentVariable("SPIDERBITES_PREFS", Path.Combine(Path.GetTempPath(), "spiderbites-test-" + Guid.NewGuid().ToString("N") + ".json"));
		Environment.SetEnvironmentVariable("SPIDERBITES_ADS_NOFILL", null);
		SetReplies(replies);
		if (backboneUrl == null) backboneUrl = BackboneServer.Start();
		lock (BackboneServer.Received) { BackboneServer.Received.Clear(); BackboneServer.Bodies.Clear(); }
		Engine.Reset();
		LocalRoomServer.Reset();
		FB.LogOut();
		RestoreStatics();
		MainScene.backboneUrl = backboneUrl;
		MainScene.Build();
		Run(0.5f);
	}

	// The backbone stand-in's replies file (JSON: actionId -> keys of the answer); null for none.
	public static void SetReplies(string json) {
		string path = null;
		if (json != null) {
			path = Path.Combine(Path.GetTempPath(), "spiderbites-replies-" + Guid.NewGuid().ToString("N") + ".json");
			File.WriteAllText(path, json);
		}
		Environment.SetEnvironmentVariable("SPIDERBITES_REPLIES", path);
	}

	public static void Run(float seconds) { Engine.Run(seconds); }

	// Console host commands, one per line, as a player would type them.
	public static void Do(params string[] commands) {
		foreach (string c in commands) ConsoleHost.Execute(c);
	}

	public static string Look(string path = null) { return ConsoleHost.Look(path); }

	// Runs frames until the condition holds (false after the time is up).
	public static bool RunUntil(Func<bool> condition, float seconds = 10f) {
		// The budget counts 0.02 per step whatever a step really advances: 10 seconds allows 500
		// steps, then one last check.
		for (float t = 0; t < seconds; t += 0.02f) {
			if (condition()) return true;
			Engine.Step();
		}
		return condition();
	}

	// The mass match clock is the wall clock (MatchProfile.endMatchTime): a test sets what is left of it.
	public static void MatchTimeLeft(float seconds) {
		UnityEngine.Object.FindObjectOfType<MatchProfile>().endMatchTime = DateTime.Now.AddSeconds(seconds);
	}

	public static List<string> BackboneActions() {
		// Copied under the server's lock, so the caller's list does not change while read.
		lock (BackboneServer.Received) return new List<string>(BackboneServer.Received);
	}

	// Names of the menus on screen.
	public static List<string> ShownMenus() {
		List<string> names = new List<string>();
		foreach (MenuBase m in UnityEngine.Object.FindObjectsOfType<MenuBase>()) {
			if (m.gameObject.activeInHierarchy) names.Add(m.gameObject.name);
		}
		return names;
	}
}
