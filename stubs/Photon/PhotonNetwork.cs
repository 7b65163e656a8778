// Stand-in for Photon PUN (PhotonNetwork, rooms, players): a local one-client room server; a game server is not rebuilt.
using System;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using UnityEngine;

public enum ClientState { PeerCreated, ConnectingToMasterserver, ConnectedToMaster, JoinedLobby, Joining, Joined, Disconnected }
public enum CloudRegionCode { eu = 0, us = 1, asia = 2, jp = 3, none = 4, au = 5 }
public enum DisconnectCause { ExceptionOnConnect = 1023, DisconnectByServer = 1041 }
public enum PhotonLogLevel { ErrorsOnly = 0, Informational = 1, Full = 2 }

public class NetworkingPeer : PhotonPeer {
	// The local server is no cloud region.
	public CloudRegionCode CloudRegion { get; protected internal set; } = CloudRegionCode.none;
}

public class TypedLobby {
	public static readonly TypedLobby Default = new TypedLobby();
}

public class RoomOptions {
	public bool isVisible { get; set; } = true;
	public Hashtable customRoomProperties { get; set; }
	public string[] customRoomPropertiesForLobby { get; set; } = new string[0];
}

public class PhotonPlayer {
	public int ID { get; internal set; } = -1;

	public string ToStringFull() {
		return "#" + ID.ToString("00") + " ''";
	}
}

public class RoomInfo {
	internal int players;
	public string name { get; internal set; }
	public int playerCount { get { return players; } }
	public Hashtable customProperties { get; } = new Hashtable();

	internal RoomInfo(string name, int players) {
		this.name = name;
		this.players = players;
	}

	// Photon serialises no enums: they are stored as their int value. A null value removes the key.
	internal void Merge(Hashtable props) {
		if (props == null) {
			return;
		}
		foreach (KeyValuePair<object, object> kv in props) {
			if (kv.Value == null) {
				customProperties.Remove(kv.Key);
			} else {
				customProperties[kv.Key] = kv.Value is Enum ? Convert.ToInt32(kv.Value) : kv.Value;
			}
		}
	}
}

public class Room : RoomInfo {
	internal bool visible = true;
	internal string[] lobbyKeys;
	internal int actors;

	internal Room(string name, RoomOptions options) : base(name, 0) {
		if (options != null) {
			visible = options.isVisible;
			lobbyKeys = options.customRoomPropertiesForLobby;
			Merge(options.customRoomProperties);
		}
	}

	public void SetCustomProperties(Hashtable propertiesToSet) {
		Merge(propertiesToSet);
	}

	// What a lobby sees: name, player count and the properties listed for the lobby.
	internal RoomInfo ForLobby() {
		RoomInfo info = new RoomInfo(name, players);
		foreach (string key in lobbyKeys ?? new string[0]) {
			if (customProperties.ContainsKey(key)) {
				info.customProperties[key] = customProperties[key];
			}
		}
		return info;
	}
}

// The server side: the rooms that still hold players. It lives as long as the process (a disconnect keeps it).
public static class LocalRoomServer {
	internal static readonly List<Room> rooms = new List<Room>();

	// A fresh server and client, as at process start: no rooms, disconnected, nothing pending.
	public static void Reset() {
		rooms.Clear();
		PhotonNetwork.ResetClient();
	}

	// A visible room held by `playerCount` other clients, listed in the lobby with all of `properties`.
	public static void AddRoom(string name, Hashtable properties, int playerCount) {
		Room room = new Room(name, null);
		room.Merge(properties);
		room.lobbyKeys = new string[room.customProperties.Count];
		room.customProperties.Keys.CopyTo(room.lobbyKeys, 0);
		room.players = room.actors = playerCount;
		rooms.Add(room);
	}

	internal static Room Find(string name) {
		return rooms.Find(r => r.name == name);
	}
}

public static class PhotonNetwork {
	public static NetworkingPeer networkingPeer = new NetworkingPeer();
	public static PhotonLogLevel logLevel = PhotonLogLevel.ErrorsOnly;
	// A server answer (connected, joined the lobby, joined a room) arrives this many frames after the request.
	const int AnswerFrames = 20;

	static ClientState state = ClientState.PeerCreated;
	static bool offline;
	static Room current;
	// Instantiated views count up from 1001, above the ids (below 1000) that scene views carry.
	static int epoch, lastViewId = 1000, lastRoomNumber;
	static List<GameObject> spawned = new List<GameObject>();
	// The scene objects (owner 0) of a room left while other clients hold it: they stay with that room.
	static List<GameObject> kept = new List<GameObject>();
	static Room keptRoom;
	static readonly PhotonPlayer local = new PhotonPlayer();

