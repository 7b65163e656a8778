// Stand-in for the Unity engine (UnityEngine): immediate-mode GUI (OnGUI). What a pass draws is recorded for the console host's
// `look`; `gui TEXT` types into the next drawn text field; `click LABEL` presses a GUI button with that label.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum EventType { MouseDown = 0, MouseUp = 1, MouseMove = 2, MouseDrag = 3, KeyDown = 4, KeyUp = 5, ScrollWheel = 6, Repaint = 7, Layout = 8, Used = 12 }
	public enum TextAnchor { UpperLeft = 0, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

	public sealed class Event
	{
		public EventType type { get; set; }
		public KeyCode keyCode { get; set; }
		public static Event current { get; internal set; }
		public void Use() { type = EventType.Used; }
	}

	public sealed class GUIStyleState { public Color textColor = Color.black; }

	public sealed class GUIStyle
	{
		public TextAnchor alignment { get; set; }
		public int fontSize { get; set; }
		public GUIStyleState normal { get; set; } = new GUIStyleState();
	}

	public sealed class GUILayoutOption { internal GUILayoutOption() { } }

	public static class GUI
	{
		static List<string> drawing = new List<string>();
		internal static List<string> shown = new List<string>();
		internal static string typed, click;
		static string focused, nextName;
		static bool repaint;
		public static Color color { get; set; } = Color.white;

		internal static void Reset() { shown.Clear(); drawing.Clear(); typed = click = focused = nextName = null; color = Color.white; Event.current = null; }
		internal static void Draw(string item) { if (repaint) drawing.Add(item); }
		internal static bool Clicked(string label)
		{
			Draw("[" + label + "]");
			if (!repaint || click != label) return false;
			click = null;
			return true;
		}
		// typed text goes to the focused field, or to the first one drawn when none has the focus
		internal static string Field(string text)
		{
			string name = nextName;
			nextName = null;
			if (repaint && typed != null && (focused == null || focused == name)) { text = (text ?? "") + typed; typed = null; }
			Draw("[input: " + text + "]");
			return text;
		}

		public static void Label(Rect position, string text) { Draw(text); }
		public static void Label(Rect position, string text, GUIStyle style) { Draw(text); }
		public static void FocusControl(string name) { focused = name; }
		public static void SetNextControlName(string name) { nextName = name; }

		// One KeyDown pass per key pressed this frame, then a Repaint pass that records what is drawn.
		internal static void Phase()
		{
			var list = Engine.behaviours.FindAll(m => m.live && Engine.FindMethod(m.GetType(), "OnGUI", 0) != null);
			foreach (KeyCode k in Input.downOrder.ToArray()) Pass(list, new Event { type = EventType.KeyDown, keyCode = k });
			drawing = new List<string>();
			Pass(list, new Event { type = EventType.Repaint });
			shown = drawing;
			Event.current = null;
			typed = click = null;
		}
		static void Pass(List<MonoBehaviour> list, Event e)
		{
			repaint = e.type == EventType.Repaint;
			foreach (MonoBehaviour m in list)
				if (m.live && !m.destroyed)
				{
					Event.current = e;
					Engine.Call(m, "OnGUI");
				}
			repaint = false;
		}
	}

	public static class GUILayout
	{
		public static void BeginArea(Rect screenRect) { }
		public static void EndArea() { }
		public static void BeginHorizontal(params GUILayoutOption[] options) { }
		public static void EndHorizontal() { }
		public static void Label(string text, params GUILayoutOption[] options) { GUI.Draw(text); }
		public static bool Button(string text, params GUILayoutOption[] options) => GUI.Clicked(text);
		public static string TextField(string text, params GUILayoutOption[] options) => GUI.Field(text);
		public static GUILayoutOption ExpandWidth(bool expand) => new GUILayoutOption();
		public static GUILayoutOption MaxWidth(float maxWidth) => new GUILayoutOption();
	}
}
