/*
 * Drives the room-joining flow end to end. Each test boots a player past the offline missions,
 * picks a game kind on the selection menu, and steps the game until the photon manager reports a
 * joined room with the main menu shown. The checks cover the order of connection states, which
 * rooms the match search accepts, reconnecting after a region change, who updates a scene object
 * after the master switches, and offline mode.
 */
using System;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using UnityEngine;
using Xunit;

// Choosing a game kind, connecting and joining a room through the Photon stand-in (a local one-client room server).
public class PhotonTests {
	/// <summary>
	/// The getter reads SESSION on every use rather than caching, so it always returns whatever
	/// manager SESSION holds at that moment.
	/// </summary>
	static PhotonManager pm { get { return SESSION.photonManager; } }

	// A player past the offline bootcamp missions: the game goes online.
	static void BootPastBootcamp() {
		// The first boot creates storage and the mission is set past bootcamp; the second boot
		// passes true for keepPrefs, so the stored mission survives it.
		Game.Boot();
		SESSION.sm.SetCurrentMission(MissionType.amebas1);
		Game.Boot(true);
	}

	static void ChooseKind(string toggle) {
		// These are two clicks in order: the toggle picks the kind, then Next confirms it.
		Game.Do("click GameKindSelect/" + toggle, "click GameKindSelect/Next");
	}

	static bool InRoom() {
		// A joined status alone is not enough; the main menu must also be shown before a test goes
		// on.
		return Game.RunUntil(() => pm.Status == connectionStatus.JoinedRoom && Game.ShownMenus().Contains("MainMenu"));
	}

	static Hashtable Props(GameKind kind, int timeLeft) {
		// These are room properties in the shape the match search reads: the kind under gameType
		// and the time left under timeLeft.
		return new Hashtable { { "gameType", kind }, { "timeLeft", timeLeft } };
	}

	[Fact]
	public void OnlineKindChoiceConnectsJoinsRoomAndOpensStartMenu() {
		BootPastBootcamp();
		ChooseKind("longGame");
		// The list starts with the status before any run. A status is added only when it differs
		// from the last one recorded, so the assertion below sees each state once and in order.
		List<connectionStatus> seen = new List<connectionStatus> { pm.Status };
		Game.Run(0.02f);
		Assert.Contains("CommPanel", Game.ShownMenus());
		Assert.True(Game.RunUntil(() => {
			if (seen[seen.Count - 1] != pm.Status) seen.Add(pm.Status);
			return pm.Status == connectionStatus.JoinedRoom;
		}));
		Assert.Equal(new[] { connectionStatus.Init, connectionStatus.Connecting, connectionStatus.Connected, connectionStatus.JoinedLobby,
			connectionStatus.SelectedRoom, connectionStatus.JoinedRoom }, seen);
		Assert.True(InRoom());
		Assert.Contains("Start a new game", Game.Look("MainMenu"));
		// The room name ends with the chosen kind's name after a colon, and the gameType property
		// holds that kind as an int.
		Assert.EndsWith(":simpleLongRun", PhotonNetwork.room.name);
		Assert.Equal((int)GameKind.simpleLongRun, PhotonNetwork.room.customProperties["gameType"]);
		Game.Run(0.1f);
		Assert.Single(pm.GetComponentsInChildren<ClientProfile>());

		// no profile is a server app's: this client has no share of what the servers make
		pm.GetComponentInChildren<ClientProfile>().isserv = false;
		// This waits one reporting period past the flag change, so a report cycle runs with no
		// server profile. The world totals staying zero show that no server share reached this
		// client.
		Game.Run(SESSION.reportingPeriod + 0.5f);
		Assert.Equal(0, World.ServerTotal);
		Assert.Equal(0f, World.genPartPers);
	}

