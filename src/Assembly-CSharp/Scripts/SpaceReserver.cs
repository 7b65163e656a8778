/*
 * Keeps a random spot inside the world bounds. The marker jumps to a new random position whenever
 * it overlaps a trigger not named radar, and OccupyLocation hands out its position before moving
 * on.
 */
using System;
using System.Collections;
using UnityEngine;

public class SpaceReserver : MonoBehaviour
{
		public bool IsReady = false;

		void Start ()
		{
				StartCoroutine ("relocated");
		}

		void OnTriggerStay2D (Collider2D col)
		{
				if (IsReady && col.name != "radar") {
						StartCoroutine ("relocated");
				}
		}

		void FixedUpdate ()
		{
				transform.Translate (new Vector3 (.001f, .001f, 0f));
		}

		IEnumerator relocated ()
		{
				IsReady = false;
				yield return null;
				setNewLocation ();
				yield return null;
				IsReady = true;
		}

		/// <summary>
		/// StartCoroutine runs relocated up to its first yield at once, so IsReady is already false
		/// when the position is returned.
		/// </summary>
		public Vector3 OccupyLocation ()
		{
				StartCoroutine ("relocated");
				return transform.position;
		}

		void setNewLocation ()
		{
				transform.position = new Vector3 (UnityEngine.Random.Range (World.minX, World.maxX), UnityEngine.Random.Range (World.minY, World.maxY), 0f);
		}
}
