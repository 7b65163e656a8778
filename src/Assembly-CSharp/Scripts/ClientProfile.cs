using UnityEngine;

// One per client in the room (prefab "client profile"), kept under the PhotonManager.
// The owner measures its fps and ping every second; PhotonManager picks the reporting host and the food/bot
// share from these and keeps the player's mass/acid from it for a reconnect.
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

		void Awake ()
		{
				// until measured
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
						ping = PhotonNetwork.GetPing ();
				}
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