	[Fact]
	public void TeamManagerJoinsOnlySuitableRoomsWithSpace() {
		BootPastBootcamp();
		// Three rooms exist before the search: one of the wrong kind, one already holding the room
		// maximum of players, and one whose time left is one below the join limit.
		LocalRoomServer.AddRoom("other:1:simpleLongRun", Props(GameKind.simpleLongRun, 0), 1);
		LocalRoomServer.AddRoom("full:2:massMatch", Props(GameKind.massMatch, 150), App.param.maxPlayersInRoom);
		LocalRoomServer.AddRoom("late:3:massMatch", Props(GameKind.massMatch, App.param.massMatchAllowToJoin - 1), 1);
		ChooseKind("massMatch");
		Assert.True(InRoom());
		Assert.Contains("Join the battle", Game.Look("MainMenu"));
		string first = PhotonNetwork.room.name;
		Assert.EndsWith(":massMatch", first);
		Assert.Equal(1, PhotonNetwork.room.playerCount);
		// There are four rooms: the three added plus the new one this client made, since none of
		// the others was joined.
		Assert.Equal(4, PhotonNetwork.GetRoomList().Length);
		foreach (RoomInfo r in PhotonNetwork.GetRoomList()) {
			// isRoomSuitable does not look at the player count. The full room counts as suitable
			// even though the search made a new room instead of joining it, while the wrong-kind
			// room and the late room do not count.
			Assert.Equal(r.name == first || r.name.StartsWith("full"), SESSION.matchManager.isRoomSuitable(r));
		}

		// the next search takes the fullest suitable room with space over a new one
		LocalRoomServer.AddRoom("busy:4:massMatch", Props(GameKind.massMatch, 150), 3);
		// Sending the region choice starts a fresh search. It finds the added room holding three
		// players, and joining it brings that room to four.
		Game.Do("send OptionMenu regionSelectorClicked eu");
		Assert.True(InRoom());
		Assert.Equal("busy:4:massMatch", PhotonNetwork.room.name);
		Assert.Equal(4, PhotonNetwork.room.playerCount);
	}

	[Fact]
	public void RegionChoiceReconnectsToRoom() {
		BootPastBootcamp();
		ChooseKind("longGame");
		Assert.True(InRoom());
		Game.Do("click MainMenu/Options", "send OptionMenu regionSelectorClicked eu");
		// Right after the region change the client is disconnected, has no room and has stored the
		// new region; the next RunUntil waits for it to connect again.
		Assert.Equal(connectionStatus.Disconnected, pm.Status);
		Assert.Null(PhotonNetwork.room);
		Assert.Equal("eu", SESSION.sm.GetPreferableRegion());
		Assert.True(Game.RunUntil(() => pm.Status == connectionStatus.Connecting));
		Assert.True(InRoom());
		Assert.EndsWith(":simpleLongRun", PhotonNetwork.room.name);
		Game.Run(0.1f);
		Assert.Equal(7, GameObject.FindObjectsOfType<Gate>().Length);

		// a loss before a room was joined waits 5 s before the next try
		Game.Do("send OptionMenu regionSelectorClicked us");
		Assert.True(Game.RunUntil(() => pm.Status == connectionStatus.Connecting));
		Game.Run(0.2f);
		PhotonNetwork.Disconnect();
		// 4.8 s after the disconnect is just short of the 5 s wait, so the status is still
		// Disconnected; RunUntil then lets the retry reach a room.
		Game.Run(4.8f);
		Assert.Equal(connectionStatus.Disconnected, pm.Status);
		Assert.True(Game.RunUntil(() => pm.Status == connectionStatus.JoinedRoom));
	}

	[Fact]
	public void ASceneObjectPassedToThisClientIsItsToUpdate() {
		BootPastBootcamp();
		ChooseKind("longGame");
		Assert.True(InRoom());
		GameObject go = PhotonNetwork.InstantiateSceneObject("Gate", Vector3.zero, Quaternion.identity, 0, null);
		PhotonView view = go.GetComponent<PhotonView>();
		view.ownerId = PhotonNetwork.player.ID + 1; // held by the master, another client
		Game.Run(0.5f);
		Assert.False(go.GetComponent<Gate>().IsMaster());
		view.ownerId = 0; // that master left: the scene object is this client's
		// The assertion follows the broadcast with no game step in between, so the change has to
		// take effect while the message is handled.
		Engine.Broadcast("OnMasterClientSwitched", PhotonNetwork.player);
		Assert.True(go.GetComponent<Gate>().IsMaster());
	}

	[Fact]
	public void OfflineModeCreatesRoomAtOnce() {
		BootPastBootcamp();
		GameLoader loader = UnityEngine.Object.FindObjectOfType<GameLoader>();
		loader.gameSettings.offlineModeAllowed = true;
		loader.enabled = false;
		loader.enabled = true; // the load again, with the changed setting
		ChooseKind("longGame");
		// Only 0.02 s is run, because offline mode gives a room without any connection steps.
		Game.Run(0.02f);
		Assert.True(PhotonNetwork.offlineMode);
		Assert.NotNull(PhotonNetwork.room);
		Assert.Equal(connectionStatus.JoinedRoom, pm.Status);
		Assert.True(InRoom());
		// In offline mode no client profile exists, unlike the single profile made online.
		Assert.Empty(GameObject.FindObjectsOfType<ClientProfile>());
	}
}
