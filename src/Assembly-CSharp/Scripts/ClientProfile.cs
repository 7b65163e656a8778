using UnityEngine;

// One per client in the room (prefab "client profile"), kept under the PhotonManager.
// The owner measures itself every second and tells the other clients; PhotonManager picks the reporting host
// and the food/bot share from these and keeps the player's mass/acid from it for a reconnect.
public class ClientProfile : MonoBehaviour
{
		public int clientId;
		public float fps;
		public float ping;
		public bool isserv;
		public bool hok;
		public int ticks;
		public float playerMass;
		public float playerAcid;

		PhotonView view;
		int frames;
		float elapsed;
		float pingSentAt;

		void Awake ()
		{
				// until measured (the owner's RPC brings the real values to the other clients)
				fps = 1f;
				ping = 1f;
				isserv = SESSION.isServerApp;
				hok = SESSION.isReportingHost;
		}

		void OnEnable ()
		{
				Messenger<int>.AddListener ("playerMassChanged", onPlayerMassChanged);
				Messenger<int>.AddListener ("playerAcidChanged", onPlayerAcidChanged);
		}

		void OnDisable ()
		{
				Messenger<int>.RemoveListener ("playerMassChanged", onPlayerMassChanged);
				Messenger<int>.RemoveListener ("playerAcidChanged", onPlayerAcidChanged);
		}

		void Start ()
		{
				view = GetComponent<PhotonView> ();
				transform.SetParent (SESSION.photonManager.transform, false);
				clientId = view.ownerId;
				if (view.isMine) {
						if (SESSION.gameManager.player != null) {	// a reconnect restored the player before the profile came
								playerMass = GameManager.startGameMass;
								playerAcid = GameManager.startGameAcid;
						}
				}
		}

		void Update ()
		{
				if (!view.isMine) {
						return;
				}
				frames++;
				elapsed += Time.deltaTime;
				if (elapsed >= 1f) {
						fps = frames / elapsed;
						frames = 0;
						elapsed = 0f;
						ticks++;
						pingSentAt = Time.time;
						view.RPC ("pingRPC", PhotonNetwork.masterClient, PhotonNetwork.player.ID);
						view.RPC ("profileRPC", PhotonTargets.Others, fps, ping, ticks, isserv, hok, playerMass, playerAcid);
				}
		}

		[PunRPC]
		void profileRPC (float fps, float ping, int ticks, bool isserv, bool hok, float playerMass, float playerAcid)
		{
				this.fps = fps;
				this.ping = ping;
				this.ticks = ticks;
				this.isserv = isserv;
				this.hok = hok;
				this.playerMass = playerMass;
				this.playerAcid = playerAcid;
		}

		// round trip to the master client measures the ping
		[PunRPC]
		void pingRPC (int senderId)
		{
				foreach (PhotonPlayer p in PhotonNetwork.playerList) {
						if (p.ID == senderId) {
								view.RPC ("pongRPC", p);
						}
				}
		}

		[PunRPC]
		void pongRPC ()
		{
				ping = Mathf.Max (1f, (Time.time - pingSentAt) * 1000f);
		}

		void onPlayerMassChanged (int mass)
		{
				if (view != null && view.isMine) {
						playerMass = mass;
				}
		}

		void onPlayerAcidChanged (int acid)
		{
				if (view != null && view.isMine) {
						playerAcid = acid;
				}
		}

		public string ToJson ()
		{
				return "{\"id\":" + clientId + ",\"fps\":" + Mathf.RoundToInt (fps) + ",\"ping\":" + Mathf.RoundToInt (ping) +
						",\"s\":" + (isserv ? 1 : 0) + ",\"h\":" + (hok ? 1 : 0) + ",\"t\":" + ticks +
						",\"m\":" + Mathf.RoundToInt (playerMass) + ",\"a\":" + Mathf.RoundToInt (playerAcid) + "}";
		}
}
