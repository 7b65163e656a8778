/*
 * Chooses which Photon room to join after the lobby is entered. OnJonedLobby restarts
 * teamSelector, which waits until OnReceivedRoomList supplies the rooms. It may then pause in the
 * friend-inviting state until ReleaseTeamBlock moves the status on, and finally picks a room. The
 * choice is kept in selectedRoomName, which SetRoomName can preset and GetRoomName returns.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using UnityEngine;

public class TeamManager : MonoBehaviour {

	void OnEnable() {
		SESSION.teamManager = this;
	}
	private string selectedRoomName;
	private RoomInfo[] roomList;
	
	public void OnJonedLobby() {
		StopAllCoroutines();
		roomList = null;
		StartCoroutine("teamSelector");
	}
	private IEnumerator teamSelector() {
		while(roomList == null) {
			yield return null;
		}
		// Friend invitations are offered only on the Facebook canvas, with a logged-in user,
		// friend data ready and the invite period elapsed.
		if(SESSION.isFBCanvas && SESSION.NetworkService.IsUserLoggedIn() 
		   && SESSION.NetworkService.IsFriendsDataReady() && SESSION.NetworkService.IsAllFriendsDataReady() 
		   && isTimeToInvite()) {
			SESSION.photonManager.Status = connectionStatus.InvitingFriends;
		}
		// Polls every half second; this wait ends when ReleaseTeamBlock changes the status.
		while(SESSION.photonManager.Status == connectionStatus.InvitingFriends) {
			yield return new WaitForSeconds(0.5f);
		}
		selectSutableRoom();
	}
	
	/// <summary>
	/// The "invite" kind records the current time as the last invite, which delays the next
	/// invitation by App.param.invitePeriodMin minutes.
	/// </summary>
	public void ReleaseTeamBlock(string kind) {
		if (kind == "invite") {
			SESSION.sm.SetLastInviteDate(System.DateTime.Now);
		}
		SESSION.photonManager.Status = connectionStatus.SelectingRoom;
	}

	public void OnReceivedRoomList(RoomInfo[] roomsList) {
		roomList = roomsList;
	}
	
	public string GetRoomName() {
		return selectedRoomName;
	}
	private bool isTimeToInvite() {
		return SESSION.sm.GetLastInviteDate().AddMinutes(App.param.invitePeriodMin) < DateTime.Now;
	}
	
	public void SetRoomName(string name) {
		selectedRoomName = name;
	}
	
	private List<RoomInfo> getCurrentRooms() {
		List<RoomInfo> currentRooms = new List<RoomInfo>();
		if (roomList != null) {
			foreach (RoomInfo rm in roomList) {
				currentRooms.Add(rm);
			}
		}
		return currentRooms;
	}
	
	/// <summary>
	/// Skips selection when a name is already set. Otherwise the candidates are rooms of this game
	/// kind with free slots, and having none means a new room name. Among the candidates the
	/// fullest room wins and ties go to the first in list order, so A(3), B(5), C(5) picks B. The
	/// status becomes SelectedRoom either way.
	/// </summary>
	private void selectSutableRoom() {
		if(selectedRoomName == null) {  
			string newSelectedRoom = null;
			string createdRoomName = getNewRoomName();
			List<RoomInfo> currentRooms = getCurrentRooms();
			Dictionary<string, int> suitableRoomList = new Dictionary<string, int>();
			Debug.Log("Number of existing rooms " + currentRooms.Count);
			foreach (RoomInfo rm in currentRooms) {				
				Debug.Log("ROOM PROPERTIES. TYPE:"+ rm.customProperties["gameType"] + ", timeLeft:" + rm.customProperties["timeLeft"]);						
				if (SESSION.matchManager.isRoomSuitable(rm)) {
					if (rm.playerCount < App.param.maxPlayersInRoom || rm.name.Equals(createdRoomName)) {
						Debug.Log("===== WE ARE adding this room");
						suitableRoomList.Add(rm.name, rm.playerCount);
					}
				}
			}
			if (suitableRoomList.Count == 0) {
				// select free room by default
				newSelectedRoom = createdRoomName;
				Debug.Log("We selected " + newSelectedRoom + " because 0 suitable rooms");
			}
			else if (!String.IsNullOrEmpty(selectedRoomName) && suitableRoomList.ContainsKey(selectedRoomName)) {
				newSelectedRoom = selectedRoomName;
				Debug.Log("We selected " + newSelectedRoom + " because we selelected available room previously selected");
			}
			else {
				int max = suitableRoomList.Max(kvp=> kvp.Value);
				newSelectedRoom = suitableRoomList.Where(kvp => kvp.Value == max).Select(kvp => kvp.Key).First();
				Debug.Log("We selected " + newSelectedRoom + " because this room has max kvp.Value ");
			}
			selectedRoomName = newSelectedRoom;
		}
		SESSION.photonManager.Status = connectionStatus.SelectedRoom;
		Debug.Log("== SElected room " + selectedRoomName);
	}

	/// <summary>
	/// Builds a name of the form owner:random:kind, using the temp id when no uid is stored. The
	/// random part runs from 1000 to 9998.
	/// </summary>
	private string getNewRoomName() {
		String roomstr = (SESSION.sm.GetStoredUid() == "0") 
							? SESSION.sm.GetTempId() : SESSION.sm.GetStoredUid();
		return roomstr + ":" + UnityEngine.Random.Range(1000, 9999)
						 + ":" + SESSION.matchManager.gameKind.ToString();
	}
}
