/*
 * Drives the Photon connection for the game. A coroutine walks a status state machine from Init
 * through Connecting, lobby, room selection and join, and the Photon callbacks on this component
 * move the status forward or back to Disconnected. Every status change is mirrored to the comm
 * panel. Once in a room, it spawns a networked client profile, and a second coroutine periodically
 * recomputes server share figures from the child ClientProfile objects and reports room stats when
 * this client is the elected host. On disconnect it records the player's owner id, mass and acid
 * so the next join can restart the player with them.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using ExitGames.Client.Photon;

public class PhotonManager : Photon.MonoBehaviour {

		public GameObject photonGUI = null;
		public GameObject clientProfilePrefab;
		public CommPanelManager commPanelManager;

		public List<ClientProfile> clients = new List<ClientProfile>();

		GameObject clientProfile;

		/// <summary>
		/// Photon player ID of this client, set after joining a room; calcFactors compares profiles
		/// against it to find this client's share and whether it is host.
		/// </summary>
		int clientId;

		string selectedRoomName {
			get { 
				return SESSION.teamManager.GetRoomName ();
			}
			set { 
				SESSION.teamManager.SetRoomName (value);
			}
		}
		/// <summary>
		/// Selects the reconnect delay after a disconnect: true gives 5 seconds and false gives 0.1
		/// seconds. It is reset to true on each connect attempt and set to false once a room is
		/// joined.
		/// </summary>
		bool isShortReconnect = true;

		/// <summary>
		/// Carried across a reconnect: a non-zero mass makes the next join restart the player with
		/// this mass and acid instead of showing the main menu, and also skips the reconnect delay.
		/// </summary>
		public float disconnectedPlayerMass = 0f;
		public float disconnectedPlayerAcid = 0f;
		public int disconnectedId;

		connectionStatus _status;

		/// <summary>
		/// Setting the status also updates the comm panel, so commPanelManager must be assigned
		/// before any status change, including the one made in Start.
		/// </summary>
		public connectionStatus Status {
			get { return _status;}
			set { _status = value; commPanelManager.ChangeStatus (value); }
		}

		// Public

		public void disconnect (bool putOnHold = false)
		{
				// While the hold flag is true, the connecting coroutine waits before showing the
				// panel and reconnecting; with putOnHold false, reconnection follows the usual
				// delay.
				SESSION.isCommunicationOnHold = putOnHold;
				Status = connectionStatus.Disconnected;
				PhotonNetwork.Disconnect ();
		}

		void Awake ()
		{
				// Registers this component as the global instance before any Start runs; the GUI
				// object starts hidden.
				SESSION.photonManager = this;
				photonGUI.SetActive (false);
		}

		void Start ()
		{
				// Both coroutines run for the life of the component, and the stat watcher idles
				// until a room is joined.
				StartCoroutine ("connecting");
				Status = connectionStatus.Init;
				StartCoroutine ("reportStatWatcher");
		}

		IEnumerator reportStatWatcher ()
		{
				// Loops forever: it waits for JoinedRoom, reports only when this client is host
				// and not offline, then sleeps reportingPeriod one-second steps, so a value of 5
				// gives about five seconds between reports.
				while (true) {
						while (Status != connectionStatus.JoinedRoom) {
								yield return null;
						}

						if (calcFactors () && !SESSION.offlineMode) {
								reportStat (cps);
						}

						for (int i = 0; i < SESSION.reportingPeriod; i++) {
								yield return new WaitForSeconds (1);
						}
				}

		}

		/// <summary>
		/// Profiles found by the last calcFactors call and reused by reportStat.
		/// </summary>
		ClientProfile[] cps;

		/// <summary>
		/// Refreshes World.genPartPers and World.ServerTotal from the child profiles and returns
		/// whether this client is host. The share is this client's fps*ping over the sum across
		/// server profiles: with products 1500, 1200 and 300 and this client at 1200, the share is
		/// 1200/3000*100 = 40. The host is the hok profile with the most ticks, and on equal ticks
		/// the first one found wins.
		/// </summary>
		bool calcFactors ()
		{
				float myValue = 0f;
				float totalValue = 0f;
				int hostTicks = 0;
				int hostId = 0;
				var serverTotal = 0;
				cps = this.gameObject.GetComponentsInChildren<ClientProfile> ();

				if (cps.Length > 0) {
						foreach (ClientProfile cp in cps) {
								if (cp.isserv) {
										serverTotal++;
										var curValue = cp.fps * cp.ping;
										totalValue += curValue;

										if (cp.clientId == clientId) {
												myValue = curValue;
										}
								}

								// The comparison is strict, so a profile needs ticks above 0 to
								// become host; with none, hostId stays 0.
								if (cp.hok && cp.ticks > hostTicks) {
										hostId = cp.clientId;
										hostTicks = cp.ticks;
								}

								World.genPartPers = (totalValue > 0f) ? myValue / totalValue * 100 : 0f;
								World.ServerTotal = serverTotal;
						}
				} else {
						// With no profiles, this process counts as the only server when
						// supportServerApp is set, and as none otherwise.
						World.genPartPers = (App.param.supportServerApp) ? 100f : 0f;
						World.ServerTotal = (App.param.supportServerApp) ? 1 : 0;
				}

				return (hostId == clientId);
		}

		void reportStat (ClientProfile[] cps)
		{
				// Sends version, region, room name, profiles, game kind, remaining time and room
				// suitability. This needs an active room that has a timeLeft property.
				SESSION.communicationManager.SendRoomStat (App.param.appVersion,
						PhotonNetwork.networkingPeer.CloudRegion.ToString (),
						PhotonNetwork.room.name,
						cps,
						SESSION.matchManager.gameKind.ToString (),
						PhotonNetwork.room.customProperties ["timeLeft"].ToString (),
						SESSION.matchManager.isRoomSuitable (PhotonNetwork.room, true));
		}

		public string getRegionName ()
		{
				// Returns "none" when no networking peer exists yet.
				return (PhotonNetwork.networkingPeer != null) ? PhotonNetwork.networkingPeer.CloudRegion.ToString () : "none";
		}

		/// <summary>
		/// Main connection loop. Offline mode creates a local room and restarts this coroutine
		/// after a disconnect. Online mode cycles through the states and relies on the Photon
		/// callbacks to change Status between its waits.
		/// </summary>
		IEnumerator connecting ()
		{
    while (SESSION.isCommunicationOnHold) {
        // pause if it's stopped
        yield return null;
    }

				commPanelManager.Show ();

				if (SESSION.offlineMode) {
						PhotonNetwork.offlineMode = true;
						var hm = new ExitGames.Client.Photon.Hashtable ();
						hm.Add ("timeLeft", SESSION.matchManager.getInitTimeLeft ());
						hm.Add ("gameType", SESSION.matchManager.gameKind);
						RoomOptions roomOptions = new RoomOptions () {
								isVisible = true, 
								customRoomProperties = hm,
								customRoomPropertiesForLobby = new string[]{ "timeLeft", "gameType" },
						};

						// Bootcamp always uses the fixed room name; otherwise the team manager's
						// selected name is used.
						if (SESSION.isBootcamp) {
								PhotonNetwork.CreateRoom ("bootcamp", roomOptions, TypedLobby.Default);
						} else { 
								PhotonNetwork.CreateRoom (selectedRoomName, roomOptions, TypedLobby.Default);
						}

						yield return null;
						commPanelManager.Hide ();
						Status = connectionStatus.JoinedRoom;
						commPanelManager.Hide ();
						SESSION.menuManager.HideMenu ();
						SESSION.gameManager.ShowMainMenu ();
						while (Status != connectionStatus.Disconnected) {
								yield return null;
						}
						StartCoroutine ("connecting"); // the next offline room once the hold is released
						yield break;
				} else {
						PhotonNetwork.offlineMode = false;
				}

				while (true) {

						// connecting
						if (Status == connectionStatus.Init) {
								// Runs once per connect attempt, because Status moves to
								// Connecting right away.
								SESSION.gameManager.UpdateVisitDate ();
								Status = connectionStatus.Connecting;

								yield return new WaitForSeconds (.1f);
								// After this call, the callbacks set Connected, JoinedLobby or
								// Disconnected.
								PhotonNetwork.ConnectUsingSettings (SESSION.appVersion);

								App.log ("---1 " + Status);
								isShortReconnect = true;
						}

						// Any status other than Connecting ends this wait, so Connected also falls
						// through to the room-selection wait.
						while (Status == connectionStatus.Connecting) {
								yield return null;
						}
						if (Status == connectionStatus.JoinedLobby) {
								App.log ("---3 Joined Lobby");
						}

						// select room
						while (Status != connectionStatus.SelectedRoom && Status != connectionStatus.Disconnected) {
								yield return null;
						}

						if (Status == connectionStatus.SelectedRoom) {
								App.log ("---4 !" + SESSION.sm.GetStoredUid () + "!" + SESSION.sm.GetTempId ());
								RoomOptions roomOptions = new RoomOptions () {
										isVisible = true, 
										customRoomProperties = SESSION.matchManager.getInitGameKindPropeties (),
										customRoomPropertiesForLobby = new string[]{ "timeLeft", "gameType" }
								};
								// Joins the chosen room, creating it with the initial game-kind
								// properties if it does not exist yet.
								PhotonNetwork.JoinOrCreateRoom (selectedRoomName, roomOptions, TypedLobby.Default);
								while (Status == connectionStatus.SelectedRoom) {
										yield return null;
								}
								App.log ("---5 " + Status.ToString () + " " + PhotonNetwork.networkingPeer.CloudRegion.ToString ());
								if (Status == connectionStatus.JoinedRoom) {
										// reconnect with amoeba preservation enabled
										isShortReconnect = false;

										yield return new WaitForSeconds (.1f);

										commPanelManager.Hide ();
										SESSION.menuManager.HideMenu ();

										// Zero mass means there is nothing to restore: the menu is
										// shown and the room name cleared. Otherwise the player
										// restarts with the saved mass and acid, and after two
										// seconds the old and new owner ids are broadcast.
										if (disconnectedPlayerMass == 0f) {
												SESSION.gameManager.ShowMainMenu ();
												selectedRoomName = null;
										} else { 
												GameManager.startGameAcid = disconnectedPlayerAcid;
												GameManager.startGameMass = disconnectedPlayerMass;
												SESSION.gameManager.StartGame (false);
												StartCoroutine (changePlayerIdMessageWithDelay (disconnectedId, SESSION.gameManager.player.GetOwnerId (false)));
										}
										// Cleared so that a later join does not restore the same
										// player again.
										disconnectedId = 0;
										disconnectedPlayerMass = 0f;
										disconnectedPlayerAcid = 0f;

										// Spawns this client's networked profile;
										// OnDisconnectedFromPhoton reads mass and acid back from
										// it.
										clientProfile = PhotonNetwork.Instantiate (clientProfilePrefab.name, Vector3.zero, Quaternion.identity, 0);
										clientId = PhotonNetwork.player.ID;
										calcFactors ();

										if (SESSION.isAdmin) {
												PhotonNetwork.networkingPeer.DebugOut = DebugLevel.INFO;
												PhotonNetwork.logLevel = PhotonLogLevel.ErrorsOnly;
										}
								}
						} else if (Status == connectionStatus.Disconnected) {
								App.log ("---6 Prev was:");
								// try to connect again
								var delayPeriod = isShortReconnect ? 5f : .1f;
								App.log ("Disconnected. Wait for " + delayPeriod + " secs");
								while (SESSION.isCommunicationOnHold) {
										// pause if it's stopped
										yield return null;
								}
								commPanelManager.Show ();
								// When a player is waiting to be restored, the loop reconnects
								// after a single frame instead of the delay.
								if (disconnectedPlayerMass == 0f) {
										yield return new WaitForSeconds (delayPeriod);
								} else { 
										yield return null;
								}
								// Restarts the loop at the connect step.
								Status = connectionStatus.Init;
						}

						yield return new WaitForSeconds (.1f);
				}
		}

		IEnumerator changePlayerIdMessageWithDelay (int oldId, int newId)
		{
				// Gives the restarted player two seconds before listeners hear about the id
				// change.
				yield return new WaitForSeconds (2f);
				Messenger<int,int>.Broadcast ("playerChangeId", oldId, newId);
		}


		void updateClientCount ()
		{
				if (PhotonNetwork.room != null) {
						World.ClientTotal = PhotonNetwork.room.playerCount;
				} else { 
						// Outside a room, the count falls back to 1.
						World.ClientTotal = 1;
				}
		}

		/// <summary>
		/// Marks the status disconnected, then saves the local player's owner id along with mass
		/// and acid from this client's profile. Without a profile both values are 0, so no restore
		/// happens. Listeners receive the profile JSON, or "{}" when none is available.
		/// </summary>
		void OnDisconnectedFromPhoton ()
		{
				App.log ("==OnDisconnectedFromPhoton");

				Status = connectionStatus.Disconnected;

				ClientProfile cp = null;
				string profileInJson = null;

				if (clientProfile != null) {
						cp = clientProfile.GetComponent<ClientProfile> ();
						if (cp != null) {
								profileInJson = cp.ToJson ();
						}
				}

				if (SESSION.gameManager.player != null) {
						Player myplayer = SESSION.gameManager.player;
						// To reconstruct itself 
						disconnectedId = myplayer.GetOwnerId (false);
						disconnectedPlayerMass = (cp != null) ? cp.playerMass : 0f;
						disconnectedPlayerAcid = (cp != null) ? cp.playerAcid : 0f;
				}

				profileInJson = String.IsNullOrEmpty (profileInJson) ? "{}" : profileInJson;

				Messenger<string>.Broadcast ("photonDisconnect", profileInJson);
		}

		void OnGUI_ ()
		{
				GUI.color = Color.yellow;
				GUI.Label (new Rect (0, 30, 200, 50), PhotonNetwork.connectionStateDetailed.ToString ());
				GUI.Label (new Rect (300, 30, 200, 50), Status.ToString ());
		}

		void OnReceivedRoomListUpdate ()
		{
				App.log ("==OnReceivedRoomListUpdate");
				RoomInfo[] room_list = PhotonNetwork.GetRoomList ();
				App.log ("RoomListCount=" + room_list.Length);

				// Hands the current room list to the team manager.
				SESSION.teamManager.OnReceivedRoomList (room_list);
		}

		void OnJoinedLobby ()
		{
				App.log ("==OnJoinedLobby");
				Status = connectionStatus.JoinedLobby;
				SESSION.teamManager.OnJonedLobby ();
		}

		void OnJoinedRoom ()
		{
				App.log ("==Connected to Room");
				Status = connectionStatus.JoinedRoom;
				updateClientCount ();
		}

		void OnConnectedToPhoton ()
		{
				App.log ("==OnConnectedToPhoton");
				Status = connectionStatus.Connected;
		}


		void OnConnectionFail (DisconnectCause cause)
		{
				App.log ("=====OnConnectionFail, cause=" + cause);
		}

		void OnPhotonPlayerDisconnected (PhotonPlayer otherPlayer)
		{
				updateClientCount ();
				App.log ("==OnPhotonPlayerDisconnected" + otherPlayer.ToStringFull ());
		}

		void OnPhotonPlayerConnected (PhotonPlayer newPlayer)
		{
				App.log ("==OnPhotonPlayerConnected" + newPlayer.ToStringFull ());
				updateClientCount ();
		}

		void OnLeftRoom ()
		{
				App.log ("==OnLeftRoom");
		}

		void OnPhotonJoinRoomFailed (object[] codeAndMsg)
		{
				App.log ("==OnPhotonJoinRoomFailed " + codeAndMsg.ToString ());
		}

		void OnLeftLobby ()
		{
				App.log ("==OnLeftLobby");
		}

		void OnFailedToConnectToPhoton (DisconnectCause cause)
		{
				App.log ("==OnFailedToConnectToPhoton " + cause.ToString ());
		}

		void OnPhotonMaxCccuReached ()
		{
				App.log ("==OnPhotonMaxCccuReached");
		}

}
