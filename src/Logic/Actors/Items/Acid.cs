using UnityEngine;
using System.Collections;
using System.Collections.Generic;

// a drop of acid injected by an insect (Defense): harmless until active and never to its injector
public class Acid : Item {

		public bool IsActive = false;
		public int ownerViewId = 0; // GetOwnerId of the injector's cluster
		public float activationDelay = 0.5f;

		private int prevOwnerViewId = -1;

		protected override void Awake () {
			base.Awake ();
			if (lifeTime < 0) {
				lifeTime = 10;
			}
		}

		protected override void Start () {
			base.Start ();
			SESSION.gameManager.AddActiveItem (this);
			StartCoroutine (activate ());
		}

		IEnumerator activate () {
			yield return new WaitForSeconds (activationDelay);
			IsActive = true;
		}

		// acid does not eat: insects meet it (Item.meetAcid)
		protected override void OnTriggerStay2D (Collider2D other) {
		}

		public override bool sendNetworkData (Dictionary<string, object> dic, bool isFullUpdate = false, PhotonPlayer photonPlayer = null) {
			if (prevOwnerViewId != ownerViewId || isFullUpdate) {
				prevOwnerViewId = ownerViewId;
				dic.Add ("ov", ownerViewId);
			}
			return base.sendNetworkData (dic, isFullUpdate, photonPlayer);
		}

		[PunRPC]
		public override void itemUpdatePRC (Dictionary<string, object> dic) {
			if (!isMaster && dic.ContainsKey ("ov")) {
				ownerViewId = (int)dic ["ov"];
			}
			base.itemUpdatePRC (dic);
		}
}
