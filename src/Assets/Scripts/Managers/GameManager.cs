/*
 * Runs a match on this client. Awake registers the instance in SESSION.gameManager. Start launches
 * looping coroutines: food and bot generators on a server app, plus camera selection and
 * active-list pruning on every app. StartGame spawns the player's ameba over the network and
 * charges the start mass and acid from storage. watchPlayerIsAlive then turns the player's
 * destruction into GameOver. It also handles eating, spawned pickups, mission awards and control
 * visibility.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class GameManager : MonoBehaviour {

	public static float startGameAcid = 0;

	public static float startGameMass = 10;

	[System.NonSerialized]
	private string defaultRegion = "us";

	/// <summary>
	/// This list is static, so every instance shares it. Destroyed items compare equal to null
	/// under Unity's overloaded ==, and keepAmebaListActual removes them.
	/// </summary>
	private static List<Item> activeItems = new List<Item>();

	/// <summary>
	/// Element 0 is the fallback name list in getBotNamesByRegion.
	/// </summary>
	public BotNameList[] botNames;

	public GameObject foodPrefab;
	public GameObject botPrefab;
	public GameObject playerPrefab;
	public GameObject acidPrefab;
	public GameObject AcidContainerPrefab;
	public Gift giftPrefab;
	public GameObject bloodSpotPrefab;

	public GameObject AccelerometerGO;
	public GameObject CursorMovementGO;

	public GameObject joystickGO;
	public GameObject browserControlsHelpGO;
	public GameObject mobileControlPanel;

	public bool isScenicView = false;
	public GameObject mainMenu;

	public FollowObject[] followerCameras;
	public Transform supremes;
	public Transform primitives;
	public MissionWatcher missionWatcher;

	/// <summary>
	/// These start at 0, so the first FixedUpdate always recomputes zoom.
	/// </summary>
	int prevScreenWidth;
	int prevScreenHight;

	public Player player;

	void OnEnable() {
		Messenger<string>.AddListener("photonDisconnect", onPhotonDisconnect);
	}
	void OnDisable() {
		Messenger<string>.RemoveListener("photonDisconnect", onPhotonDisconnect);
	}

	//----------------------------------- Events ------------------------------------------
	void OnGUI() {
		if (SESSION.isAdmin) {
			GUI.color = Color.black;
			GUI.Label(new Rect(10, Screen.height - 20, 800, 50), 
			          "App: "+App.param.appVersion + 
				          ", Clients: " + World.ClientTotal + " ,Bots: " + World.BotsOwn + "/" + World.BotsTotal + 
				          ", MinX: " + World.minX + ", MaxX: " + World.maxX + 
				          ", MinY: " + World.minY + ", MaxY: " + World.maxY
				          );
		}
	}

	void FixedUpdate() {
		if (prevScreenWidth != Screen.width || prevScreenHight != Screen.height) {
			// While dpi reads 0, the sizes are not stored, so the check repeats on every step.
			// Zoom scales with screen size: a size of 9 gives deviceZoom 1, and 18 gives 2.
			if (Screen.dpi != 0) {
				float ss = GameUtils.ScreenSize();
				SESSION.deviceZoom = ss / 9;
				SESSION.zoom = SESSION.customZoom * SESSION.deviceZoom;
				prevScreenWidth = Screen.width;
				prevScreenHight = Screen.height;
			}
		}		
	}
	
	void Update() {
		float mw = Input.GetAxis("Mouse ScrollWheel");
		if (mw != 0) {
			// One notch of 1 adds 0.1, and the result is held between 0.5 and 1.5.
			SESSION.customZoom = Mathf.Clamp(SESSION.customZoom + mw / 10, 0.5f, 1.5f);
			SESSION.zoom = SESSION.customZoom * SESSION.deviceZoom;
		}
		
		if (Input.GetKey(KeyCode.LeftShift) && Input.GetKey(KeyCode.A) && Input.GetKey(KeyCode.P)) {
			SESSION.isAdmin = true;
			App.log("Admin status: "+SESSION.isAdmin);
		}
		if (Input.GetKey(KeyCode.LeftShift) && Input.GetKey(KeyCode.A) && Input.GetKey(KeyCode.O)) {
			SESSION.isAdmin = false;
			App.log("Admin status: "+SESSION.isAdmin);
		}
	}
	
	void Awake() {
		SESSION.gameManager = this;
	}

	void Start() {
		// Only the server app spawns food and bots. Camera selection and list pruning run on every
		// app.
		if (SESSION.isServerApp) {
			StartCoroutine("botGenerator");
			StartCoroutine("keepFood");
		}
		StartCoroutine("scenicView");
		StartCoroutine("keepAmebaListActual");

		// A non-client app watches in scenic view, which also keeps showSuitableControls from
		// enabling any controls.
		if (!SESSION.isClientApp) {
			isScenicView = true;
		}
		
		hideControls();
	}
	
	//----------------------------------- External ------------------------------------------

	void onPhotonDisconnect(string data) {
		if (player != null) {	// report only if it is happend during the actual game
			string reportText = "Photon Disconnected during gameplay.";
			string detail = data;
			SESSION.communicationManager.Logger(reportText, 2, "error", detail);
		}
	}

	public void ShowMainMenu() {
		// In scenic view the menu is hidden instead of shown.
		if (!isScenicView) {
			SESSION.menuManager.GoToMenu(mainMenu);
		} else {
			SESSION.menuManager.HideMenu();
		}
	}

	public void StartGame(bool isProtected = true) {
		if (player == null) {
			startNewPlayerAmeba(isProtected);
		} else {
			// An existing player is only released from the hold that MissionCompleted applies; no
			// new ameba is spawned.
			SESSION.gameManager.player.unholdItem(); // Run the game for the current player
			SESSION.menuManager.HideMenu();
		}
	}
	
	
	//----------------------------------- Internal ------------------------------------------

	private void startNewPlayerAmeba(bool isProtected = true) {
		float gameAcid = startGameAcid;
		float gameMass = startGameMass;
		// Nothing happens unless the room is joined. The stored acid and mass are reduced by the
		// start amounts, which are then added to the new ameba, moving them from storage into
		// play.
		if (SESSION.photonManager.Status == connectionStatus.JoinedRoom) {
			SESSION.vi.UpdateAcid(-gameAcid);
			SESSION.vi.UpdateMass(-gameMass);
			UpdateVisitDate();
			Vector3 insectPosition = GetComponent<SpaceSupervisor>().GetFreeLocation();
			GameObject go = PhotonNetwork.Instantiate(playerPrefab.name, insectPosition, Quaternion.identity, 0);
			setFollower(go.transform);
			SESSION.menuManager.HideMenu();
			player = go.GetComponent<Player>();
			player.Kind = playerPrefab.name;

			player.SetInsectType(SESSION.sm.GetInsectType());

			player.Alias = SESSION.alias;
			// The fallback alias comes from the temp id. The start index is the first "2", held
			// between 1 and 5, and 8 characters are cut from there. For a 16-character id with its
			// first "2" at index 1, the result is "A" plus the last 7 characters.
			if (string.IsNullOrEmpty(player.Alias.Trim())) {
				string tempId = SESSION.sm.GetTempId();
				int removeStartIndex = Mathf.Clamp(tempId.IndexOf("2"), 1, 5);
				player.Alias = tempId.Remove(removeStartIndex, 8);
			}
			SESSION.usingAlias = player.Alias;
			player.IsProtected = isProtected;
			player.SetStars(SESSION.sm.GetStars());
			// Protection is cleared after protectionTime seconds.
			StartCoroutine(watchProtectionTime(player, App.param.protectionTime));
			showSuitableControls();
			player.addAcidAmount(gameAcid, false);
			player.AddMass(gameMass, true);
			player.SetStars(SESSION.sm.GetStars());
			player.SetLikes(SESSION.sm.GetLikes());
			SESSION.matchManager.initMatchPlayer(player);
			SESSION.gameMaxScore = 0;
			SESSION.gameStartTime = DateTime.Now;
			SESSION.vi.UpdateGameNum(1);
			int gameNum = SESSION.sm.GetGameNum();
			string armedInfo = gameAcid == 0 ? string.Empty : "Armed with  " + gameAcid + " units of Acid.";
			SESSION.communicationManager.Logger("Player started " + gameNum.ToString("#,##0") + " game. " + armedInfo, 4, "log", string.Empty);

			StartCoroutine("watchPlayerIsAlive");
		 }
	}

	public void showSuitableControls() {
		// Mobile gets the panel plus the joystick or the accelerometer, as stored. Desktop gets
		// cursor movement and help. Scenic view gets nothing.
		bool isMobile = GameUtils.IsMobileScreen();
		bool isJoystick = SESSION.sm.IsPreferJoystic();

		mobileControlPanel.SetActive(isMobile && !isScenicView);
		joystickGO.SetActive(isMobile && isJoystick && !isScenicView);
		AccelerometerGO.SetActive(isMobile && !isJoystick && !isScenicView);
		CursorMovementGO.SetActive(!isMobile && !isScenicView);
		browserControlsHelpGO.SetActive(!isMobile && !isScenicView);
	}
	
	public void hideControls() {
		mobileControlPanel.SetActive(false);
		joystickGO.SetActive(false);
		AccelerometerGO.SetActive(false);
		CursorMovementGO.SetActive(false);
		browserControlsHelpGO.SetActive(false);
	}
	
	public void cleanupOwnLife(Transform root) {
		// Only direct children are visited, and only items this client is master of are destroyed.
		foreach(Transform child in root) {
			Item item = child.gameObject.GetComponent<Item>();
			if (item != null) {
				if (item.IsMaster()) {
					item.DestroyMe();
				}
			}
		}
	}

	IEnumerator watchProtectionTime(Item item, int time) {
		yield return new WaitForSeconds(time);
		item.IsProtected = false;
	}

	void GameOver() {
		// The result is sent and the menu shown only while joined. Controls are hidden either way.
		if (SESSION.photonManager.Status == connectionStatus.JoinedRoom) {
			SESSION.communicationManager.SendGameResult();
			ShowMainMenu();
		}
		hideControls();
	}
	
	IEnumerator watchPlayerIsAlive() {
		// player becomes null once its object is destroyed. GameOver therefore fires about 1 to
		// 1.2 s after the player dies.
		while (player != null) {
			yield return new WaitForSeconds(0.2f);
		}
		yield return new WaitForSeconds(1f);
		GameOver();
	}

	public void AddActiveItem(Item a) {
		activeItems.Add(a);
	}

	public List<Item> GetActiveItems() {
		return activeItems;
	}

	public void SetPlayer(Player p) {
		player = p;
		// The follower cameras are retargeted as well.
		setFollower(p.transform);
	}

	void setFollower(Transform followee) {
		foreach (FollowObject fo in followerCameras) {
			fo.target = followee;
		}
	}

	public void PutBloodSpot(Item i) {
		Color c = Color.clear;
		// Only SupremeAmeba leaves a spot. A colour name found in the settings palette is used;
		// otherwise the string is parsed as hex.
		if (i is SupremeAmeba) {
			SupremeAmeba ah = (SupremeAmeba)i;
			string cs = ah.bodyColor;
			if (App.param.colors.ContainsKey(cs)) {
				c = App.param.colors[cs];
			} else {
				c = GameUtils.HexToColor(cs);
			}
			Vector3 pos = ah.transformObject.position;
			GameObject go = PhotonNetwork.Instantiate(bloodSpotPrefab.name, pos, Quaternion.identity, 0);
			BloodSpot bs = go.GetComponent<BloodSpot>();

			bs.Show(ah.GetMass(), c);

			// With worldPositionStays false, the spawn position is kept as a local position under
			// primitives.
			go.transform.SetParent(primitives, false);
		}
	}

	public void InjectAcid(Vector3 pos, int ownerViewId = 0, float mass = 10) {
		GameObject go = PhotonNetwork.Instantiate(acidPrefab.name, pos, Quaternion.identity, 0);
		Acid ai = go.GetComponent<Acid>();
		// The mass is reset to 0.1 before the requested amount is added.
		ai.SetMass(0.1f);
		ai.AddMass(mass);
		ai.Kind = acidPrefab.name;
		ai.ownerViewId = ownerViewId;
		go.transform.position = pos;
	}

	public void InjectAcidContainer(Vector3 pos, float mass = 10, Vector2 force = new Vector2()) {
		GameObject go = PhotonNetwork.Instantiate(AcidContainerPrefab.name, pos, Quaternion.identity, 0);
		AcidContainer aci = go.GetComponent<AcidContainer>();
		aci.SetMass(0.1f);
		aci.Kind = AcidContainerPrefab.name;
		aci.AddMass(mass);
		aci.pushForward(force);
		go.transform.position = pos;
	}

	public void InjectGift(Vector3 pos, Item ownerAmeba = null, float mass = 10, Vector2 force = new Vector2()) {
		GameObject go = PhotonNetwork.Instantiate(giftPrefab.name, pos, Quaternion.identity, 0);
		Gift gi = go.GetComponent<Gift>();
		gi.SetMass(0.1f);
		gi.Kind = giftPrefab.name;
		gi.AddMass(mass);
		gi.ownerAmeba = ownerAmeba;
		gi.pushForward(force);
		// Unlike acid and acid containers, gifts are put in the active list.
		AddActiveItem(gi);
	}
		
	IEnumerator keepAmebaListActual() {
		while (true) {
			// The loop runs backwards so RemoveAt does not skip the element after a removed one.
			for (int i=activeItems.Count-1; i>=0; i--) {
				if (activeItems[i] == null) {
					activeItems.RemoveAt(i);
				}
			}
			yield return new WaitForSeconds(0.3f);
		}
	}

	IEnumerator keepFood() {
		float waitTimeFactor = 0.001f;
		while (true) {
			if (SESSION.photonManager.Status == connectionStatus.JoinedRoom) {
				if (needToGenerateFood() && PhotonNetwork.room != null) {
					Vector3 pos = GetComponent<SpaceSupervisor>().GetFreeLocation();
					// Vector3.zero is treated as "no free location", so nothing spawns that round.
					if (pos != Vector3.zero) {
						GameObject go = PhotonNetwork.Instantiate(foodPrefab.name, pos, Quaternion.identity, 0);
						Ameba ai = go.GetComponent<Ameba>();
						ai.Kind = foodPrefab.name;
						ai.SetMass(1);
					}
				}
			} 
			// The delay grows with the food count: 500 food gives 0.05 + 0.5 = 0.55 s.
			yield return new WaitForSeconds(0.05f + waitTimeFactor * World.FoodTotal);
		}
	}
	
	bool needToGenerateFood() {
		if (SESSION.matchManager.isMatchOver) {
			return false;
		}

		// there is no food in the room - probably we are edited the world in the Unity at this moment
		if (World.FoodTotal == 0) {
			return true;
		}

		int forecastTotalFood = App.param.maxFoodInRoom - World.FoodTotal;
		if (forecastTotalFood < 1) {
			return false;
		}

		// This client spawns only while its share of the food is at most genPartPers percent. For
		// example, with genPartPers 25, 30 own out of 100 gives 0.25 >= 0.30, which is false. The
		// zero check above prevents division by zero.
		return ((World.genPartPers / 100.0f) >= ((float)World.FoodOwn / (float)World.FoodTotal));
	}

	IEnumerator scenicView() {
		while (true) {
			if (isScenicView) {
				Item amax = null;
				// The first item seeds the pick. Later items replace it when their own mass
				// exceeds the current pick's cluster maximum.
				foreach (Item a in activeItems) {
					if (amax == null) {
						amax = a;
					} else {
						if (a.mass > amax.GetMaxMassOfClaster()) {
							amax = a;
						}
					}
				}
				if (amax != null) {
					setFollower(amax.transform);
				}
			}
			// This runs every 0.5 s even outside scenic view; the World counts used by the
			// generators and OnGUI come from here.
			World.RecountPopulation(activeItems);
			yield return new WaitForSeconds(0.5f);
		}
	}

	IEnumerator botGenerator() {
		float waitTimeFactor = 0.1f;
		while (true) {			
			if (SESSION.photonManager.Status == connectionStatus.JoinedRoom) {
				if (needToGenerateBot() && PhotonNetwork.room != null) {

					// The loop body runs once per generator tick.
					for (int t=0; t<1; t++) {
						Vector3 pos = GetComponent<SpaceSupervisor>().GetFreeLocation();
						if (pos != Vector3.zero) {
							GameObject botGO = PhotonNetwork.Instantiate(botPrefab.name, pos, Quaternion.identity, 0);
							BotManager bot = botGO.GetComponent<BotManager>();
							bot.Kind = botPrefab.name;
							
							float mass = proposedBotMass();
							// Bots lighter than 1.5 times the minimum active weight start
							// protected.
							bot.IsProtected = mass < App.param.minActiveAmebaWeight * 1.5f;
							// Range(0, 2) > 1.2 is a 40% chance of 30–80 acid.
							if (UnityEngine.Random.Range(0.0f, 2.0f) > 1.2f) {
								bot.addAcidAmount(UnityEngine.Random.Range(30f, 80f), false);
							}

							string regName = SESSION.photonManager.getRegionName();
							string[] names = getBotNamesByRegion(regName);
							bot.Alias = getUniqueName(names);
							
							bot.AddMass(mass);
							SESSION.matchManager.initMatchBot(bot);
							StartCoroutine(watchProtectionTime(bot, App.param.protectionTime));
						}
					}
					
				}
			}
			// With 20 bots the wait is 0.1 + 2 = 2.1 s.
			yield return new WaitForSeconds(0.1f + waitTimeFactor * World.BotsTotal);
		}
	}

	private void addBotFakeAwards(BotManager bot, string[] names) {	// (!) don't add fake awards in Bootcamp
		if (SESSION.isBootcamp) {
			return;
		}
		string alias = bot.Alias;
		int index = Array.IndexOf(names, alias);
		// Stars by rank in names: indexes 0–1 get 3, 2–5 get 2, 6–9 get 1, and later ones get
		// none.
		if (index < 2) {
			bot.SetStars(3); // three stars for top 2
		} else {
			if (index < 4) {
				bot.SetStars(2);
			} else {
				if (index < 6) {
					bot.SetStars(2);
				} else {
					if (index < 10) {
						bot.SetStars(1);
					}
				}
			}
		}
	}

	public string[] getBotNamesByRegion(string cname) {
		// An exact region match returns at once. Otherwise the last list for defaultRegion is
		// used, and if there is none, element 0.
		string[] result = botNames[0].names;	// (!) 0 element contains default case
		foreach (BotNameList item in botNames) {
			if (item.region == cname) {
				return item.names;
			} else {
				if (item.region == defaultRegion) {
					result = item.names;
				}
			}
		}
		return result;
	}
	
	private string getUniqueName(string[] names) {
		string result = "Unnamed";
		List<string> playerAliases = new List<string>();
		List<Item> itemList = GetActiveItems();
		foreach (Item ai in itemList) {
			if (ai is SupremeAmeba) {
				playerAliases.Add(((SupremeAmeba)ai).Alias);
			}
		}
		// Up to 10 random picks are made, skipping the stored alias and any SupremeAmeba alias in
		// play. If all 10 fail, the last pick is returned anyway.
		for (int i=10; i>0; i--) { // try it 10 times
			result = names[UnityEngine.Random.Range(0,names.Length)];
			if (result == SESSION.sm.GetStoredAlias()) {
				continue;
			}
			if (playerAliases.IndexOf(result) < 0) {
				break;
			}
		}
		return result;
	}

	public void SetNewMission(MissionStone ms, bool updateStorage = true) {
		// A null stone is ignored, so nothing is stored or broadcast.
		if (ms != null) {
			if (updateStorage) {
				SESSION.sm.SetCurrentMission(ms.id);
			}
			SESSION.currentMission = ms;
			Messenger.Broadcast("missionChanged");
		}
	}

	public void MissionCompleted() {
		MissionStone currentStone = SESSION.currentMission;
		MissionStone nextStone = MissionList.getNextMissionStoneById(currentStone.id);
		SESSION.communicationManager.Logger("player completed the mission " + currentStone.id, 2, "log", string.Empty);

	        // Both branches hold the player. Only the other branch grants the award and advances
	        // the mission here.
	        if (currentStone.stepForward) {
				player.holdItem(); // don't mooove!
				SESSION.menuManager.GoToMenuByName("MissionOptions");
			}else {
	            player.holdItem(); // don't mooove!
	            SESSION.menuManager.GoToMenuByName("MissionCompleted");
	            playerTakesMissionAward(currentStone, nextStone);
	        }
	}

	public void playerTakesMissionAward(MissionStone cStone, MissionStone nStone) {		
		// "mass", "acid" and "star" go through SESSION.vi. "medal" and any other key have no
		// effect.
		foreach (KeyValuePair<string,int> kvp in cStone.award) {
			if (kvp.Key == "mass") {
				float playerMass = SESSION.sm.GetExtraMass();
				playerMass += kvp.Value;
				SESSION.vi.UpdateMass(kvp.Value);
			} else if (kvp.Key == "acid") {
				float playerAcied = SESSION.sm.GetAcid();
				playerAcied += kvp.Value;
				SESSION.vi.UpdateAcid(kvp.Value);
			} else if (kvp.Key == "star") {
				SESSION.vi.UpdateStars(kvp.Value);
				Messenger<int>.Broadcast("playerEarnsStar", SESSION.sm.GetStars());
			} else if (kvp.Key == "medal") {
			}
		}
		
		// Advancing to a null next stone leaves the current mission in place.
		SetNewMission(nStone, true);
	}

	private bool needToGenerateBot() {
		if (SESSION.matchManager.isMatchOver) {
			return false;
		}
		
		// there is no bot in the room - probably we are edited the world in the Unity at this moment
		if (World.BotsTotal == 0) {
			return true;
		}
		
		int forecastTotalInRoom = World.ServerTotal;
		// Players and bots together must leave at least one place below maxPlayersInRoom. Bots
		// then follow the same share rule as food.
		int freePlaces = App.param.maxPlayersInRoom - (World.playersTotal + World.BotsTotal);
		if (freePlaces < 1) {
			return false;
		}
		
		return ((World.genPartPers / 100.0f) >= ((float)World.BotsOwn / (float)World.BotsTotal));
	}

	private float proposedBotMass() {
		// Only the master client outside bootcamp uses the botMassForNewRoom curve, evaluated at
		// the current bot count.
		if (!PhotonNetwork.isMasterClient || SESSION.isBootcamp) {
			return App.param.minBotMass;
		} else {
			return App.param.botMassForNewRoom.Evaluate(World.BotsTotal);
		}
	}

	public void ProcessEating(Item activator, Item big, Item small) {
		// A player can be eaten by a non-player only when the player is the activator. Items under
		// different cover ids never eat each other.
		if ((activator != small) && (small is Player) && !(big is Player)) {
			return;
		}
		if (small.GetCoverId() != big.GetCoverId()) {
			return;
		}
		// The mass is read before EatMe runs.
		float eatenMass = small.mass;
		// A player eaten by a SupremeAmeba is handed to Player.EatMe with the eater's view id; no
		// mass is added to big in this branch.
		if (small is Player && big is SupremeAmeba) {
			int viewId = ((SupremeAmeba)big).GetViewId();
			((Player)small).EatMe(viewId, big.transformObject.position, small.transformObject.position, false);
		} else {
			small.EatMe(0, new Vector3(), new Vector3(), false);
			big.AddMass(eatenMass, false);
			if (SESSION.deathmatchSupervisor != null) {
				SESSION.deathmatchSupervisor.ConfirmedEating(big, small);
			}
		}
		// The sound is picked from the eaten item's mass as read after eating: below 10, below 20,
		// below 100, then the largest.
		if (small.GetMass() < 10) {
			SESSION.soundManager.playLocalSound(SoundType.beep_simple, big.transformObject.position);
		} else if (small.GetMass() < 20) {
			SESSION.soundManager.playLocalSound(SoundType.eatingChomp1, big.transformObject.position);
		} else if (small.GetMass() < 100) {
			SESSION.soundManager.playLocalSound(SoundType.eatingSwallow, big.transformObject.position);
		} else {
			SESSION.soundManager.playLocalSound(SoundType.gulp_big, big.transformObject.position);
		}
	}

	public SupremeAmeba FindSuprimeAmebaById(int id) {
		// This searches only direct children of supremes and returns null when no view id matches.
		foreach (Transform child in supremes) {
			SupremeAmeba s = child.gameObject.GetComponent<SupremeAmeba>();
			if (s != null) {
				if (s.GetViewId() == id) {
					return s;
				}
			}
		}
		return null;
	}

	public int CountPlayersByTeam(int teamId) {
		int result = 0;
		foreach (Transform child in supremes) {
			Player p = child.gameObject.GetComponent<Player>();
			if (p != null) {
				if (p.GetTeamId() == teamId) {
					result ++;
				}
			}
		}
		return result;
	}

	public int CountBotsByTeam(int teamId) {
		int result = 0;
		foreach (Transform child in supremes) {
			BotManager b = child.gameObject.GetComponent<BotManager>();
			if (b != null) {
				if (b.GetTeamId() == teamId) {
					result ++;
				}
			}
		}
		return result;
	}

	/// <summary>
	/// The stored last daily visit is overwritten with the current local time.
	/// </summary>
	public void UpdateVisitDate() {
		DateTime lastVisit = SESSION.sm.GetLastDailyVisit();
		var dayDiff = (DateTime.Now - lastVisit).Days;
		if (dayDiff > 0) {
		}
		SESSION.sm.SetLastDailyVisit(DateTime.Now);
	}
}
