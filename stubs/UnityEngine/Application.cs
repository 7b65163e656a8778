// Stand-in for the Unity engine (UnityEngine): Application (the web page's calls print as "[page] ..." lines), Screen, Time, Debug, PlayerPrefs (a JSON file), Resources (a table the scene fills), WWW (real HTTP).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace UnityEngine
{
	public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }
	public enum RuntimePlatform { LinuxPlayer, WebGLPlayer }

	public static class Application
	{
		internal static readonly JsonSerializerOptions Json = new JsonSerializerOptions { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
		public delegate void LogCallback(string condition, string stackTrace, LogType type);
		internal static LogCallback logCallback;
		// The page's URL as the player would see it: SPIDERBITES_URL (empty when unset, outside a web page).
		public static string absoluteURL => Environment.GetEnvironmentVariable("SPIDERBITES_URL") ?? "";
		// In a web page (its address set) the player is the WebGL one, else this desktop one.
		public static RuntimePlatform platform => absoluteURL != "" ? RuntimePlatform.WebGLPlayer : RuntimePlatform.LinuxPlayer;
		public static bool isMobilePlatform => Screen.phone;
		internal static void Reset() { logCallback = null; }
		public static void RegisterLogCallback(LogCallback handler) => logCallback = handler;
		public static void LoadLevel(string name) => Engine.LoadLevel(name);
		static void Page(string line) { Console.WriteLine("[page] " + line.Replace("\r", "").Replace("\n", " ")); }
		/// <summary>
		/// ExternalEval, ExternalCall and OpenURL only print a "[page]" line in this stub. Unity
		/// runs the script or calls the page's JavaScript function, and OpenURL opens the address
		/// in a browser.
		/// </summary>
		public static void ExternalEval(string script) => Page("eval: " + script);
		public static void ExternalCall(string functionName, params object[] args)
		{
			var a = new List<string>();
			foreach (object o in args ?? new object[0]) a.Add(o is string ? JsonSerializer.Serialize((string)o, Json) : Convert.ToString(o, System.Globalization.CultureInfo.InvariantCulture));
			Page("call: " + functionName + "(" + string.Join(", ", a) + ")");
		}
		public static void OpenURL(string url) => Page("open: " + url);
	}

	public static class SleepTimeout { public const int NeverSleep = -1, SystemSetting = -2; }

	public static class Screen
	{
		static int w = 1024, h = 768;
		static float d = 96;
		internal static bool phone;
		public static int width => w;
		public static int height => h;
		public static float dpi => d;
		/// <summary>
		/// In this stub sleepTimeout is only stored. Unity also hands the value to the device,
		/// which then keeps the screen on or lets it dim.
		/// </summary>
		public static int sleepTimeout { get; set; }
		// A screen smaller than 7 inches across is a phone (Application.isMobilePlatform).
		internal static void Set(int width, int height, float dpi)
		{
			w = width; h = height; d = dpi;
			phone = dpi > 0 && Math.Sqrt((double)width * width + (double)height * height) / dpi < 7;
		}
		internal static void Reset() { Set(1024, 768, 96); sleepTimeout = SleepTimeout.SystemSetting; }
	}

	public static class Time
	{
		public static float timeScale { get; set; } = 1;
		public static float deltaTime => Engine.Dt * timeScale;
		public static float time => (float)Engine.now;
		public static float fixedTime => (float)Engine.now;
	}

	public static class Debug
	{
		static void Write(string prefix, string message, string stack, LogType type)
		{
			Console.WriteLine(prefix + message);
			Application.logCallback?.Invoke(message, stack, type);
		}
		static string Str(object m) => m == null ? "Null" : m.ToString();
		public static void Log(object message) => Write("", Str(message), "", LogType.Log);
		public static void LogWarning(object message) => Write("[warning] ", Str(message), "", LogType.Warning);
		public static void LogError(object message) => Write("[error] ", Str(message), "", LogType.Error);
		// one line: the exception and where it was thrown
		public static void LogException(Exception e)
		{
			string at = (e.StackTrace ?? "").Split('\n')[0].Trim();
			Write("[exception] ", e.GetType().Name + ": " + e.Message + (at.Length > 0 ? " " + at : ""), e.StackTrace ?? "", LogType.Exception);
		}
	}

	// Stored in a JSON file: the path comes from SPIDERBITES_PREFS, default ~/.spiderbites/prefs.json. Written on every change.
	public static class PlayerPrefs
	{
		static Dictionary<string, object> values;
		static string loadedFrom;
		static string Path
		{
			get
			{
				string p = Environment.GetEnvironmentVariable("SPIDERBITES_PREFS");
				return string.IsNullOrEmpty(p) ? System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".spiderbites", "prefs.json") : p;
			}
		}
		internal static void Unload() { values = null; }
		static Dictionary<string, object> Values
		{
			get
			{
				string p = Path;
				if (values != null && p == loadedFrom) return values;
				values = new Dictionary<string, object>();
				loadedFrom = p;
				try
				{
					if (File.Exists(p))
						foreach (JsonProperty e in JsonDocument.Parse(File.ReadAllText(p)).RootElement.EnumerateObject())
						{
							JsonElement v = e.Value;
							if (v.ValueKind == JsonValueKind.String) values[e.Name] = v.GetString();
							else if (v.ValueKind == JsonValueKind.Number) values[e.Name] = v.TryGetInt32(out int i) && !v.GetRawText().Contains(".") ? (object)i : (float)v.GetDouble();
						}
				}
				catch (Exception e) { Debug.LogWarning("PlayerPrefs: " + e.Message); }
				return values;
			}
		}
		static T Get<T>(string key, T def) { object v; return Values.TryGetValue(key, out v) && v is T ? (T)v : def; }
		static void Set(string key, object v) { Values[key] = v; Save(); }
		public static int GetInt(string key, int defaultValue = 0) => Get(key, defaultValue);
		public static float GetFloat(string key, float defaultValue = 0) => Get(key, defaultValue);
		public static string GetString(string key, string defaultValue = "") => Get(key, defaultValue);
		public static void SetInt(string key, int value) { Set(key, value); }
		public static void SetFloat(string key, float value) { Set(key, value); }
		public static void SetString(string key, string value) { Set(key, value ?? ""); }
		public static void DeleteKey(string key) { if (Values.Remove(key)) Save(); }
		public static void DeleteAll() { Values.Clear(); Save(); }
		public static void Save()
		{
			var sb = new StringBuilder("{");
			foreach (var kv in Values)
			{
				if (sb.Length > 1) sb.Append(',');
				sb.Append('\n').Append(JsonSerializer.Serialize(kv.Key, Application.Json)).Append(": ");
				if (kv.Value is float) { string f = ((float)kv.Value).ToString("R", System.Globalization.CultureInfo.InvariantCulture); sb.Append(f.Contains(".") || f.Contains("E") ? f : f + ".0"); }
				else sb.Append(JsonSerializer.Serialize(kv.Value, Application.Json));
			}
			sb.Append("\n}\n");
			try
			{
				string dir = System.IO.Path.GetDirectoryName(loadedFrom);
				if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
				File.WriteAllText(loadedFrom, sb.ToString());
			}
			catch (Exception e) { Debug.LogWarning("PlayerPrefs: " + e.Message); }
		}
	}

	// Resources.Load answers from a table the scene fills with Register. A registered GameObject becomes a prefab:
	// it leaves the scene (no messages, not found by Find), is made active, and Instantiate gives live copies.
	public static partial class Resources
	{
		static Dictionary<string, Object> table = new Dictionary<string, Object>();
		internal static void Clear() { table.Clear(); }
		public static void Register(string name, Object obj)
		{
			table[name] = obj;
			var g = obj as GameObject;
			if (g != null) { Engine.MarkAsset(g); g.selfActive = true; }
		}
		public static Object Load(string path) { Object o; return table.TryGetValue(path, out o) && o ? o : null; }
		public static T Load<T>(string path) where T : Object { return Load(path) as T; }
	}

	// Real HTTP, asynchronous: isDone turns true when the answer is in; a coroutine may yield it.
	public sealed class WWW : IDisposable
	{
		static readonly HttpClient client = new HttpClient();
		static readonly List<Task> inFlight = new List<Task>();
		readonly Task task;
		volatile bool done;
		string err;
		byte[] body = new byte[0];

		public WWW(string url) : this(url, null, null) { }
		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			var req = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url);
			string type = "application/x-www-form-urlencoded";
			if (postData != null) req.Content = new ByteArrayContent(postData);
			if (headers != null)
				foreach (var h in headers)
					if (h.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase)) type = h.Value;
					else req.Headers.TryAddWithoutValidation(h.Key, h.Value);
			if (req.Content != null) req.Content.Headers.TryAddWithoutValidation("Content-Type", type);
			task = Fetch(req);
			lock (inFlight) inFlight.Add(task);
		}
		async Task Fetch(HttpRequestMessage req)
		{
			try
			{
				using (HttpResponseMessage r = await client.SendAsync(req).ConfigureAwait(false))
				{
					body = await r.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
					if (!r.IsSuccessStatusCode) err = (int)r.StatusCode + " " + r.ReasonPhrase;
				}
			}
			catch (Exception e) { err = e.InnerException != null ? e.InnerException.Message : e.Message; }
			finally { done = true; }
		}
		public bool isDone => done;
		public string error => done ? err : null;
		public byte[] bytes => done ? body : new byte[0];
		public string text => done ? Encoding.UTF8.GetString(body) : "";
		public void Dispose() { }

		// While requests are in flight a frame lasts at most this long in real time, so answers arrive in game time.
		internal static void WaitForAny(int ms)
		{
			Task[] t;
			lock (inFlight) { inFlight.RemoveAll(x => x.IsCompleted); t = inFlight.ToArray(); }
			if (t.Length > 0) Task.WaitAny(t, ms);
		}
	}
}
