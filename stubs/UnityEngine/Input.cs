// Stand-in for the Unity engine (UnityEngine): keyboard and mouse input, fed by the console host (keys are held for one frame).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum KeyCode
	{
		None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		Delete = 127, KeypadEnter = 271, UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
		F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
		RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306, RightAlt = 307, LeftAlt = 308
	}

	public static class Input
	{
		static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
		static readonly List<KeyCode> pressNext = new List<KeyCode>(), releaseNext = new List<KeyCode>();
		static Input() { Reset(); }
		static float wheel, wheelNext;
		internal static readonly List<KeyCode> downOrder = new List<KeyCode>();
		public static Vector3 mousePosition { get; internal set; }
		public static Vector3 acceleration { get; internal set; } // the device's tilt, held until the host's next `tilt`

		public static bool GetKey(KeyCode key) => held.Contains(key);
		public static bool GetKeyDown(KeyCode key) => down.Contains(key);
		public static bool GetKeyUp(KeyCode key) => up.Contains(key);
		public static float GetAxis(string axisName) => axisName == "Mouse ScrollWheel" ? wheel : 0;

		// The host presses keys: down and held during the next frame, released (GetKeyUp) in the one after.
		internal static void Press(IEnumerable<KeyCode> keys) { pressNext.AddRange(keys); }
		internal static void Wheel(float d) { wheelNext += d; }
		internal static void BeginFrame()
		{
			down.Clear(); up.Clear(); downOrder.Clear();
			foreach (KeyCode k in releaseNext) { held.Remove(k); up.Add(k); }
			releaseNext.Clear();
			foreach (KeyCode k in pressNext) { held.Add(k); if (down.Add(k)) downOrder.Add(k); releaseNext.Add(k); }
			pressNext.Clear();
			wheel = wheelNext; wheelNext = 0;
		}
		internal static void Reset()
		{
			held.Clear(); down.Clear(); up.Clear(); pressNext.Clear(); releaseNext.Clear(); downOrder.Clear();
			wheel = wheelNext = 0; acceleration = Vector3.zero; mousePosition = new Vector3(Screen.width / 2, Screen.height / 2, 0); // the pointer rests mid-window
		}
	}
}
