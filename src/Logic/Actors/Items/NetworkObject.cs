/*
 * Base for networked objects using Photon PUN, caching ownership and components and choosing one
 * of two sync paths. With App.param.useRPC set, a coroutine calls sendNetworkData every updateRate
 * seconds, and non-owners request a full update from the owner on Start. Otherwise Photon's
 * OnPhotonSerializeView drives OnSerialize, throttled to updateRate. Subclasses fill in
 * sendNetworkData, itemUpdatePRC and OnSerialize.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class NetworkObject : MonoBehaviour {
		
		private PhotonView photonViewComp;
		private Collider2D collider2DComp;
		protected bool isInitUpdated = false;
		public Transform transformObject;
		/// <summary>
		/// Wall-clock milliseconds of the last serialize. Zero means never.
		/// </summary>
		protected long milliseconds = 0;


		protected bool enableSkipUpdates = true;
		protected float updateRate = 0.3f;
		/// <summary>
		/// Change-only updates are skipped with fewer clients than this. Full updates always go
		/// out.
		/// </summary>
		protected int minClientsToSendUpdates = 2;
		
		public bool IsNetworkItem() {
			return GetComponentPhotonView () != null; 
		}
		
		protected virtual PhotonView GetComponentPhotonView() {
			if (photonViewComp == null) {
				photonViewComp = GetComponent<PhotonView>();
			}
			return photonViewComp;
		}
		
		
		private Collider2D GetComponentCollider2D() {
			if (collider2DComp == null) {
				collider2DComp = gameObject.GetComponent<Collider2D>();
			}
			return collider2DComp;
		}

		public bool IsMaster() {
			return isMaster;
		}
		bool _isMaster = false;
		bool _isMasterSet = false;
		protected bool isMaster {
			get{
				// Ownership is resolved once and cached. An object with no PhotonView counts as
				// owner, and a destroyed one returns false without caching.
				if (!_isMasterSet) {
					if (this == null) {
						return false;
					}
					if(GetComponentPhotonView() == null) {
						_isMaster = true;
						_isMasterSet = true;
					}else {
						_isMaster = GetComponentPhotonView().isMine;
						_isMasterSet = true;
					}
				}
				return _isMaster; 
			}
		}

		// PUN: the master left, so its scene objects' views pass to the new master
		void OnMasterClientSwitched(PhotonPlayer newMasterClient) {
			// The next isMaster read re-queries isMine.
			_isMasterSet = false;
		}

		 protected virtual void Awake(){
			// Item reads transformObject everywhere, and Unity runs Awake before Start.
			transformObject = transform;
		}


		protected virtual void Start () {
			if (App.param.useRPC) {
				// A non-owner asks the owner for a full state snapshot, passing its own player id.
				if (!isMaster) {
					PhotonPlayer player = getOwnerPlayer();
					if(player != null) {
						GetComponent<PhotonView>().RPC("fullUpdateRequestPRC", player, PhotonNetwork.player.ID);
					}
				}
				StartNetworkUpdate ();//Постоянное обновление данных об объекте
			}
		}

		protected virtual void SetTransformParent() {
			// worldPositionStays false keeps the local position and scale unchanged under the new
			// parent.
			transformObject.SetParent(SESSION.gameManager.primitives, false);
		}

		
		public virtual int GetViewId() {
			if (GetComponentPhotonView () == null) {
				return 0;
			}
			return GetComponentPhotonView ().viewID;
		}

		public float GetRadius() {
			// Half the collider's world-space width, so it grows with localScale.
			return GetComponentCollider2D().bounds.size.x / 2;
		}

		[PunRPC]
		public virtual void fullUpdateRequestPRC(int playerID) {
			if (isMaster) {
				Dictionary<string, object> dic = new Dictionary<string, object>();
				sendNetworkData(dic, true, getPhotonPlayerById(playerID));
			}
		}

		protected PhotonPlayer getPhotonPlayerById(int id) {
			if (id == 0) {
				return null;
			}
			foreach (PhotonPlayer player in PhotonNetwork.playerList) {
				if (player.ID == id) {
					return player;
				}
			}
			return null;
		}

		protected PhotonPlayer getOwnerPlayer() {
			if (GetComponentPhotonView () == null) {
				return null;
			}
			int id = GetComponentPhotonView().ownerId;
			// An owner id of 0 means a scene object, which the master client owns.
			if (id == 0) {
				return PhotonNetwork.masterClient;
			}
			return getPhotonPlayerById(id);
		}


		protected void StartNetworkUpdate() {
			if (App.param.useRPC) {
				StartCoroutine (networkUpdate ());
			}
		}
		
		IEnumerator networkUpdate(){
			// One dictionary is reused and cleared each tick. Non-owners keep looping, so they
			// start sending if ownership changes.
			Dictionary<string, object> dic = new Dictionary<string, object>();
			while (true) {
				if(isMaster) {
					dic.Clear();
					sendNetworkData(dic);
				}
				yield return new WaitForSeconds(updateRate);
			}
		}

		public virtual bool sendNetworkData(Dictionary<string, object> dic, bool isFullUpdate = false, PhotonPlayer photonPlayer = null) {
			// && binds tighter than ||, so a full update is sent even when empty. A change-only
			// update needs entries and enough clients: with ClientTotal 1 and a minimum of 2, it
			// is skipped.
			if (dic.Count > 0 && World.ClientTotal >= minClientsToSendUpdates || isFullUpdate) {
				if (photonPlayer != null) {
					GetComponentPhotonView ().RPC ("itemUpdatePRC", photonPlayer, dic);
				}else{
					GetComponentPhotonView ().RPC ("itemUpdatePRC", PhotonTargets.Others, dic);
				}
				return true;
			}
			return false;
		}

		[PunRPC]
		public virtual void itemUpdatePRC(Dictionary<string, object> dic) {
		}

		protected virtual void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info) {
			if (App.param.useRPC) {
				return;
			}
			long currenttime = System.DateTime.Now.Ticks / System.TimeSpan.TicksPerMillisecond;
			bool exitMethod = false;
			// Throttles to updateRate: with 0.3, calls at 0, 100 and 350 ms serialize on the
			// first, skip the second and serialize on the third.
			if (milliseconds == 0) {
				milliseconds = currenttime;
			} else if ((currenttime - milliseconds)/1000f > updateRate) {
				milliseconds = currenttime;
			} else {
				exitMethod = true;
			}
			if (enableSkipUpdates && exitMethod) {
				return;
			}
			OnSerialize (stream, info);
		}
		
		
		protected virtual void OnSerialize(PhotonStream stream, PhotonMessageInfo info){}
}
