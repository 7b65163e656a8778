// Stand-in for the Unity engine (UnityEngine): camera, renderers (visibility messages), animator, mesh, audio (a played clip prints its name), canvas.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	// Orthographic 2D camera: its view is 2 * orthographicSize high and aspect times that wide, centred on it.
	public sealed class Camera : Behaviour
	{
		public float orthographicSize = 5;
		/// <summary>
		/// Read only here, derived from the screen each time, unlike Unity, where assigning aspect
		/// overrides the screen ratio.
		/// </summary>
		public float aspect => Screen.height > 0 ? (float)Screen.width / Screen.height : 1;
		public static Camera main => Engine.cameras.Find(c => !c.destroyed && c.enabled && c.go.activeInHierarchy && c.go.tag == "MainCamera");
	}

	public class Renderer : Behaviour
	{
		public string sortingLayerName = "Default";
		public int sortingOrder;
		internal bool visible;
		// a unit square scaled by the object's scale
		internal Bounds bounds { get { Vector3 s = transform.lossyScale; return new Bounds(transform.position, new Vector3(Math.Abs(s.x), Math.Abs(s.y), 0)); } }
	}

	public sealed class SpriteRenderer : Renderer
	{
		public Sprite sprite;
		public Color color = Color.white;
	}

	public sealed class Sprite : Object { }

	public sealed class Animator : Behaviour
	{
		public float speed = 1;
		readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
		/// <summary>
		/// Any name is stored and an unset one reads false, unlike Unity, which warns about a
		/// parameter its controller does not define.
		/// </summary>
		public void SetBool(string name, bool value) => bools[name] = value;
		public bool GetBool(string name) => bools.TryGetValue(name, out bool value) && value;
	}

	public sealed class Mesh : Object
	{
		public Vector3[] vertices = new Vector3[0];
		public Bounds bounds;
		public void RecalculateBounds()
		{
			Vector3 lo = vertices.Length > 0 ? vertices[0] : Vector3.zero, hi = lo;
			foreach (Vector3 v in vertices)
			{
				lo = new Vector3(Math.Min(lo.x, v.x), Math.Min(lo.y, v.y), Math.Min(lo.z, v.z));
				hi = new Vector3(Math.Max(hi.x, v.x), Math.Max(hi.y, v.y), Math.Max(hi.z, v.z));
			}
			bounds = new Bounds((lo + hi) * 0.5f, hi - lo);
		}
	}

	public sealed class MeshFilter : Component
	{
		[SerializeField] Mesh m;
		public Mesh mesh { get => m ?? (m = new Mesh()); set => m = value; }
	}

	public sealed class AudioClip : Object { }

	public sealed class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1;
		public bool mute;
		static void Sound(AudioClip clip, float volume) { if (clip != null && volume > 0) Console.WriteLine("[sound] " + clip.name); }
		public void Play() { if (!mute) Sound(clip, volume); }
		public static void PlayClipAtPoint(AudioClip clip, Vector3 position) => Sound(clip, 1);
		public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume) => Sound(clip, volume);
	}

	public sealed class Canvas : Behaviour
	{
		public bool overrideSorting;
		public int sortingOrder;
	}

	public sealed class CanvasGroup : Behaviour
	{
		public bool blocksRaycasts = true;
	}

	public static partial class Engine
	{
		// OnBecameVisible/OnBecameInvisible when a renderer's bounds enter/leave the main camera's view.
		static void Visibility()
		{
			Camera cam = Camera.main;
			Vector3 c = cam ? cam.transform.position : Vector3.zero;
			float h = cam ? cam.orthographicSize : 0, w = cam ? h * cam.aspect : 0;
			foreach (Renderer r in renderers.ToArray())
			{
				if (r.destroyed) continue;
				bool act = r.go.activeInHierarchy, vis = false;
				if (cam && act && r.enabled)
				{
					Bounds b = r.bounds;
					vis = b.max.x >= c.x - w && b.min.x <= c.x + w && b.max.y >= c.y - h && b.min.y <= c.y + h;
				}
				if (vis == r.visible) continue;
				r.visible = vis;
				if (act) SendAll(r.go, vis ? "OnBecameVisible" : "OnBecameInvisible");
			}
		}
	}
}
