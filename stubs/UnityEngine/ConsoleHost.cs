// Stand-in for the Unity player's window, keyboard, mouse and hosting web page: a console host that reads commands between frames.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
	public static class ConsoleHost
	{
		public static Action<GameObject, PointerEventData> DragBinding;
		static bool quit;
		internal static void Reset() { DragBinding = null; quit = false; }

		// Reads commands until quit or end of input. Typed (realTime): frames run paced to real time while waiting for input.
		// Redirected: after each command (but look) 5 frames run at full speed.
		public static int Run(TextReader input, bool realTime)
		{
			quit = false;
			Engine.paced = realTime;
			if (!realTime)
			{
				string line;
				while (!quit && (line = input.ReadLine()) != null)
				{
					Execute(line);
					if (!quit && !line.TrimStart().StartsWith("look")) for (int i = 0; i < 5; i++) Engine.Step();
				}
			}
			else
			{
				var queue = new ConcurrentQueue<string>();
				var reader = new Thread(() => { string l; while ((l = input.ReadLine()) != null) queue.Enqueue(l); }) { IsBackground = true };
				reader.Start();
				var clock = Stopwatch.StartNew();
				long next = 0;
				while (!quit)
				{
					string l;
					while (!quit && queue.TryDequeue(out l)) Execute(l);
					if (quit || (!reader.IsAlive && queue.IsEmpty)) break;
					Engine.Step();
					next += (long)(Engine.Dt * 1000);
					long wait = next - clock.ElapsedMilliseconds;
					if (wait > 0) Thread.Sleep((int)wait); else if (wait < -250) next = clock.ElapsedMilliseconds;
				}
			}
			Engine.paced = false;
			if (!quit) Execute("quit");
			return 0;
		}

		static string Next(ref string rest)
		{
			rest = rest.TrimStart();
			if (rest.Length == 0) return "";
			int end;
			string tok;
			if (rest[0] == '"') { end = rest.IndexOf('"', 1); if (end < 0) end = rest.Length; tok = rest.Substring(1, Math.Max(0, end - 1)); end++; }
			else { end = 0; while (end < rest.Length && !char.IsWhiteSpace(rest[end])) end++; tok = rest.Substring(0, end); }
			rest = end >= rest.Length ? "" : rest.Substring(end).TrimStart();
			return tok;
		}
		static float Num(ref string rest) => float.Parse(Next(ref rest), CultureInfo.InvariantCulture);
		static GameObject Obj(string spec)
		{
			GameObject g = spec.Length == 0 ? null : Engine.FindObject(spec, true);
			if (g == null) Console.WriteLine("no object: " + spec);
			return g;
		}
		static bool Shown(GameObject g, string spec)
		{
			if (g.activeInHierarchy) return true;
			Console.WriteLine("not shown: " + spec);
			return false;
		}

		public static void Execute(string commandLine)
		{
			string rest = (commandLine ?? "").Trim();
			if (rest.Length == 0 || rest.StartsWith("#")) return;
			string cmd = Next(ref rest).ToLowerInvariant(), spec;
			GameObject g;
			try
			{
				switch (cmd)
				{
					case "click":
						spec = Next(ref rest);
						g = spec.Length == 0 ? null : Engine.FindObject(spec, true);
						if ((g == null || !g.activeInHierarchy) && GUI.shown.Contains("[" + spec + "]")) { GUI.click = spec; break; }
						if (Obj(spec) == null || !Shown(g, spec)) break;
						var b = g.GetComponent<Button>();
						var t = g.GetComponent<Toggle>();
						// The button's onClick is invoked directly, with no pointer raycast, so a
						// panel lying over the button does not block the click here as it would in
						// Unity.
						if (b != null && b.enabled && b.interactable) b.onClick.Invoke();
						else if (t != null && t.enabled && t.interactable) t.isOn = !t.isOn;
						else Console.WriteLine("nothing to click: " + spec);
						break;
					case "toggle":
						spec = Next(ref rest);
						if ((g = Obj(spec)) == null || !Shown(g, spec)) break;
						var tg = g.GetComponent<Toggle>();
						if (tg == null || !tg.interactable) Console.WriteLine("no toggle: " + spec);
						else tg.isOn = Next(ref rest).ToLowerInvariant() != "off";
						break;
					case "type":
						spec = Next(ref rest);
						if ((g = Obj(spec)) == null || !Shown(g, spec)) break;
						var f = g.GetComponent<InputField>();
						if (f == null || !f.enabled || !f.interactable) { Console.WriteLine("no input field: " + spec); break; }
						f.text = rest;
						f.onEndEdit.Invoke(f.text);
						break;
					case "gui": GUI.typed = rest; break;
					case "key":
						var keys = new System.Collections.Generic.List<KeyCode>();
						foreach (string k in Next(ref rest).Split('+'))
						{
							KeyCode code;
							if (k.Length == 1 && char.IsDigit(k[0])) code = KeyCode.Alpha0 + (k[0] - '0');
							else if (k.Equals("enter", StringComparison.OrdinalIgnoreCase)) code = KeyCode.Return;
							else if (!Enum.TryParse(k, true, out code) || k.Length == 0 || char.IsDigit(k[0])) { Console.WriteLine("unknown key: " + k); return; }
							keys.Add(code);
						}
						Input.Press(keys);
						break;
					case "mouse": Input.mousePosition = new Vector3(Num(ref rest), Num(ref rest), 0); break;
					case "tilt": Input.acceleration = new Vector3(Num(ref rest), Num(ref rest), 0); break;
					case "wheel": Input.Wheel(Num(ref rest)); break;
					case "drag":
						spec = Next(ref rest);
						if ((g = Obj(spec)) == null || !Shown(g, spec)) break;
						Drag(g, Num(ref rest), Num(ref rest));
						break;
					case "screen": Screen.Set((int)Num(ref rest), (int)Num(ref rest), rest.Length > 0 ? Num(ref rest) : Screen.dpi); break;
					case "send":
						spec = Next(ref rest);
						if ((g = Obj(spec)) == null) break;
						string method = Next(ref rest);
						if (!Engine.Send(g, method, rest.Length > 0 ? rest : null)) Console.WriteLine("no receiver: " + method + " on " + spec);
						break;
					case "wait": Engine.Run(Num(ref rest)); break;
					case "look": Console.Write(Look(rest.Length > 0 ? Next(ref rest) : null)); break;
					case "quit":
						quit = true;
						Engine.Broadcast("OnApplicationQuit");
						break;
					default: Console.WriteLine("unknown command: " + cmd); break;
				}
			}
			catch (FormatException) { Console.WriteLine("bad number in: " + commandLine); }
			catch (Exception e) { Debug.LogException(e); }
		}

		static void Drag(GameObject g, float x, float y)
		{
			var data = new PointerEventData();
			Vector3 start = g.transform.position;
			Input.mousePosition = start;
			data.position = start;
			// Drag events reach only the components on the named object itself, whereas Unity's
			// event system passes them up to the nearest parent that has a handler.
			foreach (IBeginDragHandler h in g.GetComponents<IBeginDragHandler>()) if (On(h)) h.OnBeginDrag(data);
			// The host moves the object to the given local position itself, while Unity's event
			// system never moves a dragged object and leaves that to the handlers.
			g.transform.localPosition = new Vector3(x, y, g.transform.localPosition.z);
			Vector3 end = g.transform.position;
			Input.mousePosition = end;
			data.position = end;
			data.delta = end - start;
			// Each drag sends a single OnDrag covering the whole movement, not one OnDrag per
			// frame of pointer movement as in Unity.
			foreach (IDragHandler h in g.GetComponents<IDragHandler>()) if (On(h)) h.OnDrag(data);
			foreach (IEndDragHandler h in g.GetComponents<IEndDragHandler>()) if (On(h)) h.OnEndDrag(data);
			if (DragBinding != null) DragBinding(g, data);
		}
		static bool On(object h) => !(h is Behaviour) || ((Behaviour)h).isActiveAndEnabled;

		static readonly Regex rich = new Regex("</?(color|b|i|size|material)(=[^>]*)?>");
		static string Clean(string s) => rich.Replace(s, "").Replace("\r", "").Replace("\n", " / ");
		static string F(float v) => v.ToString("0.##", CultureInfo.InvariantCulture);

		// Every non-empty Text on an active object (with its path) and what the last OnGUI drew; or one object's active subtree.
		public static string Look(string path = null)
		{
			var sb = new StringBuilder();
			if (path == null)
			{
				foreach (GameObject g in Engine.Objects()) if (g.transform.parentT == null) Texts(g, sb);
				foreach (string s in GUI.shown) sb.Append("gui: ").Append(Clean(s)).Append('\n');
				return sb.ToString();
			}
			GameObject o = Engine.FindObject(path, true);
			if (o == null) return "no object: " + path + "\n";
			if (!o.activeInHierarchy) return o.name + " (not shown)\n";
			Tree(o, 0, sb);
			return sb.ToString();
		}
		static void Texts(GameObject g, StringBuilder sb)
		{
			if (!g.activeInHierarchy) return;
			foreach (Component c in g.comps)
				if (c is Text && ((Text)c).enabled && ((Text)c).text.Length > 0) sb.Append(Engine.PathOf(g)).Append(": ").Append(Clean(((Text)c).text)).Append('\n');
			foreach (Transform t in g.transform.children) Texts(t.go, sb);
		}
		static void Tree(GameObject g, int depth, StringBuilder sb)
		{
			Vector3 p = g.transform.position, s = g.transform.localScale;
			sb.Append(' ', depth * 2).Append(g.name).Append(" (").Append(F(p.x)).Append(", ").Append(F(p.y)).Append(") scale (").Append(F(s.x)).Append(", ").Append(F(s.y)).Append(')');
			foreach (Component c in g.comps)
			{
				if (c is Text && ((Text)c).text.Length > 0) sb.Append(" \"").Append(Clean(((Text)c).text)).Append('"');
				if (c is Toggle) sb.Append(((Toggle)c).isOn ? " [on]" : " [off]");
				if (c is InputField) sb.Append(" [input: ").Append(((InputField)c).text).Append(']');
			}
			sb.Append('\n');
			foreach (Transform t in g.transform.children) if (t.go.activeInHierarchy) Tree(t.go, depth + 1, sb);
		}
	}
}
