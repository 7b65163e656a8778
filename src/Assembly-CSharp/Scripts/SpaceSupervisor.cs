/*
 * Creates 15 reservers as children at start and hands out the position of the first ready one, or
 * logs and returns Vector3.zero when none is ready.
 */
using System.Collections.Generic;
using UnityEngine;

public class SpaceSupervisor : MonoBehaviour
{

		public GameObject SpaceReserverPrefab;

		List<SpaceReserver> reservers = new List<SpaceReserver> ();
		int max = 15;

		void Start ()
		{
				for (var i = 0; i < max; i++) {
						var g = Instantiate (SpaceReserverPrefab);
						g.transform.SetParent (gameObject.transform, false);
						reservers.Add (g.GetComponent<SpaceReserver> ());
				}
		}

		public Vector3 GetFreeLocation ()
		{
				foreach (var r in reservers) {
						if (r.IsReady) {
								return r.OccupyLocation ();
						}
				}
				// else
				App.log ("No space for new Amoeba found!");
				return Vector3.zero;
		}
}
