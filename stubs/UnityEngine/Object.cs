// Stand-in for the Unity engine (UnityEngine): Object, GameObject, Component, Transform, Behaviour, MonoBehaviour, ScriptableObject.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute { }

	public class Object
	{
		static int lastId;
		internal int id = ++lastId;
		internal bool destroyed;
		string objName = "";
		public virtual string name { get => objName; set => objName = value; }
		public int GetInstanceID() => id;
		internal Object CloneShallow() { var o = (Object)MemberwiseClone(); o.id = ++lastId; return o; }

		// a destroyed object equals null and converts to false, as in Unity
		static bool Dead(Object o) => (object)o == null || o.destroyed;
		public static implicit operator bool(Object o) => !Dead(o);
		public static bool operator ==(Object x, Object y) => Dead(x) || Dead(y) ? Dead(x) && Dead(y) : ReferenceEquals(x, y);
		public static bool operator !=(Object x, Object y) => !(x == y);
		public override bool Equals(object other) => other is Object ? this == (Object)other : other == null && destroyed;
		public override int GetHashCode() => id;
		public override string ToString() => name + " (" + GetType().FullName + ")";

		public static void Destroy(Object obj) => Destroy(obj, 0);
		public static void Destroy(Object obj, float t) { if (!Dead(obj)) Engine.DestroyLater(obj, t); }
		public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Clone(original, null);
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
			=> (T)Cloner.Clone(original, t => { t.position = position; t.rotation = rotation; });
		public static Object Instantiate(Object original) => Cloner.Clone(original, null);
		public static T FindObjectOfType<T>() where T : Object { T[] a = FindObjectsOfType<T>(); return a.Length > 0 ? a[0] : null; }
		public static T[] FindObjectsOfType<T>() where T : Object
		{
			var r = new List<T>();
			foreach (GameObject g in Engine.Objects())
				if (g.activeInHierarchy)
				{
					if (g is T) r.Add(g as T);
					foreach (Component c in g.comps) if (c is T) r.Add(c as T);
				}
			return r.ToArray();
		}
	}

	public class ScriptableObject : Object
	{
		/// <summary>
		/// This stub needs a public parameterless constructor and only calls it, unlike Unity,
		/// which takes any ScriptableObject type and also runs Awake and OnEnable on the new
		/// instance.
		/// </summary>
		public static T CreateInstance<T>() where T : ScriptableObject, new() => new T();
	}

	// Every GameObject's transform is a RectTransform here, so UI code always finds one.
	public sealed class GameObject : Object
	{
		internal readonly List<Component> comps = new List<Component>();
		internal bool selfActive = true, asset;
		public string tag = "Untagged";
		public int layer;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name)
		{
			this.name = name;
			comps.Add(new RectTransform { go = this });
			Engine.AddObject(this);
		}

		public Transform transform => (Transform)comps[0];
		public bool activeSelf => selfActive;
		public bool activeInHierarchy
		{
			get { for (Transform t = transform; t != null; t = t.parentT) if (!t.go.selfActive || t.go.asset || t.go.destroyed) return false; return true; }
		}
		public void SetActive(bool value)
		{
			if (selfActive == value) return;
			bool was = activeInHierarchy;
			selfActive = value;
			if (was != activeInHierarchy) Engine.Refresh(this);
		}

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
		public Component AddComponent(Type type)
		{
			if (typeof(Transform).IsAssignableFrom(type)) return transform;
			var c = (Component)Activator.CreateInstance(type, true);
			Attach(c);
			Engine.Refresh(c);
			return c;
		}
		internal void Attach(Component c)
		{
			c.go = this;
			comps.Add(c);
			Engine.Register(c);
		}

		public T GetComponent<T>() { foreach (Component c in comps) if (c is T) return (T)(object)c; return default(T); }
		public T[] GetComponents<T>() { var r = new List<T>(); foreach (Component c in comps) if (c is T) r.Add((T)(object)c); return r.ToArray(); }
		public T GetComponentInChildren<T>() { T[] a = GetComponentsInChildren<T>(false); return a.Length > 0 ? a[0] : default(T); }
		public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
		public T[] GetComponentsInChildren<T>(bool includeInactive) { var r = new List<T>(); Collect(this, includeInactive, r); return r.ToArray(); }
		static void Collect<T>(GameObject g, bool inactive, List<T> r)
		{
			if (!inactive && !g.activeInHierarchy) return;
			foreach (Component c in g.comps) if (c is T) r.Add((T)(object)c);
			foreach (Transform ch in g.transform.children.ToArray()) Collect(ch.go, inactive, r);
		}

		public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			if (activeInHierarchy && !Engine.Send(this, methodName, value) && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		public static GameObject Find(string name) => Engine.FindObject(name, false);
		public static GameObject FindGameObjectWithTag(string tag)
		{
			// A tag that is not defined simply finds nothing and gives null in this stub, unlike
			// Unity, which throws.
			foreach (GameObject g in Engine.Objects()) if (g.tag == tag && g.activeInHierarchy) return g;
			return null;
		}
	}

	public class Component : Object
	{
		internal GameObject go;
		public GameObject gameObject => go;
		public Transform transform => go.transform;
		public override string name { get => go.name; set => go.name = value; }
		public string tag { get => go.tag; set => go.tag = value; }
		public T GetComponent<T>() => go.GetComponent<T>();
		public T[] GetComponents<T>() => go.GetComponents<T>();
		public T GetComponentInChildren<T>() => go.GetComponentInChildren<T>();
		public T[] GetComponentsInChildren<T>() => go.GetComponentsInChildren<T>();
		public T[] GetComponentsInChildren<T>(bool includeInactive) => go.GetComponentsInChildren<T>(includeInactive);
		public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) => go.SendMessage(methodName, value, options);
	}

	// 2D affine hierarchy: world = parent.TransformPoint(local), with scale and a rotation about z.
	public class Transform : Component, IEnumerable
	{
		internal Transform parentT;
		internal List<Transform> children = new List<Transform>();
		internal Vector3 lpos, lscale = Vector3.one, leuler;

		internal static Vector3 Rot(Vector3 v, float deg)
		{
			if (deg == 0) return v;
			double a = deg * Mathf.Deg2Rad, c = Math.Cos(a), s = Math.Sin(a);
			return new Vector3((float)(v.x * c - v.y * s), (float)(v.x * s + v.y * c), v.z);
		}
		static float Div(float a, float b) => b == 0 ? 0 : a / b;
		static Vector3 Div(Vector3 a, Vector3 b) => new Vector3(Div(a.x, b.x), Div(a.y, b.y), Div(a.z, b.z));
		public Vector3 TransformPoint(Vector3 p)
		{
			p = lpos + Rot(Vector3.Scale(lscale, p), leuler.z);
			return parentT == null ? p : parentT.TransformPoint(p);
		}
		public Vector3 InverseTransformPoint(Vector3 w) => Div(Rot((parentT == null ? w : parentT.InverseTransformPoint(w)) - lpos, -leuler.z), lscale);

		public Vector3 localPosition { get => lpos; set => lpos = value; }
		public Vector3 position
		{
			get => parentT == null ? lpos : parentT.TransformPoint(lpos);
			set => lpos = parentT == null ? value : parentT.InverseTransformPoint(value);
		}
		public Vector3 localScale { get => lscale; set => lscale = value; }
		public Vector3 lossyScale => parentT == null ? lscale : Vector3.Scale(parentT.lossyScale, lscale);
		public Vector3 localEulerAngles { get => leuler; set => leuler = value; }
		float WorldZ => leuler.z + (parentT == null ? 0 : parentT.WorldZ);
		public Vector3 eulerAngles
		{
			get => new Vector3(leuler.x, leuler.y, Mathf.Repeat(WorldZ, 360));
			set => leuler = new Vector3(value.x, value.y, value.z - (parentT == null ? 0 : parentT.WorldZ));
		}
		public Quaternion rotation { get => Quaternion.Euler(0, 0, WorldZ); set => eulerAngles = value.eulerAngles; }
		public void Translate(Vector3 t) => position += Rot(t, WorldZ);

		public Transform parent { get => parentT; set => SetParent(value, true); }
		public Transform root => parentT == null ? this : parentT.root;
		public void SetParent(Transform p) => SetParent(p, true);
		public void SetParent(Transform p, bool worldPositionStays)
		{
			for (Transform a = p; a != null; a = a.parentT) if (a == this) return;
			bool was = go.activeInHierarchy;
			Vector3 wp = position, ws = lossyScale;
			float wz = WorldZ;
			parentT?.children.Remove(this);
			parentT = p;
			if (p != null) { p.children.Add(this); if (p.go.asset) Engine.MarkAsset(go); }
			if (worldPositionStays)
			{
				lscale = p == null ? ws : Div(ws, p.lossyScale);
				leuler.z = wz - (p == null ? 0 : p.WorldZ);
				position = wp;
			}
			if (was != go.activeInHierarchy) Engine.Refresh(go);
		}
		public int childCount => children.Count;
		public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();
		// a child name or a path "A/B" below this transform
		public Transform Find(string path)
		{
			Transform t = this;
			foreach (string part in path.Split('/'))
			{
				t = t.children.Find(c => c.go.name == part && !c.destroyed);
				if (t == null) return null;
			}
			return t;
		}
		public Transform FindChild(string name) => Find(name);
	}

	// anchoredPosition is the local x/y position
	public sealed class RectTransform : Transform
	{
		public Vector2 sizeDelta = new Vector2(100, 100);
		/// <summary>
		/// Unity measures anchoredPosition from the anchor reference point, so the two agree with
		/// Unity only where that point sits at the parent's origin.
		/// </summary>
		public Vector2 anchoredPosition { get => localPosition; set => localPosition = new Vector3(value.x, value.y, localPosition.z); }
	}

	public class Behaviour : Component
	{
		[SerializeField] bool isEnabled = true;
		internal bool live;
		public bool enabled { get => isEnabled; set { if (isEnabled == value) return; isEnabled = value; Engine.Refresh(this); } }
		public bool isActiveAndEnabled => isEnabled && go != null && go.activeInHierarchy;
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool awoken, started;
		public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine, null);
		public Coroutine StartCoroutine(string methodName, object value = null)
		{
			var e = Engine.CallNamed(this, methodName, value) as IEnumerator;
			if (e == null) Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
			return Engine.StartCoroutine(this, e, methodName);
		}
		public void StopCoroutine(string methodName) => Engine.StopCoroutines(this, c => c.methodName == methodName);
		public void StopAllCoroutines() => Engine.StopCoroutines(this, c => true);
	}
}
