/*
 * Keeps the match clock and match data in step across Photon clients. StartMatch sets endMatchTime
 * from either the initial duration or the room's "timeLeft" property. Update then counts down
 * against it each frame, writes the seconds into match data, plays warning sounds and ends the
 * match at zero. The master client processes match events, with other clients forwarding them by
 * RPC, and pushes the time left to room properties every 10 seconds. Time, match data and the over
 * flag reach other clients either as changed-only dictionaries or through serialization.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using Facebook.MiniJSON;
using ExitGames.Client.Photon;

public class MatchProfile : NetworkObject{

	/// <summary>
	/// The local clock time at which the match ends. DateTime.MinValue means it has not yet been
	/// set on a non-master client.
	/// </summary>
	public DateTime endMatchTime = DateTime.MinValue;
	/// <summary>
	/// Whole seconds left as the master knows them. A value of 0 makes Update do nothing.
	/// </summary>
	public int masterTimeLeft = 0;
	public float timeLeft = 0f;

	/// <summary>
	/// The last whole-second value written to match data. The starting value of -1 forces the first
	/// Update to write.
	/// </summary>
	private int prevTimeLeft = -1;
	/// <summary>
	/// The last masterTimeLeft sent by sendNetworkData, so "tl" is sent only when it changes.
	/// </summary>
	private int preMasterTimeLeft = -1;	
	private bool isMatchDataChanged = false;
	private bool isMatchOver = false;
	private bool prevIsMatchOver = false;

		protected override void Start () {
		base.Start ();
	}
	
	protected override void Awake () {
		base.Awake();
	}

	/// <summary>
	/// A room time equal to the initial duration is treated as a fresh match and resets match data;
	/// any other value resumes a running match. The updater coroutine is stopped and restarted so
	/// that only one runs.
	/// </summary>
	public void StartMatch() {
		StopCoroutine("roomInfoUpdater");
		int timeLeft = (App.param.offlineModeAllowed)
			? SESSION.matchManager.getInitTimeLeft()
			: (int)PhotonNetwork.room.customProperties["timeLeft"];
		if (timeLeft == SESSION.matchManager.getInitTimeLeft()) {
			resetMatchData();
			this.masterTimeLeft = SESSION.matchManager.getInitTimeLeft();
		}
		else {
			this.masterTimeLeft = timeLeft;
		}
		// Uses local time, so each client counts down on its own clock from the seconds it
		// received.
		endMatchTime = System.DateTime.Now.AddSeconds(this.masterTimeLeft);
		StartCoroutine("roomInfoUpdater");
	}

	public void resetMatchData() {
		SESSION.matchManager.initMatchData();
		this.isMatchOver = false;
	}

	void OnGUI() {
	}

	public void sendResultRecord(Dictionary<string, object>preparedToSend) {
		GetComponent<PhotonView>().RPC("distributeResultDataRPC", PhotonTargets.All, preparedToSend);
	}

	[PunRPC]
	public void distributeResultDataRPC(Dictionary<string, object> receivedRecord) {
		SESSION.matchManager.receiveResultData(receivedRecord);
	}


	/// <summary>
	/// The master applies events directly. Other clients send them to the master client, which
	/// alone changes match data.
	/// </summary>
	public void processEventData(int matchEventType, Dictionary<string, object> edata) {
		if (PhotonNetwork.isMasterClient) {
			processEventDataRPC(matchEventType, edata);
		}
		else {
			GetComponent<PhotonView>().RPC("processEventDataRPC", PhotonTargets.MasterClient, matchEventType, edata);	
		}
	}

	[PunRPC]
	public void processEventDataRPC(int matchEventType, Dictionary<string, object>edata) {
		// The flag is kept so the next sendNetworkData includes the full match data under "md".
		isMatchDataChanged = SESSION.matchManager.processEventData(matchEventType, edata, SESSION.matchManager.getMatchData());
		if (isMatchDataChanged) {
			SESSION.matchManager.visializeMatchData();
		}
	}

	private void updateMatchDataForSlave(Dictionary<string, object> ndata) {
		SESSION.matchManager.setMatchData(ndata);
		SESSION.matchManager.visializeMatchData();
	}
	void Update() {
		// Nothing runs before a match has started with a nonzero time and match data exists, or
		// after the match has ended.
		if (this.masterTimeLeft == 0 || SESSION.matchManager.getMatchData() == null) {
			return;
		}
		if (PhotonNetwork.isMasterClient) { 
			// The master truncates to whole seconds, while other clients keep the fractions.
			this.masterTimeLeft = (int)(this.endMatchTime - System.DateTime.Now).TotalSeconds;
			this.timeLeft = this.masterTimeLeft;
		}
		else {
			if (this.endMatchTime == DateTime.MinValue) {
				endMatchTime = System.DateTime.Now.AddSeconds(this.masterTimeLeft);
			}
			this.timeLeft = (float)(this.endMatchTime - System.DateTime.Now).TotalSeconds;
		}

		// Runs once for each whole-second change of the rounded time. When the previous value was
		// 1, the new value is floored instead of rounded, so a reading of -0.4 becomes -1 rather
		// than 0.
		if (prevTimeLeft != Mathf.RoundToInt(timeLeft)) {
			prevTimeLeft = prevTimeLeft == 1
				? Mathf.FloorToInt(timeLeft) : Mathf.RoundToInt(timeLeft);

			// sound check
			if (prevTimeLeft < 6 &&  prevTimeLeft > 0) {
				// time is running out sound!!
				SESSION.soundManager.playGlobalSound(SoundType.take_off);
			}
			else if (prevTimeLeft == 0) {
				// over start
				SESSION.soundManager.playGlobalSound(SoundType.match_over);
			}

			// Writes the displayed seconds into match data, so the value is shown on screen and
			// travels with "md".
			SESSION.matchManager.getMatchData()["timeLeft"] = prevTimeLeft;
			SESSION.matchManager.visializeMatchData();
			// The match ends once: room time is forced to 0, setting masterTimeLeft to 0 stops
			// later Updates, and isMatchOver is sent to others by sendNetworkData.
			if (prevTimeLeft <= 0 && !SESSION.matchManager.isMatchOver)
			{
				updateTimeLeftOnLoggy(0);
				isMatchOver = true;
				masterTimeLeft = 0;
				SESSION.matchManager.matchIsOver(this);
				return;
			}
		}
	}

	/// <summary>
	/// Every 10 seconds the master stores the rounded time left in room properties, and StartMatch
	/// reads that value on other clients.
	/// </summary>
	private System.Collections.IEnumerator roomInfoUpdater() {
		yield return null;
		while(true) {
			if (PhotonNetwork.isMasterClient) {
				int tl = Mathf.RoundToInt(timeLeft);
				updateTimeLeftOnLoggy(tl);
			}
			yield return new WaitForSeconds(10f);
		}
	}

	/// <summary>
	/// Clamps negative times to 0. It also stores the game kind under "gameType", which
	/// isRoomSuitable reads.
	/// </summary>
	private void updateTimeLeftOnLoggy(int tl) {
		tl = tl < 0 ? 0 : tl;
		Hashtable hash = new Hashtable();
		hash.Add("timeLeft", tl);
		if (SESSION.matchManager != null) {
			hash.Add("gameType", SESSION.matchManager.gameKind);
		}
		PhotonNetwork.room.SetCustomProperties(hash);
	}

	/// <summary>
	/// Unless isFullUpdate is set, adds only changed fields: "tl" for the master time, "md" for
	/// match data and "imo" for the over flag. Each sent value is recorded so it is not sent again.
	/// </summary>
	public override bool sendNetworkData(Dictionary<string, object> dic, bool isFullUpdate = false, PhotonPlayer photonPlayer = null) {
		if (preMasterTimeLeft != this.masterTimeLeft || isFullUpdate) {
			preMasterTimeLeft = this.masterTimeLeft;
			dic.Add("tl", this.masterTimeLeft);
		}
		if (isMatchDataChanged || isFullUpdate) {
			dic.Add("md", SESSION.matchManager.getMatchData());
			isMatchDataChanged = false;
		}
		if (prevIsMatchOver != this.isMatchOver || isFullUpdate) {
			prevIsMatchOver = this.isMatchOver;
			dic.Add("imo", this.isMatchOver);
		}
		return base.sendNetworkData(dic, isFullUpdate);  // last field should be null;
	}

	[PunRPC]
	public override void itemUpdatePRC(Dictionary<string, object> dic) {
		// Only non-master clients apply updates. A received time restarts the local clock from
		// now, and a true over flag ends the match on this client.
		if(!this.isMaster) {
			if (dic.ContainsKey("tl")) {
				this.masterTimeLeft = (int)dic["tl"];
				endMatchTime = System.DateTime.Now.AddSeconds(this.masterTimeLeft);
			}
			if (dic.ContainsKey("md")) {
				updateMatchDataForSlave((Dictionary<string, object>)dic["md"]);
			}
			if (dic.ContainsKey("imo")) {
				this.isMatchOver = (bool)dic["imo"];
				if (this.isMatchOver) {
					SESSION.matchManager.matchIsOver(this);
				}
			}
		}
	}

	/// <summary>
	/// Writes time, match data and the over flag in that order, and the reader must take them in
	/// the same order with the same casts. Each read restarts the local clock and applies the match
	/// data.
	/// </summary>
	protected override void OnSerialize(PhotonStream stream, PhotonMessageInfo info) {
		if (stream.isWriting) {
			stream.SendNext(this.masterTimeLeft);
			stream.SendNext(SESSION.matchManager.getMatchData());
			stream.SendNext(this.isMatchOver);
		} else {
			this.masterTimeLeft = (int) stream.ReceiveNext();
			endMatchTime = System.DateTime.Now.AddSeconds(this.masterTimeLeft);
			Dictionary<string, object> matchData = (Dictionary<string, object>) stream.ReceiveNext();
			updateMatchDataForSlave(matchData);
			this.isMatchOver = (bool) stream.ReceiveNext();
			if (isMatchOver) {
				SESSION.matchManager.matchIsOver(this);
			}
		}
		base.OnSerialize(stream, info);
	}
		
}
