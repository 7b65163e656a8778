/*
 * Reapplies the configured sorting layer name and order to this object's renderer every frame, and
 * does nothing when no renderer is attached.
 */
using UnityEngine;

public class SetSortingLayer : MonoBehaviour
{
		public string sortingLayerName;
		public int sortingOrder;

		void Update ()
		{
				if (GetComponent<Renderer> () != null) {
						GetComponent<Renderer> ().sortingLayerName = sortingLayerName;
						GetComponent<Renderer> ().sortingOrder = sortingOrder;
				}
		}
}
