using UnityEngine;

public class ResourceReferral : MonoBehaviour
{
		// Use this for enumeration preddined prefabs such as local object or character popup canvas
		public GameObject playerTextCanvasPrefab = null;
		public GameObject botTextCanvasPrefab = null;
		public GameObject acidTextCanvasPrefab = null;
		public InsectBody[] bodyTypes = null;

		void Awake ()
		{
				SESSION.resourceReferral = this;
		}

		/// <summary>
		/// The first body of the matching type wins; returns null when none matches. bodyTypes must
		/// be assigned or the loop throws.
		/// </summary>
		public GameObject GetInsectBodyByType (InsectType type)
		{
				foreach (InsectBody ib in bodyTypes) {
						if (ib.insectType == type) {
								return ib.gameObject;
						}
				}
				return null;
		}
}
