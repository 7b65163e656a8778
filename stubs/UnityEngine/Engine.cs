// Stand-in for the Unity engine (UnityEngine): the player loop (Engine), messages by name, coroutines, Destroy, Instantiate, scene loading.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal string methodName;
		internal Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal bool done;
		internal int resumeFrame;
		internal double resumeTime;
		internal object waitOn;
		internal bool Ready => Engine.frameCount >= resumeFrame && Engine.now + 1e-6 >= resumeTime
			&& (waitOn == null || (waitOn is Coroutine ? ((Coroutine)waitOn).done : ((WWW)waitOn).isDone));
	}

	// The stand-in's driver (not Unity API): one Step() is one frame of 0.02 s game time.
	public static partial class Engine
	{
		internal const float Dt = 0.02f;
		static List<GameObject> objects = new List<GameObject>();
		internal static List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		internal static List<Collider2D> colliders = new List<Collider2D>();
		internal static List<Rigidbody2D> bodies = new List<Rigidbody2D>();
		internal static List<Renderer> renderers = new List<Renderer>();
		internal static List<Camera> cameras = new List<Camera>();
		static List<Coroutine> coroutines = new List<Coroutine>();
		static List<KeyValuePair<int, Action>> scheduled = new List<KeyValuePair<int, Action>>();
		static List<KeyValuePair<double, Object>> timedDestroys = new List<KeyValuePair<double, Object>>();
		static List<Object> pendingDestroys = new List<Object>();
		static Dictionary<string, Action> scenes = new Dictionary<string, Action>();
		static Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();
		static string pendingLevel;
		static int frame;
		internal static double now;
		internal static bool paced;

		public static int frameCount => frame;

		public static void Reset()
		{
			foreach (GameObject g in objects.ToArray()) if (g.transform.parentT == null) DestroyNow(g, false);
			objects.Clear(); behaviours.Clear(); colliders.Clear(); bodies.Clear(); renderers.Clear(); cameras.Clear();
			coroutines.Clear(); scheduled.Clear(); timedDestroys.Clear(); pendingDestroys.Clear(); contacts.Clear();
			pendingLevel = null; frame = 0; now = 0; Time.timeScale = 1;
			Screen.Reset(); Input.Reset(); Resources.Clear(); PlayerPrefs.Unload(); GUI.Reset(); Application.Reset(); ConsoleHost.Reset();
			Random.InitState(Random.DefaultSeed);
		}

		public static void RegisterScene(string name, Action build) => scenes[name] = build;
		internal static void LoadLevel(string name) => pendingLevel = name;
		public static void Schedule(Action action, int frames = 1) => scheduled.Add(new KeyValuePair<int, Action>(frame + Math.Max(1, frames), action));

		public static void Run(float seconds)
		{
			for (int i = (int)Math.Ceiling(seconds / Dt - 1e-4); i > 0; i--) Step();
		}

		public static void Step()
		{
			frame++;
			now += Time.deltaTime;
			Input.BeginFrame();
			for (int i = 0; i < scheduled.Count; i++)
				if (scheduled[i].Key <= frame)
				{
					Action a = scheduled[i].Value;
					scheduled.RemoveAt(i--);
					Guard(a);
				}
			foreach (MonoBehaviour m in behaviours.ToArray())
				if (m.live && !m.started)
				{
					m.started = true;
					StartCoroutine(m, Call(m, "Start") as IEnumerator, null);
				}
			// Exactly one FixedUpdate runs before each Update, whereas in Unity the number of
			// FixedUpdate calls in a frame depends on how much time that frame took.
			Phase("FixedUpdate");
			Physics();
			Phase("Update");
			foreach (Coroutine c in coroutines.ToArray())
				if (!c.done && (c.owner.destroyed || !c.owner.go.activeInHierarchy)) c.done = true;
				else if (!c.done && c.Ready) Advance(c);
			coroutines.RemoveAll(c => c.done);
			Phase("LateUpdate");
			Visibility();
			GUI.Phase();
			EndOfFrame();
			if (!paced) WWW.WaitForAny(20);
		}

		static void EndOfFrame()
		{
			for (int i = 0; i < timedDestroys.Count; i++)
				if (timedDestroys[i].Key <= now + 1e-6) { pendingDestroys.Add(timedDestroys[i].Value); timedDestroys.RemoveAt(i--); }
			while (pendingDestroys.Count > 0)
			{
				Object o = pendingDestroys[0];
				pendingDestroys.RemoveAt(0);
				DestroyNow(o, true);
			}
			if (pendingLevel != null)
			{
				Action build;
				if (!scenes.TryGetValue(pendingLevel, out build)) Debug.LogError("Level '" + pendingLevel + "' couldn't be loaded because it has not been registered");
				else
				{
					foreach (GameObject g in Objects()) if (g.transform.parentT == null) DestroyNow(g, true);
					Guard(build);
				}
				pendingLevel = null;
			}
			objects.RemoveAll(o => o.destroyed);
			behaviours.RemoveAll(o => o.destroyed);
			colliders.RemoveAll(o => o.destroyed);
			bodies.RemoveAll(o => o.destroyed);
			renderers.RemoveAll(o => o.destroyed);
			cameras.RemoveAll(o => o.destroyed);
		}

		static void Phase(string message)
		{
			foreach (MonoBehaviour m in behaviours.ToArray()) if (m.live && m.started && !m.destroyed) Call(m, message);
		}

		static void Guard(Action a) { try { a(); } catch (Exception e) { Debug.LogException(e); } }

		// ---- objects and components
		internal static void AddObject(GameObject g) => objects.Add(g);
		internal static List<GameObject> Objects() => objects.FindAll(g => !g.destroyed && !g.asset);
		internal static void Register(Component c)
		{
			if (c is MonoBehaviour) behaviours.Add((MonoBehaviour)c);
			if (c is Collider2D) colliders.Add((Collider2D)c);
			if (c is Rigidbody2D) bodies.Add((Rigidbody2D)c);
			if (c is Renderer) renderers.Add((Renderer)c);
			if (c is Camera) cameras.Add((Camera)c);
		}
		internal static void MarkAsset(GameObject g)
		{
			g.asset = true;
			foreach (Transform t in g.transform.children) MarkAsset(t.go);
		}

		// Brings a behaviour in line with its object and enabled flag: Awake once when first active, then OnEnable/OnDisable.
		internal static void Refresh(Component c)
		{
			var b = c as Behaviour;
			if (b == null || b.destroyed) return;
			var m = b as MonoBehaviour;
			bool act = b.go.activeInHierarchy;
			if (act && m != null && !m.awoken)
			{
				m.awoken = true;
				Call(m, "Awake");
				act = !b.destroyed && b.go.activeInHierarchy;
			}
			bool want = act && b.enabled;
			if (want == b.live) return;
			b.live = want;
			if (m != null) Call(m, want ? "OnEnable" : "OnDisable");
		}
		// after a change of activeInHierarchy; a deactivated object's coroutines stop
		internal static void Refresh(GameObject g)
		{
			foreach (Component c in g.comps.ToArray()) Refresh(c);
			if (!g.activeInHierarchy)
				foreach (Component c in g.comps) if (c is MonoBehaviour) StopCoroutines((MonoBehaviour)c, x => true);
			foreach (Transform t in g.transform.children.ToArray()) if (t.go.selfActive) Refresh(t.go);
		}

		internal static void DestroyLater(Object o, float t)
		{
			if (t > 0) timedDestroys.Add(new KeyValuePair<double, Object>(now + t, o));
			else if (!pendingDestroys.Contains(o)) pendingDestroys.Add(o);
		}
		internal static void DestroyNow(Object o, bool messages)
		{
			if (o.destroyed) return;
			if (o is GameObject)
			{
				var g = (GameObject)o;
				KillTree(g, messages);
				g.transform.parentT?.children.Remove(g.transform);
			}
			else if (o is Transform) Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
			else if (o is Component)
			{
				Kill((Component)o, messages);
				((Component)o).go.comps.Remove((Component)o);
			}
			else o.destroyed = true;
		}
		static void KillTree(GameObject g, bool messages)
		{
			foreach (Component c in g.comps.ToArray()) if (!(c is Transform)) Kill(c, messages);
			foreach (Transform t in g.transform.children.ToArray()) KillTree(t.go, messages);
			g.transform.destroyed = g.destroyed = true;
		}
		static void Kill(Component c, bool messages)
		{
			if (c.destroyed) return;
			var b = c as Behaviour;
			var m = c as MonoBehaviour;
			if (m != null) StopCoroutines(m, x => true);
			if (b != null && b.live) { b.live = false; if (messages && m != null) Call(m, "OnDisable"); }
			if (messages && m != null && m.awoken) Call(m, "OnDestroy");
			c.destroyed = true;
		}

		// ---- messages: found by name on the most-derived class first (any visibility), cached per type
		internal static MethodInfo FindMethod(Type type, string name, int argc)
		{
			var key = (type, name, argc);
			MethodInfo found;
			if (methods.TryGetValue(key, out found)) return found;
			for (Type t = type; t != null && found == null && t != typeof(MonoBehaviour); t = t.BaseType)
				foreach (MethodInfo mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (mi.Name == name && !mi.IsGenericMethodDefinition && mi.GetParameters().Length == argc) { found = mi; break; }
			return methods[key] = found;
		}
		static object Invoke(object target, MethodInfo mi, object[] args)
		{
			try { return mi.Invoke(target, args); }
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
			catch (ArgumentException e) { Debug.LogException(e); }
			return null;
		}
		internal static object Call(MonoBehaviour m, string name, params object[] args)
		{
			MethodInfo mi = FindMethod(m.GetType(), name, args.Length);
			return mi == null ? null : Invoke(m, mi, args);
		}
		internal static object CallNamed(MonoBehaviour m, string name, object value)
		{
			object r;
			TryNamed(m, name, value, out r);
			return r;
		}
		// a one-parameter method taking the value (a string is converted to a number/enum parameter), else a parameterless one
		static bool TryNamed(MonoBehaviour m, string name, object value, out object result)
		{
			result = null;
			MethodInfo mi = FindMethod(m.GetType(), name, 1);
			if (mi != null)
			{
				Type p = mi.GetParameters()[0].ParameterType;
				object v = value;
				if (v is string && (p.IsPrimitive || p.IsEnum))
					try { v = p.IsEnum ? Enum.Parse(p, (string)v, true) : Convert.ChangeType(v, p, System.Globalization.CultureInfo.InvariantCulture); } catch (Exception) { }
				if (v == null ? !p.IsValueType : p.IsInstanceOfType(v)) { result = Invoke(m, mi, new object[] { v }); return true; }
			}
			mi = FindMethod(m.GetType(), name, 0);
			if (mi != null) result = Invoke(m, mi, new object[0]);
			return mi != null;
		}
		internal static bool Send(GameObject g, string name, object value)
		{
			bool any = false;
			object r;
			foreach (Component c in g.comps.ToArray())
				if (c is MonoBehaviour && !c.destroyed && TryNamed((MonoBehaviour)c, name, value, out r)) any = true;
			return any;
		}
		internal static void SendAll(GameObject g, string name, params object[] args)
		{
			foreach (Component c in g.comps.ToArray())
				if (c is MonoBehaviour && !c.destroyed && ((MonoBehaviour)c).awoken) Call((MonoBehaviour)c, name, args);
		}

		public static void Broadcast(string message, params object[] args)
		{
			args = args ?? new object[] { null };
			foreach (MonoBehaviour m in behaviours.ToArray())
			{
				MethodInfo mi = m.live && !m.destroyed ? FindMethod(m.GetType(), message, args.Length) : null;
				if (mi != null) Invoke(m, mi, args);
			}
		}

		// ---- coroutines: the first part runs at once; yield null = next frame, WaitForSeconds = game time,
		// an IEnumerator runs nested, a Coroutine or WWW is waited for
		internal static Coroutine StartCoroutine(MonoBehaviour m, IEnumerator e, string name)
		{
			if (e == null || m.destroyed) return null;
			if (!m.go.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + m.name + "' is inactive!");
				return null;
			}
			var c = new Coroutine { owner = m, methodName = name };
			c.stack.Push(e);
			coroutines.Add(c);
			Advance(c);
			return c;
		}
		static void Advance(Coroutine c)
		{
			while (!c.done)
			{
				IEnumerator top = c.stack.Peek();
				bool more;
				try { more = top.MoveNext(); }
				catch (Exception e) { Debug.LogException(e); c.done = true; break; }
				if (c.done) break;
				if (!more)
				{
					c.stack.Pop();
					c.done = c.stack.Count == 0;
					continue;
				}
				object y = top.Current;
				if (y is IEnumerator) { c.stack.Push((IEnumerator)y); continue; }
				c.resumeFrame = frame + 1;
				c.resumeTime = y is WaitForSeconds ? now + ((WaitForSeconds)y).seconds : 0;
				c.waitOn = y is Coroutine || y is WWW ? y : null;
				return;
			}
		}
		internal static void StopCoroutines(MonoBehaviour m, Predicate<Coroutine> which)
		{
			foreach (Coroutine c in coroutines) if (c.owner == m && !c.done && which(c)) c.done = true;
		}

		// ---- lookups
		internal static string PathOf(GameObject g) => g.transform.parentT == null ? g.name : PathOf(g.transform.parentT.go) + "/" + g.name;
		// a name or a path "A/B" (A anywhere); an active object first, else an inactive one if asked
		internal static GameObject FindObject(string spec, bool inactiveToo)
		{
			string[] parts = spec.Trim('/').Split(new[] { '/' }, 2);
			GameObject best = null;
			foreach (GameObject g in Objects())
			{
				Transform t = g.name != parts[0] ? null : parts.Length == 1 ? g.transform : g.transform.Find(parts[1]);
				if (t == null) continue;
				if (t.go.activeInHierarchy) return t.go;
				if (inactiveToo && best == null) best = t.go;
			}
			return best;
		}
	}

	// Object.Instantiate: copies the hierarchy and every field Unity would serialize (public or [SerializeField], inherited too),
	// giving the copy its own arrays, lists and serializable objects, and pointing references inside the hierarchy to the copies.
	static class Cloner
	{
		const BindingFlags All = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		internal static Object Clone(Object original, Action<Transform> place)
		{
			if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject src = original as GameObject ?? (original as Component)?.go;
			if (src == null)
			{
				Object o = original.CloneShallow();
				o.name = original.name + "(Clone)";
				return o;
			}
			var map = new Dictionary<Object, Object>();
			var pairs = new List<KeyValuePair<Component, Component>>();
			GameObject root = CopyTree(src, map, pairs);
			root.name = src.name + "(Clone)";
			foreach (var p in pairs) CopyFields(p.Key, p.Value, p.Key.GetType(), map, 0);
			place?.Invoke(root.transform);
			Unlatch(root);
			Engine.Refresh(root);
			return map[original];
		}
		// copies are built as assets (no messages) until complete
		static GameObject CopyTree(GameObject src, Dictionary<Object, Object> map, List<KeyValuePair<Component, Component>> pairs)
		{
			var g = new GameObject(src.name) { asset = true, selfActive = src.selfActive, tag = src.tag, layer = src.layer };
			var s = (RectTransform)src.transform;
			var d = (RectTransform)g.transform;
			d.lpos = s.lpos; d.lscale = s.lscale; d.leuler = s.leuler; d.sizeDelta = s.sizeDelta;
			map[src] = g;
			map[s] = d;
			foreach (Component c in src.comps)
				if (!(c is Transform))
				{
					var n = (Component)Activator.CreateInstance(c.GetType(), true);
					g.Attach(n);
					map[c] = n;
					pairs.Add(new KeyValuePair<Component, Component>(c, n));
				}
			foreach (Transform t in s.children)
			{
				GameObject cg = CopyTree(t.go, map, pairs);
				cg.transform.parentT = d;
				d.children.Add(cg.transform);
			}
			return g;
		}
		static void Unlatch(GameObject g)
		{
			g.asset = false;
			foreach (Transform t in g.transform.children) Unlatch(t.go);
		}
		static bool Serializable(Type t)
		{
			// A public delegate field counts as serializable here, so the clone gets the same
			// delegate as the original. Unity does not serialize plain delegate fields, so a Unity
			// clone keeps the value its constructor gives the field.
			if (t.IsValueType || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || typeof(Delegate).IsAssignableFrom(t)) return true;
			if (t.IsArray) return Serializable(t.GetElementType());
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
			return t.IsClass && t.IsDefined(typeof(SerializableAttribute), false) && (t.Namespace == null || !t.Namespace.StartsWith("System"));
		}
		static void CopyFields(object s, object d, Type type, Dictionary<Object, Object> map, int depth)
		{
			for (Type t = type; t != null && t != typeof(Object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(All))
					if (!f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false) && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && Serializable(f.FieldType))
						f.SetValue(d, Remap(f.GetValue(s), map, depth));
		}
		static object Remap(object v, Dictionary<Object, Object> map, int depth)
		{
			Object m;
			if (v is Object) return map.TryGetValue((Object)v, out m) ? m : v;
			if (v == null || v is string || v is Delegate || v.GetType().IsValueType) return v;
			Type t = v.GetType();
			if (v is Array)
			{
				var a = (Array)v;
				Array n = Array.CreateInstance(t.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) n.SetValue(Remap(a.GetValue(i), map, depth), i);
				return n;
			}
			if (v is IList)
			{
				var n = (IList)Activator.CreateInstance(t);
				foreach (object x in (IList)v) n.Add(Remap(x, map, depth));
				return n;
			}
			// Past seven levels of nested serializable objects, the clone shares the original's
			// object instead of getting its own copy. Unity does not share such objects between
			// instances; it stops serializing at its own depth limit.
			if (depth >= 7) return v;
			object c = t.GetConstructor(All & ~BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null) != null
				? Activator.CreateInstance(t, true) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
			CopyFields(v, c, t, map, depth + 1);
			return c;
		}
	}
}
