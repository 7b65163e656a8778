/*
 * Base class for game modes: it holds virtual hooks with default behaviour, which a mode subclass
 * overrides to set room properties, assign teams, score eating and end the match. It also holds
 * the shared state those hooks fill in: playerScore, earnedMass, earnedAcid and matchData. After a
 * match, playAgainButtonPressed leaves the room, resets the match and opens one follow-up screen.
 * PublishAction posts the earned mass through the network service, and PublishActionResult reports
 * a returned post id to the backend.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Facebook.Unity;
using MiniJSON;
using UnityEngine;
using UnityEngine.UI;

public class MatchManager : MonoBehaviour
{
    /// <summary>
    /// Kept as a float so fractional masses add up exactly; playerIntScore rounds it for display
    /// and results.
    /// </summary>
    protected float playerScore;
    /// <summary>
    /// Filled by a subclass when awards are computed; a non-zero value is needed for the
    /// publish-permission dialog and is sent with shares.
    /// </summary>
    protected int earnedMass;
    protected int earnedAcid;
    protected long shareDialogTimeStamp;
    protected string share_vary;
    public MatchOverPanelManager matchOverPanel;

    /// <summary>
    /// Null until initMatchData or setMatchData runs; subclasses store their keys and value types
    /// here.
    /// </summary>
    protected Dictionary<string, object> matchData;

    public int playerIntScore()
    {
        return Mathf.RoundToInt(playerScore);
    }
    /// <summary>
    /// a value for this variable need to be assigned in inhereting classes
    /// </summary>
    virtual public GameKind gameKind
    {
        get
        {
            return GameKind.simpleLongRun;
        }
        protected set
        {
        }
    }
    /// <summary>
    /// a value for this variable need to be assigned in inhereting classes
    /// </summary>
    virtual public bool isMatchOver
    {
        get
        {
            return false;
        }
        protected set
        {
        }
    }

    public virtual float GetPlayerScore()
    {
        return this.playerScore;
    }
    virtual protected void Start()
    {

    }
    /// <summary>
    /// Default room properties are gameType and a timeLeft of 0; subclasses replace values through
    /// the indexer.
    /// </summary>
    virtual public ExitGames.Client.Photon.Hashtable getInitGameKindPropeties()
    {
        ExitGames.Client.Photon.Hashtable ht = new ExitGames.Client.Photon.Hashtable();
        ht.Add("gameType", gameKind);
        ht.Add("timeLeft", 0);
        return ht;
    }
    virtual public bool isRoomSuitable(RoomInfo room, bool isRoomReporter = false)
    {
        return true;
    }

    virtual public int getInitTimeLeft()
    {
        return 0;
    }

    virtual public void oneSecUpdate()
    {

    }
    virtual public bool isHasMissionExit()
    {
        return true;
    }
    virtual public bool needToShowChangeGameOnStart()
    {
        return true;
    }
    virtual public string StartGameTitle()
    {
        return App.text("start_new_game");
    }
    virtual public void matchIsOver(MatchProfile matchProfile)
    {
    }
    virtual public void initMatchData()
    {
        matchData = new Dictionary<string, object>();
    }
    virtual public void setMatchData(Dictionary<string, object> data)
    {
        matchData = data;
    }
    virtual public Dictionary<string, object> getMatchData()
    {
        return this.matchData;
    }

    virtual public void initMatch()
    {
        World.SetWorldSize(App.param.worldWidth, App.param.worldHeight);
    }
    virtual public void registerSlaveBot(BotManager bot)
    {

    }
    /// <summary>
    /// An override replaces this method, so it must place the blood spot itself.
    /// </summary>
    virtual public void confirmEatingLocal(Item big, Item small)
    {
        SESSION.gameManager.PutBloodSpot(small);
    }
    virtual public void initMatchPlayer(Player player)
    {

    }
    virtual public void initMatchBot(BotManager bot)
    {
    }

    virtual public void receiveResultData(Dictionary<string, object> receivedObject)
    {
    }



    virtual public void visializeMatchData()
    {
    }

    virtual public bool processEventData(int matchEventType, Dictionary<string, object> edata, Dictionary<string, object> matchData)
    {
        return false;
    }

    /// <summary>
    /// First leaves any joined room and resets the match, then picks the first screen that applies:
    /// an ad dialog on mobile when one is ready, a post-match dialog asking for publish permission,
    /// or otherwise the game selector or release of the communication hold.
    /// </summary>
    virtual public void playAgainButtonPressed(Toggle wantToSelectGame)
    {
        if (SESSION.photonManager.Status == connectionStatus.JoinedRoom)
        {
            SESSION.photonManager.disconnect(true);
        }

        initMatch();
        string zoneId = App.param.afterMatchZoneId;
        if (SESSION.isMobile && UnityAdsHelper.IsReady(zoneId) && !App.param.amazonUnderground)
        {
            matchOverPanel.gameObject.SetActive(false);
            Dictionary<string, object> param = new Dictionary<string, object>()
            {
                {"wantToSelectGame", wantToSelectGame.isOn},
                {"zoneId", zoneId},
            };
            SESSION.menuManager.GoToMenuByName("EarnByWatchDialog", param);
        }
        else if (SESSION.isFBCanvas && this.earnedMass != 0 && SESSION.NetworkService.IsPublishActionFlagChecked() && !SESSION.NetworkService.IsPublishPermissionGiven() && isTimeToAskForPublishPermittion())
        {
            // Storing the date makes isTimeToAskForPublishPermittion return false for the next
            // askForPublishMaratory seconds.
            SESSION.sm.SetAskedForPublishActionDate(DateTime.Now);
            this.matchOverPanel.gameObject.SetActive(false);
            Dictionary<string, object> param = new Dictionary<string, object>()
            {
                {"mass", this.earnedMass},
                {"acid", this.earnedAcid},
                {"wantToSelectGame", wantToSelectGame.isOn},
            };
            SESSION.menuManager.GoToMenuByName("PostMatchDialog", param);
        }
        else
        {
            this.matchOverPanel.gameObject.SetActive(false);

            if (wantToSelectGame.isOn)
            {
                SESSION.menuManager.GoToMenuByName("GameKindSelect", null);
            }
            else
            {
                SESSION.isCommunicationOnHold = false;
            }
        }
    }


    protected bool isTimeToAskForPublishPermittion()
    {
        // True once the stored date is at least askForPublishMaratory seconds in the past. For
        // example, with 86400 and a last ask 3600 seconds ago it returns false.
        return DateTime.Now.AddSeconds(-App.param.askForPublishMaratory) >= SESSION.sm.GetAskedForPublishActionDate();
    }

    /// <summary>
    /// Clears the game manager's supremes and primitives collections by way of cleanupOwnLife.
    /// </summary>
    protected void removeMatchLife()
    {
        SESSION.gameManager.cleanupOwnLife(SESSION.gameManager.supremes);
        SESSION.gameManager.cleanupOwnLife(SESSION.gameManager.primitives);
    }

    /// <summary>
    /// Does nothing unless the publish flag is checked and permission has been given.
    /// </summary>
    public void PublishAction()
    {
        if (SESSION.NetworkService.IsPublishActionFlagChecked() && SESSION.NetworkService.IsPublishPermissionGiven())
        {
            // Ticks divided by 10000 gives milliseconds; the same value is the share id here and
            // is sent again in the backend message of PublishActionResult.
            this.shareDialogTimeStamp = (DateTime.Now.Ticks / 10000L);
            string timestampExternal = this.shareDialogTimeStamp.ToString();

            string playerName = string.IsNullOrEmpty(SESSION.first_name) ? SESSION.sm.GetStoredName() : SESSION.first_name;

            // The player name goes through Json.Serialize so it is quoted and escaped; the payload
            // is then encrypted by the backend service and URL-escaped.
            string url = "{\"shareDialogClicked\":{\"id\":\"" + timestampExternal + "\",\"mass\":\"" + this.earnedMass.ToString() + "\",\"name\":" + MiniJSON.Json.Serialize(playerName) + "}}";
            url = Uri.EscapeDataString(SESSION.backboneService.EncryptResponse(url));
            this.share_vary = "publish_action";
            int tempmass = earnedMass;
            int tempacid = earnedAcid;
            int temppending = this.earnedAcid == 0 ? 0 : 1;
            string temppendingareas = temppending == 1 ? temppending + " star" : temppending + " stars";

            App.log("data=" + url);
            SESSION.NetworkService.PublishAction(url, PublishActionResult);
        }
    }



    /// <summary>
    /// Only a response whose raw JSON has a non-empty "id" is reported to the backend; the null,
    /// error, cancelled, empty and missing-id cases only build and log a message.
    /// </summary>
    protected void PublishActionResult(IResult result)
    {
        App.log("result=" + result);
        string message = string.Empty;
        if (result == null)
        {
            message = "Null Response\n";
        }
        else if (!string.IsNullOrEmpty(result.Error))
        {
            message = "Error Response:\n" + result.Error;
            App.log(message);
        }
        else if (result.Cancelled)
        {
            message = "Cancelled Response:\n" + result.RawResult;
            App.log(message);
        }
        else if (!string.IsNullOrEmpty(result.RawResult))
        {
            Dictionary<string, object> o = Json.Deserialize(result.RawResult) as Dictionary<string, object>;
            object postIdObj;
            string postId = string.Empty;
            if (o.TryGetValue("id", out postIdObj))
            {
                postId = postIdObj.ToString();
            }

            if (!string.IsNullOrEmpty(postId))
            {
                message = "Success Response:\n" + result.RawResult;
                App.log(message);
                // Sends the share timestamp, post id, share variant and earned mass together, so
                // the backend can match this post to the share id built in PublishAction.
                SESSION.backboneService.Send(new PostPackData { actionId = "shareDialog", data = "{\"id\":\"" + this.shareDialogTimeStamp + "\",\"post_id\":\"" + postId + "\",\"share_vary\":\"" + this.share_vary + "\",\"mass\":\"" + this.earnedMass.ToString() + "\"}" }, this.backboneCallback);
            }
            else
            {
                message = "Failed Response:\n" + result.RawResult;
                App.log(message);
            }
        }
        else
        {
            message = "Empty Response\n";
            App.log(message);
        }

    }

    protected void backboneCallback(string json)
    {
    }
}