	internal static void ResetClient() {
		epoch++;
		state = ClientState.PeerCreated;
		offline = false;
		current = null;
		spawned.Clear();
		kept.Clear();
		keptRoom = null;
		local.ID = -1;
		lastViewId = 1000;
		lastRoomNumber = 0;
	}

	public static ClientState connectionStateDetailed {
		get { return offline ? (current != null ? ClientState.Joined : ClientState.ConnectedToMaster) : state; }
	}
	public static bool connected {
		get { return offline || state == ClientState.ConnectedToMaster || state == ClientState.JoinedLobby || state == ClientState.Joining || state == ClientState.Joined; }
	}
	public static bool inRoom { get { return current != null; } }
	public static Room room { get { return current; } }
	public static PhotonPlayer player { get { return local; } }
	/// <summary>
	/// Every joined room makes this client master, even one that AddRoom filled with other clients;
	/// in PUN the master is the player with the lowest actor number.
	/// </summary>
	public static bool isMasterClient { get { return offline || current != null; } }
	public static PhotonPlayer masterClient { get { return isMasterClient ? local : null; } }
	/// <summary>
	/// Lists only this client, whatever the room's player count; PUN lists every player in the
	/// room.
	/// </summary>
	public static PhotonPlayer[] playerList { get { return current != null ? new PhotonPlayer[] { local } : new PhotonPlayer[0]; } }

	public static bool offlineMode {
		get { return offline; }
		set {
			if (value == offline) {
				return;
			}
			if (value && connected) {
				Debug.LogError("Can't start OFFLINE mode while connected!");
				return;
			}
			DestroyAll(LeaveRoom());
			offline = value;
		}
	}

	// Connecting and the lobby each take a server answer; the lobby's room list follows on the next frame.
	public static bool ConnectUsingSettings(string gameVersion) {
		if (offline) {
			Debug.LogWarning("ConnectUsingSettings() disabled the offline mode. No longer offline.");
			offlineMode = false;
		}
		if (state != ClientState.PeerCreated && state != ClientState.Disconnected) {
			Debug.LogWarning("ConnectUsingSettings() failed. Can only connect while in state 'Disconnected'. Current state: " + state);
			return false;
		}
		state = ClientState.ConnectingToMasterserver;
		Later(() => {
			state = ClientState.ConnectedToMaster;
			Send("OnConnectedToPhoton");
			Later(() => {
				state = ClientState.JoinedLobby;
				Send("OnJoinedLobby");
				Later(() => Send("OnReceivedRoomListUpdate"), 1);
			});
		});
		return true;
	}

	public static void Disconnect() {
		if (!offline && (state == ClientState.PeerCreated || state == ClientState.Disconnected)) {
			Debug.LogWarning("Can't execute Disconnect() while not connected. Nothing changed. State: " + state);
			return;
		}
		epoch++;
		List<GameObject> left = LeaveRoom();
		offline = false;
		state = ClientState.Disconnected;
		Send("OnDisconnectedFromPhoton");
		DestroyAll(left);
	}

	/// <summary>
	/// Reads the server's rooms at once in any connection state; PUN returns the list last received
	/// while in the lobby.
	/// </summary>
	public static RoomInfo[] GetRoomList() {
		List<RoomInfo> list = new List<RoomInfo>();
		foreach (Room r in LocalRoomServer.rooms) {
			if (r.visible && r.players > 0) {
				list.Add(r.ForLobby());
			}
		}
		return list.ToArray();
	}

