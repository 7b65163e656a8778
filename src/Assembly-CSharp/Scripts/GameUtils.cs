using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;

public class GameUtils {

	// stored mass steps an exit gate can save
	private static readonly float[] exitSteps = { 10, 20, 50, 100, 200, 500, 1000, 2000, 5000, 10000 };

	// screen diagonal in inches (0 when the dpi is unknown)
	public static float ScreenSize() {
		if (Screen.dpi == 0) {
			return 0;
		}
		return (float)Math.Sqrt((double)Screen.width * Screen.width + (double)Screen.height * Screen.height) / Screen.dpi;
	}

	public static bool IsMobileScreen() {
		float size = ScreenSize();
		return Application.isMobilePlatform || (size > 0 && size < 10);
	}

	// RRGGBBAA
	public static string ColorToHex(Color color) {
		return toByte(color.r).ToString("X2") + toByte(color.g).ToString("X2") + toByte(color.b).ToString("X2") + toByte(color.a).ToString("X2");
	}

	private static int toByte(float v) {
		return Math.Max(0, Math.Min(255, Mathf.RoundToInt(v * 255)));
	}

	// RRGGBB or RRGGBBAA, with or without '#'; white if unreadable
	public static Color HexToColor(string hex) {
		hex = (hex ?? string.Empty).TrimStart('#');
		uint v;
		if ((hex.Length != 6 && hex.Length != 8) || !uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out v)) {
			return Color.white;
		}
		if (hex.Length == 6) {
			v = (v << 8) | 0xFF;
		}
		return new Color((v >> 24) / 255f, ((v >> 16) & 0xFF) / 255f, ((v >> 8) & 0xFF) / 255f, (v & 0xFF) / 255f);
	}

	// signed angle in degrees from one direction to the other, clockwise positive
	public static float calcAngle(Vector2 from, Vector2 to) {
		double ccw = Math.Atan2(from.x * to.y - from.y * to.x, from.x * to.x + from.y * to.y);
		return (float)(-ccw * 180 / Math.PI);
	}

	public static Dictionary<string, string> parseURLParams(string query) {
		Dictionary<string, string> result = new Dictionary<string, string>();
		foreach (string pair in query.TrimStart('?').Split('&')) {
			if (pair.Length == 0) {
				continue;
			}
			int i = pair.IndexOf('=');
			string key = Uri.UnescapeDataString(i < 0 ? pair : pair.Substring(0, i));
			result[key] = i < 0 ? string.Empty : Uri.UnescapeDataString(pair.Substring(i + 1).Replace('+', ' '));
		}
		return result;
	}

	public static string Base64Encode(string plainText) {
		return Convert.ToBase64String(Encoding.UTF8.GetBytes(plainText ?? string.Empty));
	}

	// 125 -> "2:05"
	public static string secsToCounterDown(int secs) {
		secs = Math.Max(0, secs);
		return (secs / 60) + ":" + (secs % 60).ToString("00");
	}

	public static void DestroyChildren(Transform root) {
		foreach (Transform child in root) {
			UnityEngine.Object.Destroy(child.gameObject);
		}
	}

	// the stored mass an exit saves now: the highest step the mass reached
	public static float calcMassToExit(float mass) {
		float result = 0;
		foreach (float step in exitSteps) {
			if (mass >= step) {
				result = step;
			}
		}
		return result;
	}

	// the stored mass the exit would save after growing to the next step
	public static float calcNextMassToExit(float mass) {
		foreach (float step in exitSteps) {
			if (mass < step) {
				return step;
			}
		}
		return calcMassToExit(mass);
	}

	// stored extra mass halves every day it is not used
	public static float ShrinkenMassForDay(int day, float mass) {
		return (float)Math.Round(mass / Math.Pow(2, day));
	}

	// 950 -> "950", 1500 -> "1.5K", 2300000 -> "2.3M"
	public static string getFloatStringShort(float value) {
		double v = Math.Round(value);
		if (Math.Abs(v) >= 1000000) {
			return (v / 1000000).ToString("0.#", CultureInfo.InvariantCulture) + "M";
		}
		if (Math.Abs(v) >= 1000) {
			return (v / 1000).ToString("0.#", CultureInfo.InvariantCulture) + "K";
		}
		return v.ToString(CultureInfo.InvariantCulture);
	}

	public static TKey RandomKeyInDictionary<TKey, TValue>(Dictionary<TKey, TValue> dict) {
		List<TKey> keys = new List<TKey>(dict.Keys);
		return keys[UnityEngine.Random.Range(0, keys.Count)];
	}
}
