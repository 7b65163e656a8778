/*
 * Plays mass matches and the long run, from game kind selection to the match-over panel. The tests
 * check teams, scores, the world squeeze, awards, chat, likes, play-again paths and reconnection.
 * Play boots the game, sets the match to 60 s and a larger factor of 1000, picks the kind and
 * calls Start. Eat lowers the factor to 1.25 for one meal only, against a bot from the other team.
 * Scores are read from the match data under t0 and t1 and from the console view. Send adds
 * leaderboard rows as non-player records before RunToAwards ends the clock.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

// Mass match and long run (issue 8). Matches last 60 s of wall clock unless a test ends them (Game.MatchTimeLeft).
public class MatchTests {
	// a new user: game kind, alias, Start, the dialogs, the spider
	static Player Play(string kind) {
		// The larger factor of 1000 is set after Boot, so it holds from this start on.
		Game.Boot();
		App.param.massMatchDuration = 60;
		App.param.largerFactor = 1000; // no insect eats another unless a test makes it
		// Turns the wanted kind on, then leaves the kind menu.
		Game.Do("toggle GameKindSelect/" + kind + " on", "click GameKindSelect/Next");
		return Start();
	}

	static Player Start() {
		// Start waits up to 5 s for both the main menu and the joined room, then enters the alias
		// Tester.
		Assert.True(Game.RunUntil(() => Game.ShownMenus().Contains("MainMenu") && SESSION.photonManager.Status == connectionStatus.JoinedRoom, 5));
		Game.Do("type MainMenu/Alias Tester", "click MainMenu/Start");
		Assert.True(Game.RunUntil(() => {
			// Each frame, clicks Next on every mission or help dialog shown, for up to the default
			// 10 s, until a player exists.
			foreach (string m in Game.ShownMenus()) if (m == "MissionDialog" || m == "HelpDialog") Game.Do("click " + m + "/Next");
			return SESSION.gameManager.player != null;
		}));
		return SESSION.gameManager.player;
	}

	// the eater eats a bot of the other team with that mass
	static void Eat(Item eater, float mass) {
		// Picks the last bot found other than the eater, so at least one such bot must exist. It
		// moves that bot to the other team.
		BotManager v = null;
		foreach (BotManager b in UnityEngine.Object.FindObjectsOfType<BotManager>()) if (b != eater) v = b;
		v.SetTeamId(1 - eater.GetTeamId());
		v.SetMass(mass);
		// At 1.25, a player of 10 eats a bot of 3, since 10 ≥ 3.75. The factor returns to 1000
		// once the bot is gone, so nothing else is eaten.
		App.param.largerFactor = 1.25f;
		v.transform.position = eater.transform.position;
		Assert.True(Game.RunUntil(() => v == null, 2));
		App.param.largerFactor = 1000;
	}

	/// <summary>
	/// The console view marks hidden paths with "(not shown)".
	/// </summary>
	static bool Shown(string path) { return !Game.Look(path).Contains("(not shown)"); }

	/// <summary>
	/// Casts the match data's t0 or t1 value to int.
	/// </summary>
	static int Team(int t) { return (int)SESSION.matchManager.getMatchData()["t" + t]; }

	static void RunToAwards() {
		// Zero time left ends the match by the wall clock. It then waits for the match to be over
		// and for the PlayAgain button.
		Game.MatchTimeLeft(0);
		Assert.True(Game.RunUntil(() => SESSION.matchManager.isMatchOver, 10));
		Assert.True(Game.RunUntil(() => Shown("MatchOverPanel/PlayAgain"), 10));
	}

	static void Send(string alias, int team, int score) {
		// A non-player record on the Dummy network. The existing comment below notes that two rows
		// with one alias merge.
		UnityEngine.Object.FindObjectOfType<MatchProfile>().sendResultRecord(new Dictionary<string, object> {
			{"isPlayer", false}, {"network", NetworkServiceType.Dummy}, {"addMe", false}, {"uid", "0"}, {"tid", "0"},
			{"teamId", team}, {"alias", alias}, {"score", score}});
	}

	[Fact]
	public void MassMatchFromJoinToAwards() {
		Player p = Play("massMatch");
		Assert.Equal(0, p.GetTeamId());
		Assert.True(Game.RunUntil(() => SESSION.gameManager.CountBotsByTeam(0) > 0 && SESSION.gameManager.CountBotsByTeam(1) > 0
			&& Shown("ScorePanel"), 5));
		// The counter shows 1:00 or 0:50 to 0:59.
		Assert.Matches("\"(1:00|0:5[0-9])\"", Game.Look("ScorePanel/counterDown"));
		// Eating a 3 bot puts 3 into team 0's score and onto its panel.
		Eat(p, 3);
		Assert.Equal(3, Team(0));
		Assert.Contains("\"3\"", Game.Look("ScorePanel/team0Score"));
		float half = App.param.massMatchWorldWidth / 2;
		// With 30 s left, World.maxX drops below half the match width within 5 s.
		Game.MatchTimeLeft(30);
		Assert.True(Game.RunUntil(() => World.maxX < half, 5));

		// Stored values before the awards, to compare with after.
		float storeMass = SESSION.sm.GetExtraMass(), storeAcid = SESSION.sm.GetAcid();
		int stars = SESSION.sm.GetStars();
		Game.MatchTimeLeft(0);
		Assert.True(Game.RunUntil(() => SESSION.matchManager.isMatchOver, 10));
		// two rows of one bot merge; the player (3) beats itself, Widow (1+1) and Silky (1): 3 of 4 rows
		Send("Widow", 0, 1); Send("Widow", 0, 1); Send("Silky", 0, 1); Send("Bugsy", 0, 50); Send("Nibbles", 1, 7);
		RunToAwards();
		// The end state squeezes the world to half the width × finalWorldSqueeze / 100 and removes
		// every split part.
		Assert.Equal(half * App.param.finalWorldSqueeze / 100, World.maxX, 1);
		Assert.Empty(UnityEngine.Object.FindObjectsOfType<SupremeAmeba>());
		string over = Game.Look("MatchOverPanel");
		Assert.Contains("team0Won", over);
		Assert.Contains("team1Lost", over);
		Assert.DoesNotContain("team1Won", over);
		// Splitting on "RecordPlate" and subtracting one counts its occurrences: 4 rows.
		Assert.Equal(4, Game.Look("MatchOverPanel/board0").Split("RecordPlate").Length - 1);
		Assert.Matches("\"Bugsy\"\\s+score[^\n]*\"50\"[^$]*\"Tester\"\\s+score[^\n]*\"3\"[^$]*\"Widow\"\\s+score[^\n]*\"2\"[^$]*\"Silky\"", over);
		Assert.Matches("\"Nibbles\"\\s+score[^\n]*\"7\"", Game.Look("MatchOverPanel/board1"));
		int win = App.param.massMatchMassForWinnerFactor, acid = App.param.massMatchAcidForWinnerFactor;
		// Team 0 has 4 rows, so its mass award is 4 × win. Its acid goes to the top half, 2 rows:
		// Bugsy at the top gets 2 × acid, the player 1 × acid. The player's mass is 3 × win for
		// the 3 rows it beats.
		Assert.Contains("team0MassAward (0, 0) scale (1, 1) \"+" + 4 * win + " mass\"", over);
		Assert.Contains("team0AcidAward (0, 0) scale (1, 1) \"+" + 2 * acid + " acid +1 star\"", over);
		Assert.Contains("team1MassAward (0, 0) scale (1, 1) \"+" + App.param.massMatchMassForLoserFactor + " mass\"", over);
		Assert.Contains("personalMass (0, 0) scale (1, 1) \"+" + 3 * win + " mass\"", over);
		Assert.Contains("personalAcid (0, 0) scale (1, 1) \"+" + acid + " acid +1 star\"", over);
		// The store grows by the personal awards and one star.
		Assert.Equal(storeMass + 3 * win, SESSION.sm.GetExtraMass());
		Assert.Equal(storeAcid + acid, SESSION.sm.GetAcid());
		Assert.Equal(stars + 1, SESSION.sm.GetStars());
		Assert.Contains("Press the heart to like a player", Game.Look("MatchOverPanel/Chat"));

		// chat: typed text and Return
		Game.Do("gui hello all");
		Game.Run(0.1f);
		Game.Do("key Return");
		Game.Run(0.1f);
		Assert.Contains("\"Tester: hello all\"", Game.Look("MatchOverPanel/Chat"));
		Game.Do("gui bye", "click Send"); // the OnGUI button, not the hidden DailyBonus/Send
		Game.Run(0.1f);
		Assert.Contains("\"Tester: bye\"", Game.Look("MatchOverPanel/Chat"));
		// likes: another client likes the player; the player likes three rows, then the buttons hide
		int likes = SESSION.sm.GetLikes();
		// A receiveLike RPC carrying the player's temp id adds one like.
		UnityEngine.Object.FindObjectOfType<MatchOverPanelManager>().GetComponent<PhotonView>().RPC("receiveLike", PhotonTargets.All, SESSION.sm.GetTempId());
		Assert.Equal(likes + 1, SESSION.sm.GetLikes());
		Game.Do("click MatchOverPanel/board1/leaderboard1/RecordPlate(Clone)/likeButton");
		Assert.Contains("\"Tester likes Nibbles\"", Game.Look("MatchOverPanel/Chat"));
		// Clicks every like button still shown on board 0, after which no likeButton is left on
		// the panel.
		foreach (MatchResultRecordPlate r in GameObject.Find("leaderboard0").GetComponentsInChildren<MatchResultRecordPlate>())
			if (r.likeButton.gameObject.activeSelf) r.likeButton.onClick.Invoke();
		Assert.DoesNotContain("likeButton", Game.Look("MatchOverPanel"));
		// a bot's like for another player is that player's message only; one for the player shows here
		MatchOverPanelManager panel = UnityEngine.Object.FindObjectOfType<MatchOverPanelManager>();
		panel.playerLikedPlayer(new MassMatchResultRecord { isPlayer = true, tid = "77", alias = "Rex" }, "Widow");
		panel.playerLikedPlayer(new MassMatchResultRecord { isPlayer = true, tid = SESSION.sm.GetTempId(), alias = "Tester" }, "Silky");
		Assert.DoesNotContain("Widow likes Rex", Game.Look("MatchOverPanel/Chat"));
		Assert.Contains("\"Silky likes Tester\"", Game.Look("MatchOverPanel/Chat"));

		// play again with "select game" on and no ad to show
		Environment.SetEnvironmentVariable("SPIDERBITES_ADS_NOFILL", "1");
		Game.Do("toggle MatchOverPanel/selectGameKind on", "click MatchOverPanel/PlayAgain");
		Game.Run(0.5f);
		Assert.Contains("GameKindSelect", Game.ShownMenus());
		Assert.False(Shown("MatchOverPanel"));
	}

	[Fact]
	public void TopOfTheWinningTeamGetsTheAnnouncedMaxAcid() {
		Player p = Play("massMatch");
		Assert.True(Game.RunUntil(() => UnityEngine.Object.FindObjectsOfType<BotManager>().Length > 1, 5));
		Eat(p, 3);
		Game.MatchTimeLeft(0);
		Assert.True(Game.RunUntil(() => SESSION.matchManager.isMatchOver, 10));
		// five rows, half of them (3) win acid: the top gets the team's max, 3 x the factor
		Send("Bugsy", 0, 2); Send("Nibbles", 0, 2); Send("Widow", 0, 1); Send("Silky", 0, 1);
		RunToAwards();
		string over = Game.Look("MatchOverPanel");
		int acid = App.param.massMatchAcidForWinnerFactor;
		// With the player's row, team 0 has 5.
		Assert.Equal(5, Game.Look("MatchOverPanel/board0").Split("RecordPlate").Length - 1);
		Assert.Contains("team0AcidAward (0, 0) scale (1, 1) \"+" + 3 * acid + " acid +1 star\"", over);
		Assert.Contains("personalAcid (0, 0) scale (1, 1) \"+" + 3 * acid + " acid +1 star\"", over);
	}

	[Fact]
	public void NoAwardThenPlayAgainThroughTheAdIntoALostMatch() {
		Play("massMatch");
		float storeMass = SESSION.sm.GetExtraMass();
		RunToAwards();
		Assert.Contains("\"No award this time\"", Game.Look("MatchOverPanel"));
		Assert.DoesNotContain("team1AcidAward", Game.Look("MatchOverPanel")); // team 1 has no rows: no acid
		Assert.DoesNotContain("personalMass", Game.Look("MatchOverPanel"));
		Assert.Equal(storeMass, SESSION.sm.GetExtraMass());

		// Without the no-fill variable, PlayAgain shows EarnByWatchDialog. Turning its toggle off
		// and pressing Next leads to a new start.
		Game.Do("click MatchOverPanel/PlayAgain");
		Assert.True(Game.RunUntil(() => Shown("EarnByWatchDialog/Next"), 2));
		Game.Do("toggle EarnByWatchDialog/toggle off", "click EarnByWatchDialog/Next");
		Player p = Start();
		Assert.False(SESSION.matchManager.isMatchOver);
		Assert.True(Game.RunUntil(() => UnityEngine.Object.FindObjectsOfType<BotManager>().Length > 2, 5));
		Eat(p, 3);
		BotManager eater = null;
		// The last bot found joins team 1 at 100 and eats a 20 bot, since 100 ≥ 25: the teams read
		// 3 and 20.
		foreach (BotManager b in UnityEngine.Object.FindObjectsOfType<BotManager>()) eater = b;
		eater.SetTeamId(1);
		eater.SetMass(100);
		Eat(eater, 20);
		Assert.Equal(3, Team(0));
		Assert.Equal(20, Team(1));
		Send("Nibbles", 1, 7); // a row for team 1, which wins acid this time
		RunToAwards();
		string over = Game.Look("MatchOverPanel");
		Assert.Contains("team0Lost", over);
		Assert.Contains("team1Won", over);
		Assert.Contains("team1AcidAward (0, 0) scale (1, 1) \"+" + App.param.massMatchAcidForWinnerFactor + " acid +1 star\"", over);
		// On the losing side the player gets the loser's mass factor and no acid.
		Assert.Contains("personalMass (0, 0) scale (1, 1) \"+" + App.param.massMatchMassForLoserFactor + " mass\"", over);
		Assert.DoesNotContain("personalAcid", over);
		Assert.Equal(storeMass + App.param.massMatchMassForLoserFactor, SESSION.sm.GetExtraMass());
	}

	[Fact]
	public void PlayerJoinsTheSmallerTeam() {
		Game.Boot();
		Game.Do("toggle GameKindSelect/massMatch on", "click GameKindSelect/Next");
		Assert.True(Game.RunUntil(() => SESSION.photonManager.Status == connectionStatus.JoinedRoom, 5));
		// another client's spider on team 0
		GameObject other = UnityEngine.Object.Instantiate((GameObject)Resources.Load(SESSION.gameManager.playerPrefab.name));
		PhotonView view = other.GetComponent<PhotonView>() ?? other.AddComponent<PhotonView>();
		view.ownerId = 7;
		view.viewID = 7001;
		other.GetComponent<Player>().SetTeamId(0);
		Game.Run(0.1f);
		Assert.Equal(1, SESSION.gameManager.CountPlayersByTeam(0));
		Assert.Equal(1, Start().GetTeamId());
	}

	[Fact]
	public void LongRunNeverEnds() {
		Player p = Play("longGame");
		Assert.True(Game.RunUntil(() => UnityEngine.Object.FindObjectsOfType<BotManager>().Length > 0, 5));
		Eat(p, 3);
		// A long run keeps no match data. After 20 s it has not ended, shows no panels, and the
		// player lives.
		Assert.Empty(SESSION.matchManager.getMatchData());
		Game.Run(20);
		Assert.False(SESSION.matchManager.isMatchOver);
		Assert.False(Shown("ScorePanel"));
		Assert.False(Shown("MatchOverPanel"));
		Assert.True(p != null);
	}

	[Fact]
	public void ExitGateOnlyWhereTheGameHasAMissionExit() {
		Player p = Play("massMatch");
		Vector3 gate = GameObject.Find("ExitGate").transform.position;
		float storeMass = SESSION.sm.GetExtraMass();
		// Returning false holds the player on the gate for the whole 3 s. In a mass match the gate
		// shows no panel and stores nothing.
		Game.RunUntil(() => { p.transform.position = gate; return false; }, 3);
		Assert.False(Shown("ExitGate/panel"));
		Assert.True(p != null);
		Assert.Equal(storeMass, SESSION.sm.GetExtraMass());
		// play again into the long run: the gate is back and takes the player out
		RunToAwards();
		Environment.SetEnvironmentVariable("SPIDERBITES_ADS_NOFILL", "1");
		Game.Do("toggle MatchOverPanel/selectGameKind on", "click MatchOverPanel/PlayAgain");
		Game.Run(0.5f);
		Game.Do("toggle GameKindSelect/longGame on", "click GameKindSelect/Next");
		p = Start();
		// In the long run, a 300 player on the gate leaves the game, and the store grows by
		// calcMassToExit(300).
		p.SetMass(300);
		storeMass = SESSION.sm.GetExtraMass();
		Assert.True(Game.RunUntil(() => { if (p != null) p.transform.position = gate; return SESSION.gameManager.player == null; }, 5));
		Assert.True(Shown("ExitGate/panel"));
		Assert.Equal(storeMass + GameUtils.calcMassToExit(300), SESSION.sm.GetExtraMass());
	}

	[Fact]
	public void ReconnectKeepsMassAcidAndGateDonations() {
		Game.Boot();
		// Stores the amebas1 mission and boots again on the same prefs file.
		SESSION.sm.SetCurrentMission(MissionType.amebas1);
		Game.Boot(true);
		// a long-run room that another client holds
		LocalRoomServer.AddRoom("shared", new ExitGames.Client.Photon.Hashtable { { "gameType", (int)GameKind.simpleLongRun }, { "timeLeft", 0 } }, 1);
		Game.Do("toggle GameKindSelect/longGame on", "click GameKindSelect/Next");
		Player p = Start();
		Assert.Equal("shared", PhotonNetwork.room.name);
		// Mass 300, acid 40, and a 50 donation under the current owner id, all to check after
		// reconnecting.
		p.SetMass(300);
		p.addAcidAmount(40, false);
		Gate gate = null;
		Assert.True(Game.RunUntil(() => (gate = UnityEngine.Object.FindObjectOfType<Gate>()) != null, 3));
		int oldId = p.GetOwnerId();
		gate.DonateRPC(oldId, "Tester", 50);
		Game.Run(1);
		float mass = p.GetMass();

		// After the disconnect, a new Player object must appear within 10 s in the same room.
		// There is no game over and no gameResult. Mass is at least as before, acid is 40, and the
		// donation moves to the new owner id.
		PhotonNetwork.Disconnect();
		Assert.True(Game.RunUntil(() => SESSION.gameManager.player != null && SESSION.gameManager.player != p, 10));
		p = SESSION.gameManager.player;
		Assert.Equal("shared", PhotonNetwork.room.name);
		Assert.DoesNotContain("MainMenu", Game.ShownMenus()); // no game over
		Assert.DoesNotContain("gameResult", Game.BackboneActions());
		Assert.True(p.GetMass() >= mass);
		Assert.Equal(40, p.getAcidAmount());
		Assert.True(Game.RunUntil(() => gate != null && gate.donors.ContainsKey(p.GetOwnerId()), 3));
		Assert.Equal(50, gate.donors[p.GetOwnerId()]);
		Assert.False(gate.donors.ContainsKey(oldId));
	}
}
