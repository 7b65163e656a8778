// Stand-in for the Unity engine (UnityEngine): 2D circle colliders with trigger messages (and a layer collision matrix), and Rigidbody2D motion
// (velocity, forces with mass and drag, gravity (0, -9.81) times gravityScale; kinematic bodies only move by velocity; no collision response).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Collider2D : Behaviour
	{
		public bool isTrigger;
		internal virtual float R => 0;
		public Bounds bounds { get { float r = R; return new Bounds(transform.position, new Vector3(2 * r, 2 * r, 0)); } }
	}

	public class CircleCollider2D : Collider2D
	{
		public float radius = 0.5f;
		// the radius times the larger scale axis, as Unity does
		internal override float R { get { Vector3 s = transform.lossyScale; return radius * Math.Max(Math.Abs(s.x), Math.Abs(s.y)); } }
	}

	// the project's layer collision matrix: pairs of layers whose colliders never meet
	public static class Physics2D
	{
		internal static readonly HashSet<int> ignored = new HashSet<int>();
		public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
		{
			int key = Math.Min(layer1, layer2) * 32 + Math.Max(layer1, layer2);
			if (ignore) ignored.Add(key); else ignored.Remove(key);
		}
		internal static bool Ignored(int a, int b) => ignored.Count > 0 && ignored.Contains(Math.Min(a, b) * 32 + Math.Max(a, b));
	}

	public sealed class Rigidbody2D : Component
	{
		public Vector2 velocity;
		public float mass = 1, drag, gravityScale = 1;
		public bool isKinematic;
		internal Vector2 force;
		public void AddForce(Vector2 f) => force += f;
	}

	public static partial class Engine
	{
		static Dictionary<long, KeyValuePair<Collider2D, Collider2D>> contacts = new Dictionary<long, KeyValuePair<Collider2D, Collider2D>>();

		// Each fixed step: move bodies, then OnTriggerEnter2D/Stay2D/Exit2D(other) to both objects of each overlapping pair where one is a trigger.
		static void Physics()
		{
			foreach (Rigidbody2D b in bodies.ToArray())
			{
				if (b.destroyed || !b.go.activeInHierarchy) continue;
				if (!b.isKinematic)
					b.velocity = (b.velocity + b.force * (Dt / (b.mass > 0 ? b.mass : 1)) + new Vector2(0, -9.81f * b.gravityScale * Dt)) * Mathf.Clamp01(1 - b.drag * Dt);
				b.force = Vector2.zero;
				if (b.velocity != Vector2.zero) b.transform.position += (Vector3)(b.velocity * Dt);
			}
			List<Collider2D> cols = colliders.FindAll(c => !c.destroyed && c.enabled && c.go.activeInHierarchy);
			int n = cols.Count;
			var ctr = new Vector2[n];
			var rad = new float[n];
			var minX = new float[n];
			var order = new int[n];
			for (int i = 0; i < n; i++) { ctr[i] = cols[i].bounds.center; rad[i] = cols[i].R; minX[i] = ctr[i].x - rad[i]; order[i] = i; }
			Array.Sort((float[])minX.Clone(), order);
			var found = new Dictionary<long, KeyValuePair<Collider2D, Collider2D>>();
			for (int oi = 0; oi < n; oi++)
			{
				int i = order[oi];
				for (int oj = oi + 1; oj < n && minX[order[oj]] <= ctr[i].x + rad[i]; oj++)
				{
					int j = order[oj];
					Collider2D a = cols[i], b = cols[j];
					if ((!a.isTrigger && !b.isTrigger) || a.go == b.go || Physics2D.Ignored(a.go.layer, b.go.layer) || (ctr[i] - ctr[j]).sqrMagnitude >= (rad[i] + rad[j]) * (rad[i] + rad[j])) continue;
					if (a.id > b.id) { a = cols[j]; b = cols[i]; }
					found[((long)a.id << 32) | (uint)b.id] = new KeyValuePair<Collider2D, Collider2D>(a, b);
				}
			}
			var old = contacts;
			contacts = found;
			foreach (var kv in found) Touch(kv.Value, old.ContainsKey(kv.Key) ? "OnTriggerStay2D" : "OnTriggerEnter2D");
			foreach (var kv in old) if (!found.ContainsKey(kv.Key) && !kv.Value.Key.destroyed && !kv.Value.Value.destroyed) Touch(kv.Value, "OnTriggerExit2D");
		}
		static void Touch(KeyValuePair<Collider2D, Collider2D> p, string message)
		{
			SendAll(p.Key.go, message, p.Value);
			if (!p.Value.destroyed) SendAll(p.Value.go, message, p.Key);
		}
	}
}
