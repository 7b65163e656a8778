/*
 * Exercises the game's backend traffic, login, purchases, ads, sharing and logging. Each test
 * drives the scene through Game commands, then checks both the game's state and the actions the
 * local backbone server recorded. A boot may carry a replies string keyed by action name, and
 * SetReplies changes it in the middle of a test. The helpers count sent actions, pull the data of
 * the last one, capture console output and play a full mass match. Tests that set the page URL
 * variable clear it again in a finally block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using UnityEngine;
using Xunit;

// Backend, social, billing and ads (issue 7), through the scene as a player drives it
public class ServicesTests {
	/// <summary>
	/// This sends the loader the canvas host name; with it set, a purchase goes through the canvas
	/// payment instead of the store.
	/// </summary>
	const string Fb = "send GameLoader getHost apps.facebook.com";

	// a player past the bootcamp and the first games whose last invite was two days ago, started again
	static void Returning(string replies = null, GameKind kind = GameKind.simpleLongRun) {
		// This uses the same two-boot pattern: the first boot makes storage, and the second boot
		// keeps the values set in between.
		Game.Boot();
		SESSION.sm.SetCurrentMission(MissionType.food50);
		// The date is two days before now. InviteBlockComesBeforeTheRoomSearch relies on this to
		// reach the invite step, and PostMatchSharePublishesOnceAllowed sets the date to now
		// instead.
		SESSION.sm.SetLastInviteDate(DateTime.Now.AddDays(-2));
		SESSION.sm.SetGameKind(kind);
		SESSION.sm.SetGameNum(5);
		Game.Boot(true, replies);
		// Every caller starts with the config answer already applied.
		Assert.True(Game.RunUntil(() => SESSION.isGameConfigReceived, 3));
	}

	static void Login() {
		Game.Run(2.1f);
		Game.Do("click GameKindSelect/FbLogin");
		// Login counts as done once replacePlayer has been sent; that action carries the temporary
		// id of the player being replaced.
		Assert.True(Game.RunUntil(() => Sent("replacePlayer") > 0, 3));
	}

	static void InRoom() {
		Assert.True(Game.RunUntil(() => Game.ShownMenus().Contains("MainMenu") && SESSION.photonManager.Status == connectionStatus.JoinedRoom, 5));
	}

	// a mass match in the room just joined, ended by the test, then play again;
	// with score the spider eats a bot of the other team first
	static void PlayMatch(bool score) {
		App.param.massMatchDuration = 60;
		App.param.largerFactor = 1000; // nothing eats the spider
		InRoom();
		Game.Do("click MainMenu/Start");
		// Starting waits until the player exists and at least one bot is on team 1.
		Assert.True(Game.RunUntil(() => SESSION.gameManager.player != null && SESSION.gameManager.CountBotsByTeam(1) > 0, 5));
		if (score) {
			BotManager v = UnityEngine.Object.FindObjectOfType<BotManager>();
			// The bot goes to the team opposite the player's (1 - 0 = 1, 1 - 1 = 0), gets mass 3
			// and is moved onto the player. With largerFactor at 1.25 the spider eats it, and the
			// bot object turning null marks the bite.
			v.SetTeamId(1 - SESSION.gameManager.player.GetTeamId());
			v.SetMass(3);
			App.param.largerFactor = 1.25f;
			v.transform.position = SESSION.gameManager.player.transform.position;
			Assert.True(Game.RunUntil(() => v == null, 2));
			App.param.largerFactor = 1000;
		}
		// Setting the time left to zero ends the match; the wait ends once the PlayAgain button is
		// shown.
		Game.MatchTimeLeft(0);
		Assert.True(Game.RunUntil(() => !Game.Look("MatchOverPanel/PlayAgain").Contains("(not shown)"), 10));
		Game.Do("click MatchOverPanel/PlayAgain");
		Game.Run(1.5f);
	}

	/// <summary>
	/// This counts exact name matches in the list of actions sent so far.
	/// </summary>
	static int Sent(string action) { return Game.BackboneActions().FindAll(a => a == action).Count; }

	// the data the last such action carried
	static string Data(string action) {
		// Every recorded body is scanned in order and each match overwrites the last, so the
		// result is the last such action's data, or null if none was sent.
		string data = null;
		lock (BackboneServer.Received)
			foreach (string b in BackboneServer.Bodies)
				foreach (JsonElement e in JsonDocument.Parse(b).RootElement.GetProperty("actions").EnumerateArray())
					if (e.GetProperty("actionId").GetString() == action) data = e.GetProperty("data").GetString();
		return data;
	}

	static string Output(params string[] commands) {
		// Console.Out is swapped for a StringWriter while the commands and one second of game time
		// run. The old writer is restored in finally even if a command throws.
		TextWriter was = Console.Out, w = new StringWriter();
		Console.SetOut(w);
		try { Game.Do(commands); Game.Run(1); } finally { Console.SetOut(was); }
		return w.ToString();
	}

	[Fact]
	public void ConfigAtStartAppliesPlayerDataAndSyncsChanges() {
		Game.Boot();
		Assert.True(Game.RunUntil(() => SESSION.isGameConfigReceived, 3));
		Assert.Equal(1, Sent("askForConfig"));
		Assert.Contains("In store - Mass:0   Acid:0", Game.Look());
		string tid = SESSION.sm.GetTempId();
		// loadPlayer is given the uid from the first boot and sets acid 25, mass 300 and stars 4.
		// The share bonus of 50 then adds to the mass: 300 + 50 = 350.
		Game.Boot(true, "{\"askForConfig\":{\"askForConfig\":{},\"loadPlayer\":{\"uid\":\"" + tid + "\",\"acid\":25,\"mass\":300,\"stars\":4},\"shareBonusItems\":{\"mass\":\"50\"}}}");
		Assert.True(Game.RunUntil(() => Sent("shareBonusMassClaimed") > 0, 3));
		Assert.Equal(25f, SESSION.sm.GetAcid());
		Assert.Equal(350f, SESSION.sm.GetExtraMass());
		Assert.Equal(4, SESSION.sm.GetStars());
		Assert.True(Game.RunUntil(() => Game.Look().Contains("Your received 50 units of mass as a bonus!"), 2));
		int n = Sent("updatePlayerValuables");
		// Adding 5 acid (25 + 5 = 30) sends a new updatePlayerValuables whose data names acid.
		SESSION.vi.UpdateAcid(5);
		Assert.True(Game.RunUntil(() => Sent("updatePlayerValuables") > n, 1));
		Assert.Contains("acid", Data("updatePlayerValuables"));
		Assert.Contains("Acid:30", Game.Look());
	}

	[Fact]
	public void RoomHostReportsStatAndGameOverSendsResult() {
		// The config marks this client as admin, which the E key used below needs.
		Returning("{\"askForConfig\":{\"askForConfig\":{\"isAppAdmn\":true}}}");
		Game.Do("click GameKindSelect/Next");
		InRoom();
		int n = Sent("rstat");
		Assert.True(n > 0);
		Game.Run(SESSION.reportingPeriod + 1);
		Assert.True(Sent("rstat") > n);
		Game.SetReplies("{\"rstat\":{\"rstat\":{\"a\":0}}}"); // a passive room reports less often
		// This waits up to one active period plus a second for the rstat answer to switch the
		// reporting period to the passive one.
		Assert.True(Game.RunUntil(() => SESSION.reportingPeriod == App.param.passiveRoomReportPeriod, App.param.activeRoomReportPeriod + 1));
		n = Sent("rstat");
		Game.Run(App.param.activeRoomReportPeriod + 1);
		// No rstat in an active period plus a second shows that the longer passive period now
		// applies.
		Assert.Equal(n, Sent("rstat"));
		Game.Do("click MainMenu/Start");
		Assert.True(Game.RunUntil(() => SESSION.gameManager.player != null, 3));
		Assert.Equal(0, Sent("gameResult"));
		Game.Do("key E"); // the admin's key: the spider is eaten
		Assert.True(Game.RunUntil(() => Sent("gameResult") > 0, 3));
		Assert.Contains("score", Data("gameResult"));
	}

	[Fact]
	public void NewAppVersionOpensTheStorePage() {
		// A store URL in the config answer brings up UpdateMobileApp, and OK then prints the
		// page-open line for that URL.
		Game.Boot(false, "{\"askForConfig\":{\"askForConfig\":{\"app_store_url\":\"https://store.example/spiderbites\"}}}");
		Assert.True(Game.RunUntil(() => Game.ShownMenus().Contains("UpdateMobileApp"), 2));
		Assert.Contains("[page] open: https://store.example/spiderbites", Output("click UpdateMobileApp/OK"));
	}

	[Fact]
	public void FacebookLoginReplacesThePlayer() {
		Game.Boot();
		string tid = SESSION.sm.GetTempId();
		Login();
		// After login the uid is no longer 0 and is kept in storage, and replacePlayer's data
		// carries the old temporary id.
		Assert.NotEqual("0", SESSION.uid);
		Assert.Equal(SESSION.uid, SESSION.sm.GetStoredUid());
		Assert.Contains(tid, Data("replacePlayer"));
		bool read = false;
		// readRequests reports through its callback, which the wait below sees.
		SESSION.NetworkService.readRequests(() => read = true);
		Assert.True(Game.RunUntil(() => read, 1));
		Assert.True(((FBService)SESSION.NetworkService).IsRequestsDataReady());
		Game.Do("click GameKindSelect/Next");
		Game.Run(1);
		Assert.Equal("Local", SESSION.alias); // the local account's first name
	}

	[Fact]
	public void BuyFailsUnpaidAndAPaidPurchaseAddsAcid() {
		Game.Boot();
		Game.Do("click GameKindSelect/Next");
		Game.Run(1);
		Game.Do("click MainMenu/Buy");
		Game.Run(0.2f);
		Assert.Contains("100 for $0.99", Game.Look());
		Game.Do("click BuyMenu/acid100");
		Game.Run(0.5f);
		// Without approval the purchase fails and acid stays 0. ApproveNextPurchase lets the next
		// purchase through, which credits 100 once unibillReceipts has been sent.
		Assert.Contains("purchaseFailed", Game.Look());
		Assert.Equal(0f, SESSION.sm.GetAcid());
		Game.Do("click messageBoxMenu/OK");
		Game.Run(0.2f);
		UnibillTestHook.ApproveNextPurchase();
		Game.Do("click BuyMenu/acid100");
		Assert.True(Game.RunUntil(() => Sent("unibillReceipts") > 0, 2));
		Assert.Equal(100f, SESSION.sm.GetAcid());
		// in the web page the canvas takes the payment
		Environment.SetEnvironmentVariable("SPIDERBITES_URL", "https://apps.facebook.com/spiderbites/");
		try {
			Game.Boot(true);
			Game.Do(Fb, "click GameKindSelect/Next");
			Game.Run(1);
			Game.Do("click MainMenu/Buy");
			Game.Run(0.2f);
			// Acid stays at 100: the canvas payment prints its line but adds nothing by this
			// point.
			Assert.Contains("FB Payment Pay invoked", Output("click BuyMenu/acid100"));
			Assert.Equal(100f, SESSION.sm.GetAcid());
		} finally {
			Environment.SetEnvironmentVariable("SPIDERBITES_URL", null);
		}
	}

	[Fact]
	public void WatchingAnAdAfterAMatchEarnsAcid() {
		Returning(null, GameKind.massMatch);
		Game.Do("click GameKindSelect/Next");
		PlayMatch(false);
		// After a mass match without a score the watch dialog is shown, and Next credits
		// acidPerWatch starting from zero.
		Assert.Contains("EarnByWatchDialog", Game.ShownMenus());
		Game.Do("click EarnByWatchDialog/Next");
		Game.Run(0.5f);
		Assert.Equal((float)App.param.acidPerWatch, SESSION.sm.GetAcid());
	}

	[Fact]
	public void DailyBonusOnTheCanvas() {
		// The config says a bonus is ready, with btl 0 and id B42, and bonusMass answers success.
		Game.Boot(false, "{\"askForConfig\":{\"askForConfig\":{\"isBonusReady\":true,\"btl\":0,\"lbd\":\"B42\"}},\"bonusMass\":{\"bonusMass\":{\"success\":true}}}");
		Game.Do(Fb);
		Login();
		Game.Do("click GameKindSelect/Next");
		Game.Run(1);
		Game.Do("click MainMenu/ChangeGame");
		Game.Run(1);
		Assert.Contains("DailyBonus", Game.ShownMenus());
		Game.Do("click DailyBonus/Send");
		// The bonus id becomes B42 once bonusMass has been sent exactly once.
		Assert.True(Game.RunUntil(() => SESSION.sm.GetBonusId() == "B42", 2));
		Assert.Equal(1, Sent("bonusMass"));
	}

	[Fact]
	public void InviteBlockComesBeforeTheRoomSearch() {
		// The same path runs twice, once for each toggle state, and each run starts from a fresh
		// Returning boot.
		foreach (bool invite in new[] { true, false }) {
			Returning();
			Game.Do(Fb);
			Login();
			Game.Do("click GameKindSelect/Next");
			Assert.True(Game.RunUntil(() => SESSION.photonManager.Status == connectionStatus.InvitingFriends, 3));
			Game.Run(1);
			// The status stays at InvitingFriends for a whole second, so the room search waits for
			// Continue.
			Assert.Equal(connectionStatus.InvitingFriends, SESSION.photonManager.Status);
			string said = Output("toggle CommPanel/inviteBlock/invite " + (invite ? "on" : "off"), "click CommPanel/inviteBlock/Continue");
			// With the invite toggle on, the output contains Request cancelled, and with it off it
			// does not; either way a room is joined afterwards.
			Assert.Equal(invite, said.Contains("Request cancelled"));
			Assert.True(Game.RunUntil(() => SESSION.photonManager.Status == connectionStatus.JoinedRoom, 3));
		}
	}

	[Fact]
	public void PostMatchSharePublishesOnceAllowed() {
		Returning(null, GameKind.massMatch);
		Environment.SetEnvironmentVariable("SPIDERBITES_ADS_NOFILL", "1");
		// The invite date is set to now, unlike Returning's two days ago, so no invite step comes
		// before the room.
		SESSION.sm.SetLastInviteDate(DateTime.Now);
		Game.Do(Fb);
		Login();
		Game.Do("click GameKindSelect/Next");
		PlayMatch(true);
		Assert.Contains("PostMatchDialog", Game.ShownMenus());
		Game.Do("toggle PostMatchDialog/step1/share off", "click PostMatchDialog/step1/Next");
		Game.Run(0.2f);
		// Declining to share leaves communication not on hold.
		Assert.False(SESSION.isCommunicationOnHold);
		// Resetting the asked-for-publish date to the minimum lets the dialog ask for permission
		// again after the next match.
		SESSION.sm.SetAskedForPublishActionDate(DateTime.MinValue);
		PlayMatch(true);
		float mass = SESSION.sm.GetExtraMass();
		Game.Do("toggle PostMatchDialog/step1/share on", "click PostMatchDialog/step1/Next");
		Assert.True(Game.RunUntil(() => Sent("shareDialog") == 1, 2));
		Assert.Contains("PostMatchDialog/step2", Game.Look());
		Assert.True(SESSION.NetworkService.IsPublishPermissionGiven());
		// Sharing adds massMatchMassForWinnerFactor to the extra mass read before the click.
		Assert.Equal(mass + App.param.massMatchMassForWinnerFactor, SESSION.sm.GetExtraMass());
		Game.Do("click PostMatchDialog/step2/Continue");
		PlayMatch(true); // a won match now publishes at once
		Assert.Equal(2, Sent("shareDialog"));
	}

	[Fact]
	public void KongregatePricesAndStat() {
		Returning();
		Game.Do("send GameLoader getHost kongregate.com");
		// This host name switches stats and prices to that host: an initialized stat is printed
		// once the main menu opens, and prices are shown in Kreds.
		Assert.Contains("kongregate.stats.submit('initialized',1)", Output("click GameKindSelect/Next", "wait 1"));
		Game.Do("click MainMenu/Buy");
		Game.Run(0.2f);
		Assert.Contains("100 for 10 Kreds", Game.Look());
	}

	[Fact]
	public void LoggerSendsOnlySignificantEntries() {
		Game.Boot();
		SESSION.logSignificance = 2;
		SESSION.errorlogSignificance = 1;
		CommunicationManager cm = SESSION.communicationManager;
		cm.Logger("log3", 3, "log");
		cm.Logger("err2", 2, "error");
		cm.Logger("query", 5, "query");
		cm.Logger("log2 \"q\"", 2, "log");
		cm.Logger("err1", 1, "error");
		var batch = new List<PostPackData>();
		cm.Logger("batched", 1, "log", "", batch);
		SESSION.isQueryReporting = true;
		cm.Logger("", 5, "query", "ref=x");
		Game.Run(0.5f);
		// With log at 2 and errorlog at 1, an entry goes out only at or under its kind's
		// threshold: log3 and err2 stay, while log2 and err1 go. A query goes out only once
		// isQueryReporting is set, and an entry given a batch list goes into the list instead.
		// That makes 3 logger actions.
		Assert.Equal(3, Sent("logger"));
		Assert.Single(batch);
		string bodies;
		lock (BackboneServer.Received) bodies = string.Join("\n", BackboneServer.Bodies);
		// Double quotes in a text are sent as single quotes.
		foreach (string t in new[] { "log2 'q'", "err1" }) Assert.Contains(t, bodies);
		foreach (string t in new[] { "log3", "err2", "batched" }) Assert.DoesNotContain(t, bodies);
	}

	[Fact]
	public void ConfigAnswerSetsEachKey() {
		Game.Boot();
		SESSION.sm.SetStars(3);
		// Each key of the answer sets one value. resetPlayerNow clears the 3 stars set just
		// before, and btl 3600 puts the next bonus about an hour out, hence 58 to 61 minutes.
		Game.Boot(true, "{\"askForConfig\":{\"askForConfig\":{\"evalOneTime\":\"e30=\",\"resetPlayerNow\":1,\"log\":2,\"errorlog\":1,\"reportQuery\":true,\"isAppAdmn\":true,\"isDebug\":true,"
			+ "\"nochat\":true,\"noalias\":true,\"isBonusReady\":true,\"isNewPlayer\":true,\"btl\":3600,\"lbd\":\"B7\"}}}");
		Assert.True(Game.RunUntil(() => SESSION.isGameConfigReceived, 2));
		Assert.Equal(0, SESSION.sm.GetStars());
		Assert.Equal(2, SESSION.logSignificance);
		Assert.Equal(1, SESSION.errorlogSignificance);
		Assert.True(SESSION.isQueryReporting && SESSION.isAdmin && SESSION.isDebug && SESSION.nochat && SESSION.noalias && SESSION.isBonusReady && SESSION.isNewPlayer);
		Assert.InRange((SESSION.sm.GetNextBonusDate() - DateTime.Now).TotalMinutes, 58, 61);
		Assert.Equal("B7", SESSION.bonusCode);
		// a reset forgets the floats read before it too
		SESSION.sm.SetAcid(50);
		Assert.Equal(50f, SESSION.sm.GetAcid());
		StorageManager.GetInstance().removeAllPlayerStorage();
		Assert.Equal(0f, SESSION.sm.GetAcid());
	}

	[Fact]
	public void PurchasedItemsComeOnlyFromTheStoreOnceLoggedIn() {
		// a replies file naming purchased items credits nothing: only the store (the test's call) does
		Game.Boot(false, "{\"askForConfig\":{\"askForConfig\":{},\"kongregatePurchasedItems\":[{\"identifier\":\"com.spiderbites.acid100\",\"id\":\"7\"}]}}");
		// Two items are queued at the store: mass 100 with id 5 and acid 200 with id 6.
		BackboneServer.QueuePurchasedItem("com.spiderbites.mass100", "5");
		BackboneServer.QueuePurchasedItem("com.spiderbites.acid200", "6");
		SESSION.vi.UpdateStars(1);
		Game.Run(1.5f);
		// Before login nothing is credited and no use action is sent.
		Assert.Equal(0f, SESSION.sm.GetExtraMass());
		Assert.Equal(0, Sent("kongregateUsePurchasedItems"));
		Login();
		Assert.True(Game.RunUntil(() => Sent("kongregateUsePurchasedItems") > 0, 2));
		Assert.True(Game.RunUntil(() => Game.Look().Contains("bonusReceived"), 2));
		Game.Run(1);
		Assert.Equal(100f, SESSION.sm.GetExtraMass());
		Assert.Equal(200f, SESSION.sm.GetAcid());
		Assert.Equal(1, Sent("kongregateUsePurchasedItems"));
		string data = Data("kongregateUsePurchasedItems");
		// A single use action sends both ids in queue order, together with the player's uid; item
		// 7 from the replies file is not credited.
		Assert.Contains("[{\"id\":\"5\"},{\"id\":\"6\"}]", data);
		Assert.Contains(SESSION.uid, data);
	}

	[Fact]
	public void BonusLinkAddsMassOnceForTheStoredBonus() {
		Game.Boot();
		// The stored id matches the link's bonus parameter. The first boot credits
		// defaultMassForNotif, and a second boot with the same link adds nothing more.
		SESSION.sm.SetBonusId("B42");
		Environment.SetEnvironmentVariable("SPIDERBITES_URL", "https://apps.facebook.com/spiderbites/?bonus=B42");
		try {
			Game.Boot(true);
			Game.Run(1);
			Assert.Equal(App.param.defaultMassForNotif, SESSION.sm.GetExtraMass());
			Assert.True(Game.RunUntil(() => Game.Look().Contains("bonusReceived"), 3));
			Game.Boot(true); // the same link again
			Game.Run(1);
			Assert.Equal(App.param.defaultMassForNotif, SESSION.sm.GetExtraMass());
		} finally {
			Environment.SetEnvironmentVariable("SPIDERBITES_URL", null);
		}
	}

	[Fact]
	public void EncryptThenDecryptGivesTheTextBack() {
		Game.Boot();
		BackboneService bs = SESSION.backboneService;
		// The text holds JSON and non-ASCII letters. The sealed form must hide it, use only
		// letters, digits, _ and -, and decrypt back unchanged with the same key but not with
		// another.
		string text = "{\"shareDialogClicked\":{\"id\":\"163\",\"mass\":\"40\"}} ünïcode";
		string sealed_ = bs.EncryptResponse(text);
		Assert.DoesNotContain("mass", sealed_);
		Assert.Matches("^[A-Za-z0-9_-]+$", sealed_);
		Assert.Equal(text, bs.DecryptResponse(sealed_));
		App.param.backboneKey = "another key";
		Assert.NotEqual(text, bs.DecryptResponse(sealed_));
	}
}
