/*
 * Boots the session. OnEnable fills SESSION from the settings asset and storage, creates a
 * first-run temp id and mission, installs a placeholder network service, and opens the game-kind
 * menu. Start then swaps in the real network service and, once the room is joined, reports init on
 * one platform.
 */
using UnityEngine;
using System.Collections;
using System;

public class GameLoader : MonoBehaviour {

	public AmoebaWarSettings gameSettings;
	public KongregateService kongregateService;

	private static string host_service = null;

	//----------------------------------- Events ------------------------------------------
	void OnEnable() {
		SESSION.isCommunicationOnHold = true;
		SESSION.sm = StorageManager.GetInstance();
		if (gameSettings == null) {
			App.logError("gameSettings is NOT set on GameLoager!");
			// When the inspector field is unassigned, the settings are loaded by name from a
			// Resources folder instead.
			gameSettings = Resources.Load("GameSettings") as AmoebaWarSettings;
		}
		App.param = gameSettings;
		SESSION.isClientApp = App.param.supportClientApp;
		SESSION.isServerApp = App.param.supportServerApp;
		SESSION.appVersion = App.param.appVersion;

		// This must come before the mission lookup below: on first run it stores the starting
		// mission that GetCurrentMission reads.
		initGameForTheFirstTime();

		// This is a placeholder until the coroutine started in Start installs FBService. Because
		// OnEnable runs before Start, this order holds.
		SESSION.NetworkService = new DummyService();
		SESSION.sm.SetPreferableRegion("us"); // reset region
		MissionType currentMission = SESSION.sm.GetCurrentMission();
		MissionStone ms = MissionList.getMissionStoneById(currentMission);
		SESSION.isBootcamp = ms.bootCamp;
		SESSION.offlineMode = SESSION.isBootcamp || App.param.offlineModeAllowed;
		SESSION.menuManager.GoToMenuByName("GameKindSelect");
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
	}
	void OnApplicationQuit() {
		SESSION.communicationManager.SavePlayerInBB();
	}

	//----------------------------------- Internal ------------------------------------------
	void getProtocol(string host) {
		App.log("GameLoader: host for protocol="+host);
		if (!host.Contains("https")) {
			SESSION.protocol = "http://";
		}
	}
	void getHost(string host) {
		App.log("GameLoader: host="+host);
		// Sets the two platform flags by substring match. The first match wins, and an unmatched
		// host only logs. The host is stored in either case.
		if (host.Contains("facebook.com")) {
			SESSION.isKongregate = false;
			SESSION.isFBCanvas = true;
		} else if (host.Contains("kongregate")) {
			SESSION.isKongregate = true;
			SESSION.isFBCanvas = false;
		} else if (host.Contains("quatavan")) {
			SESSION.isKongregate = false;
			SESSION.isFBCanvas = true;
		} else {
			App.log("Unathorized host, need to kill the game");
		}
		host_service = host;
	}

	void Start(){
		StartCoroutine(networkServiceStart());
	}

	void Update() {
		if (SESSION.isAdmin) {
			if (Input.GetKeyDown(KeyCode.H)) {
				SESSION.menuManager.GoToMenuByName("HelpDialog");
			}
		}
	}

	IEnumerator networkServiceStart() {
		kongregateService.gameObject.SetActive(false);
		SESSION.NetworkService = new FBService();
		App.log("Starting Network Service: "+SESSION.NetworkService.GetNetworkType());
		SESSION.NetworkService.StartService();
		// Polls once per frame until the room is joined, then continues.
		while(SESSION.photonManager.Status != connectionStatus.JoinedRoom) {
			yield return null;
		}
		if (SESSION.isKongregate) {
			kongregateService.reportInit();
		}
	}

	void initGameForTheFirstTime() {
		//Generate temporary Id
		if (String.IsNullOrEmpty(SESSION.sm.GetTempId())) {
			string prefix = null;
			prefix = "A";
			prefix = prefix == null ? "U" : prefix;
			// "yyyyMMddHHmmssf" gives 15 digits, so the id is 16 characters: "A" followed by them.
			// startNewPlayerAmeba relies on this length when it builds a default alias.
			string tempId = prefix + DateTime.UtcNow.ToString("yyyyMMddHHmmssf");
			StorageManager.GetInstance().SetTempId(tempId);
			StorageManager.GetInstance().SetCurrentMission(MissionType.gates7);
			StorageManager.GetInstance().SetLastInviteDate(System.DateTime.Now);

		}
	}
}
