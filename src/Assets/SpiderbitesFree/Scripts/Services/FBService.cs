/*
 * Connects the game to the Facebook Unity SDK behind INetworkService. StartService runs FB.Init;
 * when init finds a logged-in user, or after Login succeeds, the uid goes into SESSION,
 * permissions are checked and the profile is requested. The profile callback stores the name,
 * starts both friend-list queries and tells the communication manager when the player identity
 * changed. Graph results are written into SESSION and exposed through readiness flags that each
 * request clears and its successful callback sets, so callers poll them. InviteFriends and
 * readRequests share one pending callback slot that is fired once and cleared.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;
using System.Runtime.InteropServices;
using UnityEngine;

using MiniJSON;
using Facebook.Unity;

public class FBService : INetworkService
{
    // FB

    private bool isFBInitCompleted = false;
    /// <summary>
    /// Set true when init or login finds a logged-in user, and never set back to false in this
    /// class.
    /// </summary>
    private bool isUserLoggedIn = false;
    private bool isFriendsDataReady = false;
    private bool isAllFriendsDataReady = false;
    private bool isRequestsDataReady = false;
    /// <summary>
    /// Cleared when a permission check starts and set when its response arrives, even an error
    /// response; isPublishActionGiven changes only on a successful response.
    /// </summary>
    private bool isPublishActionFlagChecked = false;
    private bool isPublishActionGiven = false;

    /// <summary>
    /// Only one pending callback exists. A second InviteFriends or readRequests before the first
    /// answer replaces it, and the first callback is then never called.
    /// </summary>
    private System.Action activeCallback = null;

    #region INetworkService

    public FBService()
    {
        // Constructor for facebook service
    }

    public NetworkServiceType GetNetworkType()
    {
        return NetworkServiceType.Facebook;
    }

    public void StartService()
    {
        // With supportFB off nothing is initialized, so every flag stays false and no login is
        // started automatically.
        if (App.param.supportFB)
        {
            App.log("=++========StartFbManager==========");
            initFB();
        }
    }

    public void Login()
    {
        LoginToFB();
    }

    public bool IsPublishActionFlagChecked()
    {
        return this.isPublishActionFlagChecked;
    }


    public bool IsPublishPermissionGiven()
    {
        return this.isPublishActionGiven;
    }

    public void SendDailyBonus()
    {
        App.log("Send Daily Bonus");

        // The server answer comes back to sendingBonusCallback, and only a bonusMass entry with a
        // success key records the bonus.
        PostPackData packData = new PostPackData()
        {
            actionId = "bonusMass",
            data = "{\"code\":\"true\"}"
        };

        SESSION.backboneService.Send(packData, sendingBonusCallback);

    }

    private void sendingBonusCallback(string json)
    {
        // Responses are decrypted only when request encryption is on and the session is not admin;
        // otherwise the raw text is parsed.
        if (App.param.ActionRequestEncrypted && !SESSION.isAdmin) json = SESSION.backboneService.DecryptResponse(json);

        Dictionary<string, object> mapResult = MiniJSON.Json.Deserialize(json) as Dictionary<string, object>;

        if (mapResult != null && mapResult.ContainsKey("bonusMass"))
        {
            App.log("In is a bonus mass response");

            // Assumes bonusMass holds a JSON object; any other value makes this cast throw.
            Dictionary<string, object> resBonus = (Dictionary<string, object>)mapResult["bonusMass"];

            if (resBonus.ContainsKey("success"))
            {
                App.log("success found");

                // Records SESSION.bonusCode as the claimed bonus id; an answer without success
                // leaves storage untouched.
                StorageManager.GetInstance().SetBonusId(SESSION.bonusCode);
            }
            else {
                App.log("no success found");
            }
        }

    }

    public bool IsUserLoggedIn()
    {
        return this.isUserLoggedIn;
    }

    public bool IsFriendsDataReady()
    {
        return this.isFriendsDataReady;
    }

    public bool IsAllFriendsDataReady()
    {
        return this.isAllFriendsDataReady;
    }

    public bool IsRequestsDataReady()
    {
        return this.isRequestsDataReady;
    }

    public void GetFriendsData()
    {
        GetFBFriendsDataAPI();
    }

    public void GetAllFriendsData()
    {
        GetAllFBFriendsDataAPI();
    }

    public void InviteFriends(System.Action callback)
    {
        App.log("show invite dialog here");
        this.activeCallback = callback;

        List<string> friendsList = new List<string>();

        // Recipients come from SESSION.friendsData only once the all-friends query has finished;
        // before that no list is passed.
        if (isAllFriendsDataReady)
        {
            foreach (FriendsData fdata in SESSION.friendsData)
            {
                friendsList.Add(fdata.uid);
            }
        }

        // An empty list is turned into null, so the SDK receives no recipient list at all.
        if (friendsList.Count == 0)
            friendsList = null;

        // The data string carries type sent_invite plus the sender's uid and first name, the same
        // keys FBRequestsDataCallback reads back from received requests.
        FB.AppRequest(
                    App.text("sentinvite_request_message"),
                    null,
                    null,
                    friendsList,
                    null,
                    "{\"type\":\"sent_invite\",\"uid\":\"" + SESSION.uid + "\",\"name\":\"" + SESSION.first_name + "\"}",
                    App.text("sentinvite_request_title"),
                    appRequestCallbackInvite
                );
    }

    public string GetProfilePicURL(string uid, int size)
    {
        return FBUtil.GetPictureURL(uid, size, size);
    }

    #endregion

    public void SendInviteToFriends(List<string> uids)
    {
        // uids must not be null, since its Count is logged first.
        App.log("Send invite to " + uids.Count);

        string data = "{\"type\":\"sent_invite\",\"uid\":\"" + SESSION.uid + "\",\"name\":\"" + SESSION.first_name + "\"}";

        // This overload sends the request as OGActionType.SEND with object id "0" and the same
        // invite payload.
        FB.AppRequest(App.text("sentinvite_request_message"), OGActionType.SEND, "0", uids, data, App.text("sentinvite_request_title"), appRequestCallbackInvite);

    }

    private void appRequestCallbackInvite(IResult result)
    {
        appRequestCallbackProcess("invite", result);
    }

    /// <summary>
    /// A null result skips parsing; otherwise RawResult must be a JSON object. A cancelled key only
    /// logs, while a request key logs how many ids are in the to list, which must then be present.
    /// </summary>
    private void appRequestCallbackProcess(string type, IResult result)
    {
        App.log("Call appRequestCallbackProcess");

        if (result != null)
        {
            Dictionary<string, object> dict = Json.Deserialize(result.RawResult) as Dictionary<string, object>;

            App.log(result.RawResult);

            object obj;
            if (dict.TryGetValue("cancelled", out obj))
            {
                App.log("Request cancelled");
            }
            else if (dict.TryGetValue("request", out obj))
            {
                App.log("Request sent");
                object recipients;
                dict.TryGetValue("to", out recipients);
                SESSION.communicationManager.Logger("Player sent " + type + " request  to " + ((List<object>)recipients).Count.ToString() + " friends", 2, "log", String.Empty, null);
            }
        }

        // The pending callback runs whatever the outcome, so the caller resumes after a cancel, an
        // error or a success.
        invokeActiveCallback();
    }

    private void invokeActiveCallback()
    {
        if (this.activeCallback != null)
        {
            // The slot is cleared after the call returns, so a callback that registers a new one
            // from inside itself loses it.
            this.activeCallback();
            this.activeCallback = null;
        }
    }

    void onFbLoginClicked()
    {
        App.log("=======onFbLoginClicked=========");
        LoginToFB();
    }

    void initFB()
    {

        // The flag is set only when onFBInitComplete runs, so a second StartService before that
        // point calls FB.Init again.
        if (isFBInitCompleted == false)
        {
            App.log("======= isFBInitCompleted is NOT true. Call Init and wait in onFBInitComplete =========");
            FB.Init(onFBInitComplete);
        }
        else
        {
            App.log("======= isFBInitCompleted =========");
        }
    }

    public void CheckUserPermissions()
    {
        this.isPublishActionFlagChecked = false;
        // Needs a current access token, meaning a logged-in user; the answer lands in
        // permissionsCallback.
        FB.API(AccessToken.CurrentAccessToken.UserId + "/permissions", HttpMethod.GET, permissionsCallback);
    }

    private void permissionsCallback(IGraphResult result)
    {
        this.isPublishActionFlagChecked = true;

        App.log("permissions result=" + result.RawResult);
        // On error the previous isPublishActionGiven value is kept.
        if (result.Error != null && result.Error != String.Empty)
            return;

        var deserializeDictionary = Json.Deserialize(result.RawResult) as Dictionary<string, object>;
        var resultList = (IList<object>)deserializeDictionary["data"];

        this.isPublishActionGiven = false;
        // Any entry whose permission contains publish_actions and whose status contains granted
        // sets the flag; the match is by substring.
        foreach (Dictionary<string, object> permission in resultList)
        {
            if (permission["permission"].ToString().Contains("publish_actions") && permission["status"].ToString().Contains("granted"))
            {

                this.isPublishActionGiven = true;
            }
        }

        if (this.isPublishActionGiven)
        {
            App.log("checkUserPermissions: Already have publish_actions");
        }
        else
        {
            App.log("checkUserPermissions: no publish_actions");
        }
    }




    void onFBInitComplete()
    {
        // Also writes to the browser console through the hosting page's JavaScript.
        Application.ExternalCall("console.log", "========= onFBInitComplete, AppId = " + FB.AppId);
        App.log("========= onFBInitComplete, AppId = " + FB.AppId);
        this.isFBInitCompleted = true;


        if (FB.IsLoggedIn)
        {
            this.isUserLoggedIn = true;
        }

        App.log("========= isUserLoggedIn =  " + this.isUserLoggedIn);


        // A logged-in start-up does the same follow-up as onFBLogin: store the uid, check
        // permissions and fetch the profile.
        if (this.isUserLoggedIn)
        {
            this.isUserLoggedIn = true;
            SESSION.uid = AccessToken.CurrentAccessToken.UserId;
            App.log("========= uid =  " + SESSION.uid);
            App.log("========= token =  ***");
            App.log("========= permissions =  " + string.Join(",", AccessToken.CurrentAccessToken.Permissions.ToArray()));

            CheckUserPermissions();

            string queryPath = "/" + AccessToken.CurrentAccessToken.UserId + "?fields=first_name,id";
            FB.API(queryPath, HttpMethod.GET, FBUserProfileCallback);
        }
        else if (SESSION.isFBCanvas && App.param.loginOnFBImplicitly && (SESSION.sm.GetGameNum() > App.param.maxGuestGameNum))
        {
            LoginToFB();
        }

    }

    private void LoginToFB()
    {
        App.log("======= LoginToFB =========");
        List<string> permissions = new List<string>();
        // The whole configured permission string is passed as a single list entry.
        permissions.Add(App.param.fbpermissions);
        FB.LogInWithReadPermissions(permissions, onFBLogin);
    }

    public void loginWithPublishPermissions(FacebookDelegate<ILoginResult> authCallback)
    {
        List<string> permissions = new List<string>();
        permissions.Add("publish_actions");
        // The caller's callback gets the result directly, so this class's login state and
        // SESSION.uid are not updated here.
        FB.LogInWithPublishPermissions(permissions, authCallback);
    }





    void onFBLogin(ILoginResult result)
    {
        App.log("OnFBLogin called");

        // Success is judged by FB.IsLoggedIn, not by the result object; a cancelled login leaves
        // all state as it was.
        if (FB.IsLoggedIn)
        {
            this.isUserLoggedIn = true;

            // Player uid changed 
            SESSION.uid = AccessToken.CurrentAccessToken.UserId;
            App.log("FB User id =" + AccessToken.CurrentAccessToken.UserId);

            // Display current permissions
            CheckUserPermissions();

            string queryPath = "/" + AccessToken.CurrentAccessToken.UserId + "?fields=first_name,id";
            FB.API(queryPath, HttpMethod.GET, FBUserProfileCallback);
            App.log("FB.API was invoked");

        }
        else
        {
            App.log("User canceled login");
        }

    }

    void FBUserProfileCallback(IGraphResult result)
    {
        App.log("Callback received...");
        if (result.Error != null && result.Error != String.Empty)
        {
            App.log("Result return error: " + result.ToString());
            App.log(result.RawResult);
            App.log(result.Error);

            SESSION.communicationManager.Logger("FBUserProfileCallback error. " + result.RawResult, 3, "error", result.Error, null);

            return;
        }

        App.log("raw: " + result.RawResult);
        IDictionary<string, object> dict = result.ResultDictionary;

        string oldUid = SESSION.sm.GetStoredUid();
        // Both fields are read unchecked, so a response missing id or first_name throws here.
        string newUid = dict["id"].ToString();
        string first_name = dict["first_name"].ToString();

        SESSION.first_name = first_name;

        // Both friend queries are re-issued on every profile answer, which resets their readiness
        // flags until they return.
        GetFriendsData();
        GetAllFriendsData();

        App.log("First Name=" + first_name);
        // Compares the stored uid with SESSION.uid, which onFBLogin or onFBInitComplete already
        // set to the token's uid. For example, stored "0" with a new uid "123" leads to
        // ReplacePlayer, while stored "456" leads to SwitchPlayers with "456".
        if (oldUid != SESSION.uid)  // Uid changed. It is a new user
        {
            // Player data is packed before the stored uid and name are overwritten.
            string playerstr = SESSION.sm.packPlayerData();

            SESSION.sm.SetStoredUid(newUid);

            // Update name
            string oldName = SESSION.sm.GetStoredName();

            // Update all variables
            SESSION.sm.SetStoredName(first_name);
            SESSION.first_name = first_name;

            // Only a different name is broadcast, and only then is the alias cleared in both
            // storage and session.
            if (oldName != first_name)
            {
                // name is fetched from Player Keeper directly
                Messenger<String>.Broadcast("nameChanged", first_name);

                // Clear alias
                SESSION.sm.SetStoredAlias(String.Empty);
                SESSION.alias = String.Empty;
            }


            // Send player replacement message
            if (oldUid == "0")
            {
                SESSION.communicationManager.ReplacePlayer(playerstr);
            }
            else
            {
                SESSION.communicationManager.SwitchPlayers(playerstr, oldUid);
            }
        }


        // We store name for players who already have one. 

        if (SESSION.uid != "0" && SESSION.sm.GetStoredUid() == "0")
        {
            SESSION.sm.SetStoredName(SESSION.first_name);
        }
    }



    void GetFBFriendsDataAPI()
    {
        // Cleared before the request; when not logged in, no request is made and the flag stays
        // false.
        isFriendsDataReady = false;

        if (FB.IsLoggedIn)
        {
            // Picture width and height both use profilePictureSize; for example, 50 gives
            // picture.width(50).height(50).
            string queryPath = "/" + AccessToken.CurrentAccessToken.UserId + "/friends?fields=first_name,id,picture.width(" + App.param.profilePictureSize + ").height(" + App.param.profilePictureSize + ")";

            FB.API(queryPath, HttpMethod.GET, FBFriendsDataCallback);


        }
    }

    void GetAllFBFriendsDataAPI()
    {
        isAllFriendsDataReady = false;

        if (FB.IsLoggedIn)
        {
            // One request expands both the friends and invitable_friends edges with the same
            // fields and picture size.
            string queryPath = "/" + AccessToken.CurrentAccessToken.UserId + "?fields=friends.fields(first_name,id,picture.width(" + App.param.profilePictureSize + ").height(" + App.param.profilePictureSize + ")"
                             + "),invitable_friends.fields(first_name,id,picture.width(" + App.param.profilePictureSize + ").height(" + App.param.profilePictureSize + "))";
            FB.API(queryPath, HttpMethod.GET, FBAllFriendsDataCallback);
        }
    }


    void FBFriendsDataCallback(IGraphResult result)
    {
        if (result.Error != null && result.Error != String.Empty)
        {
            App.log("Result return error: " + result.ToString());
            App.log(result.RawResult);
            App.log(result.Error);

            SESSION.communicationManager.Logger("FBFriendsDataCallback. " + result.RawResult, 3, "error", result.Error, null);

            return;
        }

        var deserializedDict = Json.Deserialize(result.RawResult) as Dictionary<string, object>;
        // Assumes data is a list of friend objects, each with first_name, id and picture; every
        // one of them is marked as a player.
        var resultList = (IList<object>)deserializedDict["data"];
        App.log("friends with app:" + resultList.Count());


        // The list is replaced on each successful answer, not appended to; on error the old list
        // stays.
        SESSION.friendsData = new List<FriendsData>();

        foreach (Dictionary<string, object> friendEntry in resultList)
        {
            SESSION.friendsData.Add(new FriendsData()
            {
                first_name = friendEntry["first_name"].ToString(),
                isPlayer = true,
                uid = friendEntry["id"].ToString(),
                picture_url = FBUtil.DeserializePictureURLObject(friendEntry["picture"])
            });

        }
        App.log("Inside callback: " + SESSION.friendsData.Count);

        isFriendsDataReady = true;
    }

    void FBAllFriendsDataCallback(IGraphResult result)
    {
        App.log("result=" + result.ResultDictionary);

        if (result.Error != null && result.Error != String.Empty)
        {
            App.log("Result return error: " + result.ToString());
            App.log(result.RawResult);
            App.log(result.Error);

            SESSION.communicationManager.Logger("FBAllFriendsDataCallback. " + result.RawResult, 3, "error", result.Error, null);

            return;
        }

        foreach (var pair in result.ResultDictionary)
        {
            App.log(String.Format("Key = {0}, Value = {1}", pair.Key, pair.Value));
        }

        // Replaced, then filled with friends first and invitable friends after.
        SESSION.AllFriendsData = new List<FriendsData>();
        Double temp;

        if (result.ResultDictionary.ContainsKey("friends"))
        {
            IList<object> friendsArray = (IList<object>)((Dictionary<string, object>)result.ResultDictionary["friends"])["data"];

            // isPlayer is true only when the id parses as a number: "12345" does, while an id with
            // letters does not.
            foreach (Dictionary<string, object> friendEntry in friendsArray)
            {
                SESSION.AllFriendsData.Add(
                    new FriendsData()
                    {
                        first_name = friendEntry["first_name"].ToString(),
                        isPlayer = Double.TryParse(friendEntry["id"].ToString(), out temp),
                        uid = friendEntry["id"].ToString(),
                        picture_url = FBUtil.DeserializePictureURLObject(friendEntry["picture"])
                    }
                );
            }
        }

        if (result.ResultDictionary.ContainsKey("invitable_friends"))
        {
            // Each edge that is present must hold a data list; a missing edge is skipped.
            IList<object> invitableFriendsArray = (IList<object>)((Dictionary<string, object>)result.ResultDictionary["invitable_friends"])["data"];

            foreach (Dictionary<string, object> friendEntry in invitableFriendsArray)
            {
                SESSION.AllFriendsData.Add(
                    new FriendsData()
                    {
                        first_name = friendEntry["first_name"].ToString(),
                        isPlayer = Double.TryParse(friendEntry["id"].ToString(), out temp),
                        uid = friendEntry["id"].ToString(),
                        picture_url = FBUtil.DeserializePictureURLObject(friendEntry["picture"])
                    }
                );
            }
        }

        isAllFriendsDataReady = true;
    }



    public void readRequests(System.Action callback)
    {
        // Readiness is cleared, the apprequests query is sent, and the callback is kept for
        // FBRequestsDataCallback to fire.
        isRequestsDataReady = false;

        string queryPath = "/" + AccessToken.CurrentAccessToken.UserId + "/apprequests";
        FB.API(queryPath, HttpMethod.GET, FBRequestsDataCallback);

        this.activeCallback = callback;
    }

    void FBRequestsDataCallback(IGraphResult result)
    {
        if (result.Error != null && result.Error != String.Empty)
        {
            SESSION.communicationManager.Logger("FBRequestsDataCallback. " + result.RawResult, 3, "error", result.Error, null);
            // On error the callback still fires, but isRequestsDataReady stays false.
            invokeActiveCallback();
            return;
        }

        var deserializedDict = Json.Deserialize(result.RawResult) as Dictionary<string, object>;
        var listData = (List<object>)deserializedDict["data"];

        foreach (var entry in listData)
        {
            Dictionary<string, object> request = (Dictionary<string, object>)entry;
            string reqid = (string)request["id"];

            // Each request's data field is a JSON string decoded on its own; entries whose data is
            // not a JSON object are skipped.
            Dictionary<string, object> dataValue = Json.Deserialize((string)request["data"]) as Dictionary<string, object>;
            if (dataValue == null)
                continue;

            string type = string.Empty;
            string buid = string.Empty;
            string bname = string.Empty;

            object objType = null;
            object objUid = null;
            object objName = null;

            // A missing type, uid or name leaves an empty string.
            if (dataValue.TryGetValue("type", out objType))
            {
                type = (string)objType;
            }

            if (dataValue.TryGetValue("uid", out objUid))
            {
                buid = (string)objUid;
            }

            if (dataValue.TryGetValue("name", out objName))
            {
                bname = (string)objName;
            }


            // A bonusMass request marks the collectable bonus and is deleted, so the next read
            // does not return it again.
            if (type == "bonusMass")
            {
                SESSION.sm.SetBonusId("collectBonusMass");

                deleteRequest(reqid);
            }
        }

        isRequestsDataReady = true;
        invokeActiveCallback();
    }

    #region UserProfile

    /// <summary>
    /// Does nothing for this service.
    /// </summary>
    public void OpenUserProfilePage(string uid)
    {

    }

    public void ShareDialog(string shareLink, string shareTitle, string shareDescription, string shareImage, FacebookDelegate<IShareResult> callback)
    {
        // Both strings are turned into Uri objects, which throw on a malformed address before
        // anything is shown.
        FB.ShareLink(
                new Uri(shareLink),
                shareTitle,
                shareDescription,
                new Uri(shareImage),
                callback
            );
    }

    public void PublishAction(string data, FacebookDelegate<IGraphResult> callback)
    {

        // Action parameters: the action's object URL with data appended, and an explicit-share
        // flag.
        Dictionary<string, string> action = new Dictionary<string, string>(){
          { "deathmatch", "https://apps.facebook.com/spiderbox/deathmatch.php?data=" + data },
          { "fb:explicitly_shared", "true" }
        };
        // Posts to the user's custom win action using the current token's user id.
        FB.API(getUserId() + "/spiderbox:win", HttpMethod.POST, callback, action);


    }

    #endregion

    public void deleteRequest(string reqid)
    {
        // No callback is given, so the outcome of the delete is not observed.
        FB.API("/" + reqid, HttpMethod.DELETE);
    }


    public string getAuthToken()
    {
        // This getter and getUserId need a current access token; getUserName instead returns the
        // cached SESSION.first_name set by the profile callback.
        return AccessToken.CurrentAccessToken.TokenString;
    }

    public string getUserId()
    {
        return AccessToken.CurrentAccessToken.UserId;
    }

    public string getUserName()
    {
        return SESSION.first_name;
    }
}