	public static bool CreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby) {
		if (!offline && roomName != null && LocalRoomServer.Find(roomName) != null) {
			Debug.LogError("CreateRoom failed. A game with the specified id already exists: " + roomName);
			return false;
		}
		return Join(roomName ?? "room" + (++lastRoomNumber), roomOptions);
	}

	public static bool JoinOrCreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby) {
		if (string.IsNullOrEmpty(roomName)) {
			Debug.LogError("JoinOrCreateRoom failed. A roomname is required.");
			return false;
		}
		return Join(roomName, roomOptions);
	}

	// Offline, the room is made and joined at once (OnJoinedRoom during the call); online with the server's answer.
	static bool Join(string roomName, RoomOptions options) {
		if (offline) {
			if (current != null) {
				Debug.LogError("Can't join a room while in the offline room.");
				return false;
			}
			Enter(new Room(roomName, options));
			return true;
		}
		if (state != ClientState.ConnectedToMaster && state != ClientState.JoinedLobby) {
			Debug.LogError("Joining a room failed. Client is not on Master Server or not yet ready to call operations. State: " + state);
			return false;
		}
		state = ClientState.Joining;
		Later(() => {
			Room r = LocalRoomServer.Find(roomName);
			if (r == null) {
				r = new Room(roomName, options);
				LocalRoomServer.rooms.Add(r);
			}
			state = ClientState.Joined;
			Enter(r);
		});
		return true;
	}

	static void Enter(Room r) {
		if (r == keptRoom) {
			spawned.AddRange(kept);
		} else {
			DestroyAll(kept);
		}
		kept = new List<GameObject>();
		keptRoom = null;
		r.players++;
		local.ID = ++r.actors;
		current = r;
		// Only OnJoinedRoom is sent, also for a room this client just made; PUN sends
		// OnCreatedRoom before it.
		Send("OnJoinedRoom");
	}

	static List<GameObject> LeaveRoom() {
		List<GameObject> left = spawned;
		spawned = new List<GameObject>();
		if (current != null && --current.players <= 0) {
			LocalRoomServer.rooms.Remove(current);
		} else if (current != null) {
			DestroyAll(kept);
			kept = left.FindAll(go => go != null && go.GetComponent<PhotonView>().ownerId == 0);
			keptRoom = current;
			left.RemoveAll(kept.Contains);
		}
		current = null;
		local.ID = -1;
		return left;
	}

	static void DestroyAll(List<GameObject> objects) {
		foreach (GameObject go in objects) {
			if (go != null) {
				UnityEngine.Object.Destroy(go);
			}
		}
	}

	/// <summary>
	/// The group and data arguments are ignored here; PUN hands data to the new view as its
	/// instantiation data.
	/// </summary>
	public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, int group, object[] data = null) {
		return Spawn(prefabName, position, rotation, local.ID);
	}

	public static GameObject InstantiateSceneObject(string prefabName, Vector3 position, Quaternion rotation, int group, object[] data) {
		if (!isMasterClient) {
			Debug.LogError("Failed to InstantiateSceneObject prefab: " + prefabName + ". Client is not the MasterClient in this room.");
			return null;
		}
		return Spawn(prefabName, position, rotation, 0);
	}

	static GameObject Spawn(string prefabName, Vector3 position, Quaternion rotation, int ownerId) {
		if (current == null) {
			Debug.LogError("Failed to Instantiate prefab: " + prefabName + ". Client should be in a room.");
			return null;
		}
		GameObject prefab = Resources.Load(prefabName) as GameObject;
		if (prefab == null) {
			Debug.LogError("Failed to Instantiate prefab: " + prefabName + ". Verify the Prefab is in a Resources folder.");
			return null;
		}
		GameObject go = UnityEngine.Object.Instantiate(prefab, position, rotation);
		PhotonView view = go.GetComponent<PhotonView>();
		if (view == null) {
			view = go.AddComponent<PhotonView>();
		}
		// IDs count on from 1001 for every owner; PUN gives each player a block of its own, the
		// player ID times 1000 plus a count.
		view.viewID = ++lastViewId;
		view.ownerId = ownerId;
		spawned.Add(go);
		return go;
	}

	/// <summary>
	/// Any view is destroyed here, owned or not; PUN refuses one that this client neither owns nor
	/// may remove as master.
	/// </summary>
	public static void Destroy(PhotonView targetView) {
		if (targetView == null) {
			Debug.LogError("Destroy(targetPhotonView) failed, cause targetPhotonView is null.");
			return;
		}
		spawned.Remove(targetView.gameObject);
		UnityEngine.Object.Destroy(targetView.gameObject);
	}

	// The round trip of a server answer, in milliseconds.
	public static int GetPing() {
		return AnswerFrames * 20;
	}

	// Runs the action when the server's answer arrives, unless a disconnect came first.
	static void Later(Action action, int frames = AnswerFrames) {
		int e = epoch;
		Engine.Schedule(() => {
			if (e == epoch) {
				action();
			}
		}, frames);
	}

	static void Send(string message) {
		if (logLevel >= PhotonLogLevel.Informational) {
			Debug.Log("PUN callback " + message);
		}
		Engine.Broadcast(message);
	}
}
