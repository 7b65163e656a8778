/*
 * Runs a two-team timed match in which each player and bot joins team 0 or 1, eat events add the
 * eaten mass to the team totals "t0" and "t1" in matchData, and the world shrinks as the countdown
 * runs down. Mass eaten locally is added to playerScore or to a per-bot total in botScore. On the
 * first matchIsOver after initMatch, one result record is sent for the local player and one for
 * each bot with a known team. receiveResultData sorts incoming records into score-ordered team
 * lists. The updateLeaderboard coroutine redraws those lists until they stop growing, then
 * computes the awards and later leaves the room. initMatch must run before any bot is assigned,
 * because it creates the team and score collections.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class MassMatchManager : MatchManager
{
    public GameObject scorePanel;
    public Text counterDown;
    public Text team0Score;
    public Text team1Score;
    public SpiderSign spider0;
    public SpiderSign spider1;

    /// <summary>
    /// Mass eaten by each bot alias in this match, keyed by alias and summed in confirmEatingLocal.
    /// </summary>
    private Dictionary<string, float> botScore;
    /// <summary>
    /// Two alias lists, index 0 and index 1, recording the team of every bot seen this match; a
    /// bot's membership decides which team it rejoins and which team its score is reported under.
    /// </summary>
    private List<List<string>> botTeam;
    /// <summary>
    /// Result records received from all clients for team 0 (finalTeam1 holds team 1), kept sorted
    /// by score from highest to lowest for the tables and the personal award rank.
    /// </summary>
    private List<MassMatchResultRecord> finalTeam0;
    private List<MassMatchResultRecord> finalTeam1;

    /// <summary>
    /// Set only by the first matchIsOver call and cleared by initMatch, so results are sent once
    /// per match.
    /// </summary>
    private bool _isMatchOver = false;

    /// <summary>
    /// Stays -1 until the local player is first placed on a team; after that the player keeps that
    /// team for the rest of the match.
    /// </summary>
    private int selectedTeamForPlayer = -1;
    /// <summary>
    /// The last countdown value written to the label; oneSecUpdate also scales the world from it
    /// and does nothing while it is still -1.
    /// </summary>
    private int prevTimeLeft = -1;

    // private preventers
    private int prevt0s = -1;
    /// <summary>
    /// Together with prevt0s, this holds the last team totals written to the labels, and -1 forces
    /// the first write.
    /// </summary>
    private int prevt1s = -1;

    public override GameKind gameKind
    {
        get{ return GameKind.massMatch; }
        protected set{ }
    }

    /// <summary>
    /// Tints the two spider signs with the configured team colours, then resets all match state.
    /// </summary>
    protected override void Start()
    {
        spider0.colorSpider(App.param.teamColor[0]);
        spider1.colorSpider(App.param.teamColor[1]);
        initMatch();
    }
    /// <summary>
    /// Checks every half second until the game manager reports at least one active item, and only
    /// then shows the score panel.
    /// </summary>
    IEnumerator turnOnScorePanel()
    {
        while (SESSION.gameManager.GetActiveItems().Count == 0)
        {
            yield return new WaitForSeconds(0.5f);
        }
        scorePanel.SetActive(true);
    }
    public override bool isMatchOver
    {
        get { return _isMatchOver; }
        protected set { }
    }
    public override bool needToShowChangeGameOnStart()
    {
        return false;
    }
    public override string StartGameTitle()
    {
        return App.text("join_buttle");
    }
    public override int getInitTimeLeft()
    {
        return App.param.massMatchDuration;
    }
    public override bool isHasMissionExit()
    {
        return false;
    }
    /// <summary>
    /// Accepts a room only when its gameType matches this mode and its advertised timeLeft is at
    /// least massMatchAllowToJoin. Both properties must be present and castable to int, as
    /// getInitGameKindPropeties writes them; isRoomReporter only turns off the log line.
    /// </summary>
    public override bool isRoomSuitable(RoomInfo room, bool isRoomReporter = false)
    {
        GameKind rgk = (GameKind)(int)room.customProperties["gameType"];
        int timeLeft = (int)room.customProperties["timeLeft"];
        bool result = true;
        if (rgk != gameKind)
        {
            result = false;
        }
        else if (timeLeft < App.param.massMatchAllowToJoin)
        {
            result = false;
        }

        if (!isRoomReporter)
            Debug.Log("Analyzing room. rgk " + rgk + ", timeLeft=" + timeLeft + ", myGK=" + gameKind + ", limitToJoin=" + App.param.massMatchAllowToJoin + ", finaly:" + result);


        return result;
    }

    public override ExitGames.Client.Photon.Hashtable getInitGameKindPropeties()
    {
        ExitGames.Client.Photon.Hashtable ht = base.getInitGameKindPropeties();
        // Indexer assignment replaces the base class's timeLeft of 0 with the full match duration.
        ht["gameType"] = gameKind;
        ht["timeLeft"] = getInitTimeLeft();
        return ht;
    }


    public override void oneSecUpdate()
    {

        if (prevTimeLeft > -1)
        {
            // Scales linearly from 100% at full time down to finalWorldSqueeze% at zero. For
            // example, with a squeeze of 40 and half the time left, 40 + 0.5 * 60 gives 70% of the
            // configured width and height.
            float worldSizePercent = App.param.finalWorldSqueeze + (prevTimeLeft / (float)getInitTimeLeft()) * (100 - App.param.finalWorldSqueeze);
            World.SetWorldSize(App.param.massMatchWorldWidth * worldSizePercent / 100, App.param.massMatchWorldHeight * worldSizePercent / 100);
        }

    }
    public override void initMatch()
    {
        // Cancels any turnOnScorePanel or updateLeaderboard still running from the previous match
        // before its state is replaced.
        StopAllCoroutines();
        World.SetWorldSize(App.param.massMatchWorldWidth, App.param.massMatchWorldHeight);
        playerScore = 0;
        // Clearing the team makes the next initMatchPlayer choose a team again.
        selectedTeamForPlayer = -1;
        scorePanel.SetActive(false);
        StartCoroutine("turnOnScorePanel");
        botScore = new Dictionary<string, float>();
        botTeam = new List<List<string>>() { new List<string>(), new List<string>() };
        finalTeam0 = new List<MassMatchResultRecord>();
        finalTeam1 = new List<MassMatchResultRecord>();
        _isMatchOver = false;


    }
    public override void initMatchData()
    {
        // Team totals and the countdown are stored as boxed ints; processEventData,
        // visializeMatchData and updateLeaderboard unbox them with (int) casts.
        matchData = new Dictionary<string, object>() { { "t0", 0 }, { "t1", 0 }, { "timeLeft", 0 } };
    }

    public override void initMatchPlayer(Player player)
    {
        if (selectedTeamForPlayer == -1)
        {
            int quantity0 = SESSION.gameManager.CountPlayersByTeam(0);
            int quantity1 = SESSION.gameManager.CountPlayersByTeam(1);
            // Puts the player on the team with fewer players, and ties go to team 0: 3 against 5
            // gives team 0, 4 against 4 gives team 0, 6 against 2 gives team 1.
            selectedTeamForPlayer = quantity0 <= quantity1 ? 0 : 1;
        }
        player.SetTeamId(selectedTeamForPlayer);
    }
    public override void initMatchBot(BotManager bot)
    {
        // A bot can arrive before matchData exists; creating it here keeps the "t0" and "t1" reads
        // below valid.
        if (matchData == null)
        {
            initMatchData();
        }
        // A returning alias goes back to its recorded team without any mass change.
        if (botTeam[0].Contains(bot.Alias))
        {
            bot.SetTeamId(0);
        }
        else if (botTeam[1].Contains(bot.Alias))
        {
            bot.SetTeamId(1);
        }
        else
        {
            int t0num = countBotsByTeam(0);
            int t1num = countBotsByTeam(1);
            int botNewTeam;
            // A new bot joins the team with fewer bots; on a tie, Random.Range(0, 2) returns 0 or
            // 1, because the int upper bound is excluded.
            if (t0num > t1num) botNewTeam = 1; else if (t1num > t0num) botNewTeam = 0; else botNewTeam = Random.Range(0, 2);
            int t0 = (int)matchData["t0"];
            int t1 = (int)matchData["t1"];
            // A bot joining the team that is behind on score gets triple mass, so 30 becomes 90.
            if ((botNewTeam == 0 && t0 < t1) || (botNewTeam == 1 && t1 < t0))
            {
                bot.SetMass(bot.GetMass() * 3);
            }
            bot.SetTeamId(botNewTeam);
            botTeam[botNewTeam].Add(bot.Alias);

            // Any mass above 100, including a tripled value, is replaced by a random int from 80
            // to 139. For example, 40 tripled to 120 is redrawn.
            if (bot.GetMass() > 100) bot.SetMass(Random.Range(80, 140));
        }
    }
    /// <summary>
    /// A bot registered from elsewhere whose alias is already recorded under the other team is
    /// eaten at once; otherwise its alias is added under the team it reports, without duplicates.
    /// </summary>
    public override void registerSlaveBot(BotManager bot)
    {
        int anotherTeam = bot.GetTeamId() == 0 ? 1 : 0;
        if (botTeam[anotherTeam].Contains(bot.Alias))
        {
            bot.EatMe(0, Vector3.zero, Vector3.zero, false);
        }
        else if (!botTeam[bot.GetTeamId()].Contains(bot.Alias))
        {
            botTeam[bot.GetTeamId()].Add(bot.Alias);
        }
    }

    public int countBotsByTeam(int teamId)
    {
        return botTeam[teamId].Count;
    }

    /// <summary>
    /// Adds an eat event's mass to the key "t" + teamId. For example, teamId 1 with mass 25 turns
    /// t1 from 100 into 125. Returns true only for eat events.
    /// </summary>
    public override bool processEventData(int matchEventType, Dictionary<string, object> edata, Dictionary<string, object> matchData)
    {
        if (matchEventType == (int)MatchEventType.eatEvent)
        {
            int teamId = (int)edata["teamId"];
            int mass = (int)edata["mass"];
            matchData["t" + teamId] = (int)matchData["t" + teamId] + mass;
            return true;
        }

        return false;
    }


    /// <summary>
    /// Credits the eaten mass to the local player or to the eating bot's alias; any other eater
    /// only leaves the blood spot. The broadcast goes out in every case.
    /// </summary>
    public override void confirmEatingLocal(Item big, Item small)
    {
        SESSION.gameManager.PutBloodSpot(small);

        float mass = small.GetMass();
        if (big is Player)
        {
            playerScore += mass;
        }
        else if (big is BotManager)
        {
            string name = ((BotManager)big).Alias;
            if (!botScore.ContainsKey(name))
            {
                botScore.Add(name, mass);
            }
            else
            {
                botScore[name] += mass;
            }
        }
        Messenger.Broadcast("playerScoreChanged");
    }
    public override void matchIsOver(MatchProfile matchProfile)
    {
        Debug.Log("^^^^^^^^^ Match is Over ^^^^^^^^^^^^");
        // Runs on every call, even when the match is already over.
        removeMatchLife();
        if (!_isMatchOver)
        {
            _isMatchOver = true;
            // Started before any record is sent, so it counts records from this client as well as
            // from others.
            StartCoroutine("updateLeaderboard");
            Dictionary<string, object> preparedToSend;
            // A player record is sent only if the local player was placed on a team this match.
            if (selectedTeamForPlayer > -1)
            {
                // uid stays "0" when no user is logged in; one platform flag sends the user name
                // instead of the user id.
                string uid = "0";
                if (SESSION.NetworkService.IsUserLoggedIn())
                {
                    if (SESSION.isKongregate)
                    {
                        uid = SESSION.NetworkService.getUserName();
                    }
                    else
                    {
                        uid = SESSION.NetworkService.getUserId();
                    }
                }
                preparedToSend = new Dictionary<string, object>
                    {
                        {"isPlayer", true},
                        {"network", SESSION.NetworkService.GetNetworkType()},
                        {"uid", uid },
                        {"tid",  SESSION.sm.GetTempId() },
                        {"addMe",  !SESSION.sm.IsDisableAddMe() },
                        {"teamId",selectedTeamForPlayer },
                        {"alias", SESSION.alias},
                        {"score", Mathf.RoundToInt(playerScore) },
                    };
                matchProfile.sendResultRecord(preparedToSend);
            }
            // A bot whose alias is in neither team list is skipped, because it has no team to
            // report.
            foreach (var bscore in botScore)
            {
                int botTeamId = -1;
                if (botTeam[0].Contains(bscore.Key))
                {
                    botTeamId = 0;
                }
                else if (botTeam[1].Contains(bscore.Key))
                {
                    botTeamId = 1;
                }
                else
                {
                    continue;
                }
                preparedToSend = new Dictionary<string, object>
                    {
                        {"isPlayer", false},
                        {"network", NetworkServiceType.Dummy },
                        {"addMe", false},
                        { "uid", "0"},
                        { "tid", "0"},
                        {"teamId",botTeamId },
                        {"alias", bscore.Key},
                        {"score", Mathf.RoundToInt(bscore.Value) },
                    };
                matchProfile.sendResultRecord(preparedToSend);

            }




            scorePanel.SetActive(false);
            matchOverPanel.ShowPanel(matchData);
            matchOverPanel.ShowPersonalData(SESSION.alias, selectedTeamForPlayer, Mathf.RoundToInt(playerScore));

            if (SESSION.gameManager.player != null)
            {
                SESSION.gameManager.player.EatMe(0, Vector3.zero, Vector3.zero, true);
            }
        }
    }

    /// <summary>
    /// Unpacks a record sent by matchIsOver on any client. tid and uid are optional and default to
    /// "0"; every other key must be present. Any teamId other than 0 goes into team 1's list, and
    /// the list is sorted again, highest score first, after each insert.
    /// </summary>
    public override void receiveResultData(Dictionary<string, object> receivedRecord)
    {


        bool isP = (bool)receivedRecord["isPlayer"];
        bool addMe = (bool)receivedRecord["addMe"];
        NetworkServiceType network = (NetworkServiceType)(int)receivedRecord["network"];
        string tid = receivedRecord.ContainsKey("tid") ? receivedRecord["tid"].ToString() : "0";
        string userId = receivedRecord.ContainsKey("uid") ? receivedRecord["uid"].ToString() : "0";
        string al = receivedRecord["alias"].ToString();
        int teamId = (int)receivedRecord["teamId"];
        int score = (int)receivedRecord["score"];
        MassMatchResultRecord record = new MassMatchResultRecord() { isPlayer = isP, isAddMe = addMe, uid = userId, tid = tid, alias = al, teamId = teamId, score = score };

        List<MassMatchResultRecord> teamRecords = teamId == 0 ? finalTeam0 : finalTeam1;
        updateOrCreateRecord(teamRecords, record);
        teamRecords.Sort(delegate (MassMatchResultRecord a, MassMatchResultRecord b)
        {
            return b.score.CompareTo(a.score);
        });
    }

    /// <summary>
    /// A bot record whose alias is already in the list adds its score to the existing entry, so a
    /// bot reported by two clients with 50 and 30 appears once with 80. Player records are always
    /// appended.
    /// </summary>
    private void updateOrCreateRecord(List<MassMatchResultRecord> records, MassMatchResultRecord record)
    {
        if (!record.isPlayer)
        {
            for (int i = 0; i < records.Count; i++)
            {
                if (records[i].alias == record.alias)
                {
                    records[i].score += record.score;
                    return;
                }
            }
        }

        records.Add(record);
    }




    // prevent from itterate every second

    public override void visializeMatchData()
    {
        int timeLeft = (int)matchData["timeLeft"];
        int t0 = (int)matchData["t0"];
        int t1 = (int)matchData["t1"];
        // A negative countdown is shown as 0.
        timeLeft = timeLeft < 0 ? 0 : timeLeft;
        // Labels are only rebuilt when a value changes; prevTimeLeft also feeds the world
        // shrinking in oneSecUpdate.
        if (prevTimeLeft != timeLeft)
        {
            prevTimeLeft = timeLeft;
            counterDown.text = GameUtils.secsToCounterDown(timeLeft);
        }
        if (prevt0s != t0)
        {
            prevt0s = t0;
            // "n0" formats the total with group separators and no decimals, following the current
            // culture.
            team0Score.text = t0.ToString("n0");
        }
        if (prevt1s != t1)
        {
            prevt1s = t1;
            team1Score.text = t1.ToString("n0");
        }
    }

    /// <summary>
    /// Waits one frame, then redraws each team table whenever its size changes. It stops once
    /// neither list has grown for six half-second checks, about three seconds.
    /// </summary>
    IEnumerator updateLeaderboard()
    {
        yield return null;
        int size0 = 0, size1 = 0;
        int unchangedChecks = 0;
        while (unchangedChecks < 6)
        {
            if (size0 != finalTeam0.Count)
            {
                size0 = finalTeam0.Count;
                unchangedChecks = 0;
                matchOverPanel.UpdateTableRecords(finalTeam0, 0);
            }
            if (size1 != finalTeam1.Count)
            {
                size1 = finalTeam1.Count;
                matchOverPanel.UpdateTableRecords(finalTeam1, 1);
                unchangedChecks = 0;
            }
            yield return new WaitForSeconds(0.5f);
            unchangedChecks++;
        }
        // A tie counts as a win for both teams in every award calculation below.
        int score0 = (int)matchData["t0"];
        int score1 = (int)matchData["t1"];

        // calculate awards
        calculateAndShowTeamAwards(0, finalTeam0, score0 >= score1);
        calculateAndShowTeamAwards(1, finalTeam1, score1 >= score0);

        calculateAndShowPersonalAwards(score0, score1);

        // The room name is saved before the chat period, so the client disconnects only if it is
        // still in that same room afterwards.
        string jrn = PhotonNetwork.room != null ? PhotonNetwork.room.name : "_none_";
        yield return new WaitForSeconds(App.param.massMatchChatPeriod);
        if (SESSION.photonManager.Status == connectionStatus.JoinedRoom && PhotonNetwork.room.name == jrn)
        {
            SESSION.photonManager.disconnect(true);
        }


    }

    /// <summary>
    /// A player who ate nothing gets the "none" award. Otherwise the reward depends on the win or
    /// loss and on how many records in the player's team list the rounded playerScore matches or
    /// beats.
    /// </summary>
    private void calculateAndShowPersonalAwards(int score0, int score1)
    {
        if (playerScore == 0)
        {
            this.matchOverPanel.ShowPlayerNoneAward();

        }
        else
        {
            bool isWin = (selectedTeamForPlayer == 0 && score0 >= score1) || (selectedTeamForPlayer == 1 && score1 >= score0);
            List<MassMatchResultRecord> records = selectedTeamForPlayer == 0 ? finalTeam0 : finalTeam1;
            int factorMass = isWin ? App.param.massMatchMassForWinnerFactor : App.param.massMatchMassForLoserFactor;
            int factorAcid = isWin ? App.param.massMatchAcidForWinnerFactor : 0;

            int awardMass = 0;
            foreach (MassMatchResultRecord record in records)
            {
                // Counts records with a score at or below the player's, and the player's own
                // record is included in the count.
                if (Mathf.RoundToInt(playerScore) >= record.score)
                {
                    awardMass++;
                }
            }

            // earnedMass and earnedAcid stay in the base class and are read later when choosing
            // the post-match dialog and when publishing the result.
            earnedMass = awardMass * factorMass;


            // The player's place counted from the cutoff of the top massMatchPersOfAcidWinners
            // percent. For example, with 10 records, 8 beaten and 30%, ceil(3) gives 8 - 10 + 3 =
            // 1, so acid is 1 times the winner factor; with 7 beaten the result is 0 and there is
            // no acid.
            int placeToBeWinner = awardMass - records.Count + Mathf.CeilToInt(records.Count * (float)App.param.massMatchPersOfAcidWinners / 100f);
            earnedAcid = 0;
            if (isWin && placeToBeWinner > 0)
            {
                earnedAcid = placeToBeWinner * App.param.massMatchAcidForWinnerFactor;
            }
            if (earnedMass > 0)
            {
                SESSION.vi.UpdateMass(earnedMass);
            }
            // Earning any acid also adds one star and saves the player profile.
            if (earnedAcid > 0)
            {
                SESSION.vi.UpdateAcid(earnedAcid);
                SESSION.vi.UpdateStars(1);
                SESSION.communicationManager.SavePlayerInBB();
            }
            this.matchOverPanel.ShowPlayerAward(isWin, earnedMass, earnedAcid);
        }
    }

    /// <summary>
    /// Shows the most a team member could earn: mass as if every record were beaten, and acid for
    /// the whole top share. For example, 10 records, a winner mass factor of 5 and 30% give mass 50
    /// and acid 3 times the acid factor; losers get 0 acid.
    /// </summary>
    private void calculateAndShowTeamAwards(int teamId, List<MassMatchResultRecord> records, bool isWin)
    {
        int factorMass = isWin ? App.param.massMatchMassForWinnerFactor : App.param.massMatchMassForLoserFactor;
        int factorAcid = isWin ? App.param.massMatchAcidForWinnerFactor : 0;

        int totalQuantity = records.Count;

        int awardMass = totalQuantity * factorMass;
        int awardAcid = Mathf.CeilToInt(totalQuantity * App.param.massMatchPersOfAcidWinners / 100f) * factorAcid;
        this.matchOverPanel.ShowMaxTeamAward(teamId, awardMass, awardAcid);

    }
}
