/*
 * Drives the end-of-match panel. ShowPanel resets every label and fills in team scores from the
 * "t0" and "t1" entries. UpdateTableRecords then builds one plate per record for each team, and
 * the award and personal-data methods fill in results as they arrive. Plates call back into
 * playerLikedPlayer when a like is pressed, and each like is announced in the chat room and sent
 * by RPC to all clients. On the master client, a coroutine also makes a randomly chosen bot hand
 * out up to three likes after short random delays.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Facebook.MiniJSON;
using ExitGames.Client.Photon;
using UnityEngine;
using UnityEngine.UI;

public class MatchOverPanelManager : MonoBehaviour {

	public GameObject playAgainButton;
	public GameObject jumpingArrows;
	public Toggle selectGameKingToggle;
	public MatchChatRoom matchChatRoom;
	public Transform leaderboard0;
	public Transform leaderboard1;

	public SpiderSign[] spiders;
	public Text[] teamWon;
	public Text[] teamLose;
	public Text team0Score;
	public Text team1Score;

	public SpiderSign personalSpider;
	public Text personalScore;
	public Text personalAlias;
	public Text personalMass;
	public Text personalAcid;
	public Text pesonalWaiting;
	public Text pesonalNone;

	public GameObject team0award;
	public GameObject team1award;
	public Text team0AwardTitle;
	public Text team1AwardTitle;
	public Text team0MassAward;
	public Text team1MassAward;
	public Text team0AcidAward;
	public Text team1AcidAward;

	public GameObject recordPlatePrefab;

	/// <summary>
	/// Counts likes the local player has sent since ShowPanel. After the third one, every like
	/// button is hidden.
	/// </summary>
	private int countLiked = 0;

	/// <summary>
	/// Index 0 holds team 0's records and index 1 holds team 1's. UpdateTableRecords replaces each
	/// list with the caller's list, and getRecordByIndex reads from it.
	/// </summary>
	private List<MassMatchResultRecord>[] leadRecords = new List<MassMatchResultRecord>[]{
					new List<MassMatchResultRecord>(), 
					new List<MassMatchResultRecord>()
				};
	// Use this for initialization
	void Start () {
	
	}
	
	/// <summary>
	/// Puts the panel into its waiting state before results arrive: awards are blank, both
	/// leaderboards are emptied, and the continue button stays hidden until ShowPlayerAward or
	/// ShowPlayerNoneAward runs. The "t0" and "t1" entries must be boxed ints, or the casts throw.
	/// </summary>
	public void ShowPanel (Dictionary<string, object> matchData) {
		gameObject.SetActive(true);
		team0award.SetActive(true);
		team1award.SetActive(true);
		team0MassAward.text = String.Empty;
		team1MassAward.text = String.Empty;
		team0AcidAward.text = String.Empty;
		team1AcidAward.text = String.Empty;
		team0AwardTitle.gameObject.SetActive(false);
		team1AwardTitle.gameObject.SetActive(false);
		showButtons(false);
		jumpingArrows.SetActive(true);
		personalMass.gameObject.SetActive(false);
		personalAcid.gameObject.SetActive(false);
		pesonalNone.gameObject.SetActive(false);
		pesonalWaiting.gameObject.SetActive(true);
		selectGameKingToggle.isOn = false;

		GameUtils.DestroyChildren(leaderboard0);
		GameUtils.DestroyChildren(leaderboard1);

		int team0score = (int) matchData["t0"];
		int team1score = (int) matchData["t1"];

		spiders[0].colorSpider(App.param.teamColor[0]);
		spiders[1].colorSpider(App.param.teamColor[1]);

		// A tie such as 5 to 5 marks both teams as winners and neither as loser.
		teamWon[0].gameObject.SetActive(team0score >= team1score);
		teamWon[1].gameObject.SetActive(team1score >= team0score);
		teamLose[0].gameObject.SetActive(team1score > team0score);
		teamLose[1].gameObject.SetActive(team0score > team1score);
		team0Score.text = team0score.ToString("n0") + " :";
		team1Score.text = team1score.ToString("n0");
		countLiked = 0;
		matchChatRoom.cleanUpChatRoom();
		// Only the master client posts the like instruction, passing a random value between 1 and
		// 2 as the last argument.
		if (PhotonNetwork.isMasterClient) {
			matchChatRoom.SendSystemMessage(App.text("like_instruction"), "0", 
						String.Empty, UnityEngine.Random.Range(1f, 2f));
		}
	}
	/// <summary>
	/// Shows one team's best mass and acid awards. The acid line is hidden only when maxAcid is
	/// exactly 0.
	/// </summary>
	public void ShowMaxTeamAward(int teamId, int maxMass, int maxAcid) {
		GameObject award = teamId == 0 ? team0award : team1award;
		Text title = teamId == 0 ? team0AwardTitle: team1AwardTitle;
		title.gameObject.SetActive(true);
		Text massLabel = teamId == 0 ? team0MassAward : team1MassAward;
		Text acidLabel = teamId == 0 ? team0AcidAward : team1AcidAward;
		massLabel.text = App.text("mass_award", "num", maxMass.ToString("n0"));
		acidLabel.gameObject.SetActive(true);
		if(maxAcid != 0) { 
			acidLabel.text = App.text("acid_award", "num", maxAcid.ToString("n0")) + " " + App.text("plus_star");
		}
		else { 
			acidLabel.gameObject.SetActive(false);
		}
		award.SetActive(true);
	}

	/// <summary>
	/// Shows the local player's earned mass, plus acid only when it is positive, replaces the
	/// waiting text and starts the delayed continue button. A win also triggers PublishAction, and
	/// on the master client the bot-like coroutine starts.
	/// </summary>
	public void ShowPlayerAward(bool isWin, int earnedMass, int earnedAcid) {
		personalMass.gameObject.SetActive(true);
		personalAcid.gameObject.SetActive(true);
		personalMass.text = App.text("mass_award", "num", earnedMass.ToString("n0"));
		if(earnedAcid > 0) { 
			personalAcid.text = App.text("acid_award", "num", earnedAcid.ToString("n0")) + " " + App.text("plus_star");
		}
		else { 
			personalAcid.gameObject.SetActive(false);
		}
		pesonalWaiting.gameObject.SetActive(false);

		if (isWin) {
			SESSION.matchManager.PublishAction();
		}
		showButtons();
		if (PhotonNetwork.isMasterClient) {
			StartCoroutine(addBotLikes());
		}
	}
	private IEnumerator addBotLikes() {
		// The author is the botNum-th non-player record (0 to 5) of a random team. If that team
		// has fewer bots, authorRec is null and no likes are sent.
		int authorTeam = UnityEngine.Random.Range(0, 2);
		int botNum = UnityEngine.Random.Range(0, 6);
		List<Vector2> winners = new List<Vector2>();
		winners.Add(new Vector2(authorTeam, botNum));
		MassMatchResultRecord authorRec = getRecordByIndex(authorTeam, botNum, true);
		if (authorRec != null) {
			// Stores the author by its real list index, which is the same indexing the random
			// picks use. This lets the Contains check below keep the author from liking itself.
			winners[0] = new Vector2(authorTeam, leadRecords[authorTeam].IndexOf(authorRec));
			// The counter is checked before it is decremented, from 20 down to -1, so the search
			// stops after at most 22 tries when few distinct slots exist.
			int maxAttepts = 20;
			while (winners.Count < 4) {
				// Candidates come from team 0 or 1 and list index 0 to 4, because the integer
				// Range excludes its upper bound.
				Vector2 vec = new Vector2(UnityEngine.Random.Range(0, 2),
						UnityEngine.Random.Range(0, 5));
				if (!winners.Contains(vec)) {
					winners.Add(vec);
				}
				if (maxAttepts-- < 0) {
					break;
				}
			}
			// Sends the three picked likes one at a time, each after a wait of 1 to 3 seconds. A
			// slot past the end of a team's list returns null and is skipped.
			for (int i = 1; i < 4; ++ i) {
				yield return new WaitForSeconds(UnityEngine.Random.Range(1f, 3f));
				MassMatchResultRecord rec = getRecordByIndex(Mathf.RoundToInt(winners[i].x), Mathf.RoundToInt(winners[i].y));
				if (rec != null) { 
					playerLikedPlayer(rec, authorRec.alias);
				}
			}
		}
		yield return null;
	}

	/// <summary>
	/// Walks the team's list, counting num down, and returns the record where num drops below zero.
	/// With botOnly set, only non-player records are counted, so num 2 returns the third bot.
	/// Without it, the result is leadRecords[teamId][num], or null when num is past the end.
	/// </summary>
	private MassMatchResultRecord getRecordByIndex(int teamId, int num, bool botOnly = false) {
		MassMatchResultRecord rec = null;
		foreach (MassMatchResultRecord r in leadRecords[teamId]){
			if (!r.isPlayer || !botOnly) {
				--num;
			}
			if (num < 0) {
				rec = r;
				break;
			}
		}
		return rec;
	}

	/// <summary>
	/// Used when the local player has no award: swaps the waiting text for the none text and starts
	/// the delayed continue button.
	/// </summary>
	public void ShowPlayerNoneAward() {
		pesonalWaiting.gameObject.SetActive(false);
		pesonalNone.gameObject.SetActive(true);
		showButtons();
	}

	/// <summary>
	/// A negative teamId hides the spider; any other value indexes App.param.teamColor.
	/// </summary>
	public void ShowPersonalData(string alias, int teamId, int score) {
		personalAlias.text = alias;
		personalScore.text = score.ToString("n0");
		if (teamId > -1) {
			personalSpider.gameObject.SetActive(true);
			personalSpider.colorSpider(App.param.teamColor[teamId]);
		}
		else {
			personalSpider.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// True shows the play-again button after a 2-second delay and then stops the arrows. False
	/// hides the button at once.
	/// </summary>
	private void showButtons(bool flag = true) {
		if (flag) {
			StartCoroutine(turnOnContinueButton());
		}
		else {
			playAgainButton.SetActive(false);
		}
	}
	private IEnumerator turnOnContinueButton() {
		yield return new WaitForSeconds(2);
		playAgainButton.SetActive(true);
		jumpingArrows.SetActive(false);
	}

	/// <summary>
	/// A tid of "0" skips the RPC, so such records get only the chat message. Only likes whose
	/// sender alias equals the local alias count toward countLiked. Once it passes 2, every like
	/// button on both boards is hidden.
	/// </summary>
	public void playerLikedPlayer(MassMatchResultRecord rec, string senderAlias) {
		if (rec.tid != "0") {
			GetComponent<PhotonView>().RPC("receiveLike", PhotonTargets.All, rec.tid);
		}
		string likedMessage = App.text("player_like_player", new Dictionary<string, string>{{"sender", senderAlias},
																							{"receiver", rec.alias}});
		matchChatRoom.SendSystemMessage(likedMessage, rec.tid, String.Empty, 0f);
		if (senderAlias == SESSION.alias) {
			countLiked++;
		}
		if (countLiked > 2) {
			hideUnlikedSign();
		}
	}

	/// <summary>
	/// Runs on every client, but only the client whose temp id matches the liked record's tid adds
	/// one like.
	/// </summary>
	[PunRPC]
	private void receiveLike(string tid) {
		if (tid == SESSION.sm.GetTempId()) {
			SESSION.vi.UpdateLikes(1);
		}
	}

	/// <summary>
	/// Walks the direct children of both leaderboards and skips any child without a plate
	/// component.
	/// </summary>
	private void hideUnlikedSign() {
		foreach (Transform rt in leaderboard0) {
			MatchResultRecordPlate recPlate = rt.GetComponent<MatchResultRecordPlate>();
			if (recPlate != null) {
				recPlate.hideLikeButton();
			}
		}
		foreach (Transform rt in leaderboard1) {
			MatchResultRecordPlate recPlate = rt.GetComponent<MatchResultRecordPlate>();
			if (recPlate != null) {
				recPlate.hideLikeButton();
			}
		}
	}
	/// <summary>
	/// Stores the given list itself, not a copy, for later getRecordByIndex lookups. It then
	/// rebuilds that team's board with one plate per record, in list order.
	/// </summary>
	public void UpdateTableRecords(List<MassMatchResultRecord> records, int teamId) {
		leadRecords[teamId] = records;
		Transform lea = teamId == 0 ? leaderboard0 : leaderboard1;
		GameUtils.DestroyChildren(lea);
		foreach (MassMatchResultRecord rec in records) {
			GameObject recordPlate = (GameObject) Instantiate(recordPlatePrefab);
			recordPlate.SetActive(true);
			recordPlate.GetComponent<MatchResultRecordPlate>().SetUpData(this, rec);
			recordPlate.transform.SetParent(lea);
		}
		lea.GetComponent<RectTransform>().anchoredPosition = (Vector2)lea.parent.GetComponent<ScrollRect>().transform.InverseTransformPoint(lea.position)
	                            												- (Vector2)lea.parent.GetComponent<ScrollRect>().transform.InverseTransformPoint(lea.position);
	}
}
