/*
 * Connects the game to Kongregate through page JavaScript and the Kongregate web API. While
 * enabled, it listens for game events and submits each value as a Kongregate stat. When the page
 * delivers user info, it sets the session identity and migrates stored player data if the uid
 * changed. The friends flow runs in sequence: a web request lists friends, the backbone getPlayers
 * action marks which of them play, and SESSION's friend lists and the ready flags are filled.
 * Login state is static and so shared by every instance, while the friend-ready flags belong to
 * each instance.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using Facebook.Unity;
using MiniJSON;

public class KongregateService : MonoBehaviour, INetworkService {

	/// <summary>
	/// Static fields outlive any single component and are visible to every instance; userId 0 and
	/// "guestplayer" stand for no signed-in user.
	/// </summary>
	private static bool isInitCompleted = false;
	private static bool isUserLoggedIn = false;
	private static string username = "guestplayer";
	private static string gameAuthToken = string.Empty;
	private static string uid = string.Empty;
	private static int userId = 0;
	
	private bool isFriendsDataReady = false;
	private bool isAllFriendsDataReady = false;
	
	private static bool isRequestsDataReady = false;
	
	private System.Action activeCallback;
	
	/// <summary>
	/// Each listener added here has a matching removal in OnDisable, so a disabled component
	/// submits no stats.
	/// </summary>
	protected void OnEnable()
	{
		Messenger<int>.AddListener("playerEarnsStar", onPlayerEarnsStar);
		Messenger<int>.AddListener("playerEarnsMedal", onPlayerEarnsMedal);
		Messenger<int>.AddListener("playerCaptureNewGate", onPlayerCaptureNewGate);
		Messenger<int>.AddListener("playerGamePlayTimeRecord", onPlayerGamePlayTimeRecord);
		Messenger<int>.AddListener("playerGamePlayMassRecord", onPlayerGamePlayMassRecord);
	}

	protected void OnDisable()
	{
		Messenger<int>.RemoveListener("playerEarnsStar", onPlayerEarnsStar);
		Messenger<int>.RemoveListener("playerEarnsMedal", onPlayerEarnsMedal);
		Messenger<int>.RemoveListener("playerCaptureNewGate", onPlayerCaptureNewGate);
		Messenger<int>.RemoveListener("playerGamePlayTimeRecord", onPlayerGamePlayTimeRecord);
		Messenger<int>.RemoveListener("playerGamePlayMassRecord", onPlayerGamePlayMassRecord);
	}

	public bool IsPublishActionFlagChecked()
	{
		return false;
	}
	
	public bool IsPublishPermissionGiven()
	{
		return false;
	}
	
	public NetworkServiceType GetNetworkType()
	{
		return NetworkServiceType.Kongregate;
	}
	
	/// <summary>
	/// Marks the user logged in without parsing any user info, so the friends request is made with
	/// the default or previously loaded username.
	/// </summary>
	public void StartService()
    {
		App.log ("=++========StartKongregate==========");
		isUserLoggedIn = true;
		GetFriendsData();
	}
	
	public void reportInit()
	{
		Application.ExternalEval("if(kongregate){kongregate.stats.submit('initialized',1);}");
	}
	
	/// <summary>
	/// Expects "id|name|token" with at least three parts. For example, "123|bob|abc" gives userId
	/// 123, username "bob" and SESSION.uid "K123". A non-numeric id or a missing part throws before
	/// any state past isInitCompleted changes.
	/// </summary>
	private void OnKongregateAPILoaded(string userInfoString)
	{
		App.log (  "========= OnKongregateAPILoaded =============");
		isInitCompleted = true;
		string[] userInfoArr =  userInfoString.Split('|');
		userId = int.Parse(userInfoArr[0].Trim());
		username = userInfoArr[1].Trim();
		gameAuthToken = userInfoArr[2].Trim();
		isUserLoggedIn = userId != 0;
		App.log(  "========= isUserLoggedIn =  " + isUserLoggedIn);
 		bool isLogin = this.IsUserLoggedIn();
		
		 if (isUserLoggedIn) 
		 {
 			SESSION.uid = "K" + userId;
 
			// Read before anything is overwritten so a change of account can be detected below.
			string initStoredUid = SESSION.sm.GetStoredUid();
			string currUid = SESSION.uid;
			string first_name;
			first_name = username;
			
			App.log("First Name="+first_name);
 
 			
			SESSION.first_name = first_name;
 			GetFriendsData();
 			
			if (initStoredUid != SESSION.uid) 
			{
 				
				// The data pack is taken before the stored uid and name are replaced, and it is
				// passed to the communication manager below.
				string playerDataPack = SESSION.sm.packPlayerData();

				SESSION.sm.SetStoredUid(currUid);
				
				string prevName = SESSION.sm.GetStoredName();
				SESSION.sm.SetStoredName(first_name);
				SESSION.first_name = first_name;
				if (prevName != first_name) 
				{
					Messenger<string>.Broadcast("nameChanged", first_name);
 					SESSION.sm.SetStoredAlias(string.Empty);
					SESSION.alias = string.Empty;
				}
				
				// A stored uid of "0" means no earlier player, so the pack replaces it; otherwise
				// the old uid is passed so the server can switch from it.
				if (initStoredUid == "0") 
				{
					SESSION.communicationManager.ReplacePlayer(playerDataPack);
				}
				else 
				{
					SESSION.communicationManager.SwitchPlayers(playerDataPack, initStoredUid);
				}
				
			}
			
			if (SESSION.uid != "0" && SESSION.sm.GetStoredUid() == "0") 
			{
 				SESSION.sm.SetStoredName(SESSION.first_name);
			}
		}
	}
	
	public void OpenUserProfilePage(string uid)
	{

	}
	
	private void GetFriendsDataAPI()
	{
		GetAllFriendsDataAPI();
	} 
	
	private void GetAllFriendsDataAPI()
	{
		// Cleared before the login check, so a logged-out user leaves the flag false and no
		// request is made.
		isAllFriendsDataReady = false;
		App.log("Invoke GetAllFriendsDataAPI");
		if (IsUserLoggedIn()) {
			string url ="https://api.kongregate.com/api/user_info.json?username=" + getUserName() + "&friends=true";
			WWW www = new WWW(url);
			StartCoroutine(WaitForRequest(www, GetAllFriendsDataAPICallback));
		}
	}
	
	/// <summary>
	/// Invokes the callback only when the request has no error; on error nothing downstream runs
	/// and the ready flags stay as they were.
	/// </summary>
	IEnumerator WaitForRequest(WWW www , Action<string> callback)
	{
		yield return www;
		if (www.error != null && www.error != string.Empty)
		{
			App.log("WWW Error: "+ www.error);
		}
		else{
			App.log("WWW Ok!: " + www.text);
			callback(www.text);
		}    
	}   
	
	private void GetAllFriendsDataAPICallback(string json){
			
		Dictionary<string, object> dict = Json.Deserialize(json) as Dictionary<string, object>;
		if (dict != null && dict.ContainsKey("friends"))
		{
			// friend_ids is read without a check and indexed in step with friends, so both lists
			// must be in the same order and friend_ids must be at least as long.
			IList<object> friends = (IList<object>)(dict["friends"]);
			IList<object> friend_ids = (IList<object>)(dict["friend_ids"]);
			App.log("friends:"+friends.Count);
			if (friends.Count > 0)
			{ 
				int i = 0;
				string noStatsSting = "[";
				foreach (object item in friends)
				{
					App.log("first_name="+item.ToString()+ " uid=" + friend_ids[i].ToString());
					
					// A friend "bob" with id 42 appends {"uid":"K42","first_name":"bob"}, matching
					// the "K" prefix used for SESSION.uid.
					noStatsSting += "{\"uid\":\"K" + friend_ids[i].ToString() + "\",\"first_name\":\"" + item.ToString() + "\"},";
					i++;
				}
				// Removes the comma after the last object so the array is valid JSON.
				noStatsSting = noStatsSting.TrimEnd( new char[] {','} );
				noStatsSting += "]";
				App.log("Send data="+noStatsSting+" to backbone");
				SESSION.backboneService.Send(new PostPackData{actionId = "getPlayers", data=noStatsSting}, getPlayersCallback);
			}
			else
			{
				// With no friends, the flags are set at once and SESSION's lists are left as they
				// were. A missing "friends" key or an unparsable reply leaves both flags false.
				isFriendsDataReady = true;
				isAllFriendsDataReady = true;
			}
		}
	}
	
	private void getPlayersCallback(string json)
	{
		// Responses are decrypted only when encryption is switched on and the session is not an
		// admin.
		if (App.param.ActionRequestEncrypted && !SESSION.isAdmin) {
			json = SESSION.backboneService.DecryptResponse(json);
		}
		// Replaced before parsing, so an unusable response leaves both lists empty rather than
		// stale.
		SESSION.friendsData = new List<FriendsData>();
		SESSION.AllFriendsData = new List<FriendsData>();
		 
		Dictionary<string, object> dict = Json.Deserialize(json) as Dictionary<string, object>;
		if (dict != null && dict.ContainsKey("getPlayers")){
			
			IList<object> results = (IList<object>)(dict["getPlayers"]);
			int total = 0;
			int totalPlayers = 0;
			// Every entry must be a dictionary holding a bool isPlayer, first_name and uid.
			// AllFriendsData receives every entry, while friendsData receives only those with
			// isPlayer true.
			foreach(Dictionary<string, object> fbData in results){
				total++;
				bool isPlayer = (bool)fbData["isPlayer"];
				SESSION.AllFriendsData.Add(new FriendsData{first_name = fbData["first_name"].ToString(),
														isPlayer = isPlayer,
														uid = fbData["uid"].ToString(),
											  			picture_url = string.Empty});
				if(isPlayer == true){
					totalPlayers++;
							
					SESSION.friendsData.Add(new FriendsData{first_name = fbData["first_name"].ToString(),
														isPlayer = true,
														uid = fbData["uid"].ToString(),
											  			picture_url = string.Empty});
				}
			}
			App.log("getPlayersCallback: total friends="+total+", players="+totalPlayers);
		}
 		
		
 		// Set whether or not the response held getPlayers, so callers polling these flags stop
 		// waiting even when parsing found nothing.
 		isAllFriendsDataReady = true;
		isFriendsDataReady = true;
	}
	
	public string getAuthToken()
	{
		return gameAuthToken;
	}
	
	public string getUserId()
	{
		// Returns "0" until user info has been loaded.
		return userId.ToString();
	}
	
	public string getUserName()
	{
		return username.ToString();
	}
	
	public void Login()
	{
	  	Application.ExternalEval("if(kongregate){kongregate.services.showSignInBox();}");
	}

	public void GetFriendsData()
	{
		GetFriendsDataAPI();
	}
	
	public void GetAllFriendsData()
	{
		GetAllFriendsDataAPI();
	}

	public void SendInviteToFriends(List<string> uids)
	{
	}
	
	public string GetProfilePicURL(string uid, int size)
	{
		return string.Empty;
	}

	public bool IsUserLoggedIn()
	{
		return isUserLoggedIn;
	}

	public bool IsFriendsDataReady()
	{
		return isFriendsDataReady;
	}

	public bool IsAllFriendsDataReady()
	{
		return isAllFriendsDataReady;
	}
	
	public void InviteFriends(System.Action callback)
	{
		Application.ExternalEval("if(kongregate){  kongregate.services.showInvitationBox({filter: 'not_played'  });}");
	}
	
	public void ShareDialog(string shareLink, string shareTitle, string shareDescription, string shareImage, FacebookDelegate<IShareResult> callback)
	{

	}
	
	public void PublishAction(string data, FacebookDelegate<IGraphResult> callback)
	{
		
	}

	public void CheckUserPermissions()
	{
		return;
	}
		
	public void SendDailyBonus()
	{
	}
	
	
	public void readRequests(System.Action callback)
	{
	}

	public void loginWithPublishPermissions(FacebookDelegate<ILoginResult> authCallback)
	{
	}

	/// <summary>
	/// Each handler passes the event value unchanged; for example, 5 stars submits ('MaxStars',5).
	/// The guard on kongregate stops the script from running when the page has no API object.
	/// </summary>
	private void onPlayerEarnsStar(int num)
	{
		Application.ExternalEval("if(kongregate){kongregate.stats.submit('MaxStars',"+num+");}");
	
	}
	private void onPlayerEarnsMedal(int num)
	{
		Application.ExternalEval("if(kongregate){kongregate.stats.submit('MaxMedals',"+num+");}");
	}
	private void onPlayerCaptureNewGate(int num)
	{
		Application.ExternalEval("if(kongregate){kongregate.stats.submit('MaxGates',"+num+");}");
	}
	private void onPlayerGamePlayTimeRecord(int num)
	{
		Application.ExternalEval("if(kongregate){kongregate.stats.submit('MaxTime',"+num+");}");
	}
	private void onPlayerGamePlayMassRecord(int num)
	{
		Application.ExternalEval("if(kongregate){kongregate.stats.submit('MaxMass',"+num+");}");
	}
}
