/*
 * Packs game events, config requests, purchase receipts and log entries into JSON action records,
 * sends them in batches through the backbone service, and routes every reply to backboneResponse.
 * backboneResponse decrypts when required, parses the reply into a dictionary and passes each
 * known key to a handler that updates shared SESSION state, player storage or valuables. Start
 * launches two coroutines: one sends the initial config request, the other reads a Facebook app
 * link to grant bonuses. Logger either sends a log record at once or appends it to a caller's
 * batch, so one request can carry both an action and its log.
 */
using System.Collections;
using System.Text;
using UnityEngine;
using System.Collections.Generic;
using System.Security.Cryptography;
using System;
using ExitGames.Client.Photon;
using Facebook.Unity;

public class CommunicationManager : MonoBehaviour  {

	/// <summary>
	/// Filled when the component is constructed; setUpGameConfig fetches the instance again before
	/// applying config.
	/// </summary>
	StorageManager sm = StorageManager.GetInstance();

	/// <summary>
	/// Only the first instance registers itself; other methods log through
	/// SESSION.communicationManager, which may be that first instance rather than this one.
	/// </summary>
	void Awake(){
		if(SESSION.communicationManager==null){
			SESSION.communicationManager=this;
		}
	}

	void Start(){
		StartCoroutine("initRequest");
		StartCoroutine ("getDeepLinkFromFB");
	}

	/// <summary>
	/// Waits frame by frame until IsConnected reports true, then sends whatever one-time requests
	/// addOneTimeInitialRequest added, skipping the send when the batch stays empty.
	/// </summary>
	private IEnumerator initRequest(){
		while (IsConnected()==false) {
			yield return null;
		}

		List<PostPackData> batch=new List<PostPackData>();

		addOneTimeInitialRequest (batch);

		if (batch.Count > 0) {
			SESSION.backboneService.SendBatch (batch,this.backboneResponse, false);
		}
			yield return null;
	}

	private void addOneTimeInitialRequest( List<PostPackData> batch ){
		// The config request is added only while SESSION.isInitialRequestSent is false.
		if (SESSION.isInitialRequestSent == false) {
			batch.Add(sendGameParamRequest());
		}
	}

	/// <summary>
	/// Reports a finished game: updates the stored max score when it was beaten, broadcasts play
	/// time and mass, and sends a gameResult record with its log record in the same batch.
	/// </summary>
	public void SendGameResult(){
		List<PostPackData> batch = new List<PostPackData> ();
		int score = SESSION.gameMaxScore;
		int gameNum = SESSION.sm.GetGameNum ();
		TimeSpan ts = DateTime.Now - SESSION.gameStartTime;
		string str = string.Empty;

		int maxscore=SESSION.sm.GetMaxScore ();
		if(SESSION.gameMaxScore > maxscore){
			SESSION.vi.UpdateMaxScore (SESSION.gameMaxScore);
			str = "High score!";
		}

		// Math.Round rounds halves to even, so 12.5 seconds is reported as 12 and 13.5 as 14.
		Messenger<int>.Broadcast ("playerGamePlayTimeRecord", (int)Math.Round (ts.TotalSeconds));
		Messenger<int>.Broadcast ("playerGamePlayMassRecord", score);

		string data = "{\"gameNum\":"+gameNum+",\"time\":"+Math.Round (ts.TotalSeconds)+",\"score\":"+score+"}";

		batch.Add (new PostPackData {
			actionId = "gameResult",
			data = data
		});

		// The duration is formatted as a time of day built from its ticks, so 3725 seconds shows
		// as 01:02:05 and a game of 24 hours or more drops its whole days.
		SESSION.communicationManager.Logger ("Player finished " + gameNum.ToString ("#,##0") + 
			"  game for " + string.Format ("{0:HH:mm:ss}", new DateTime(ts.Ticks)) + 
			". Max score was " + SESSION.gameMaxScore.ToString ("#,##0") + ". " + str, 3, "log", string.Empty, batch);
		SESSION.backboneService.SendBatch (batch, this.backboneResponse, false);
	}

	/// <summary>
	/// Builds the rstat JSON by hand: string fields go inside quotes as given, timeLeft is inserted
	/// unquoted and so must already be numeric text, and isOpen becomes 1 or 0. Each client adds
	/// its own ToJson text, comma-separated; with no clients the list is [].
	/// </summary>
	public void SendRoomStat( string appVersion, string cloudRegion, string roomName, ClientProfile[] cps, string kind, string timeLeft, bool isOpen  ){
		StringBuilder sb = new StringBuilder ();
		int openFlag = isOpen ? 1 : 0;
		sb.Append("{\"app\":\"" + appVersion + "\",\"kind\":\"" + kind + "\",\"timeLeft\":"+timeLeft+",\"isOpen\":"+openFlag+",\"reg\":\"" + cloudRegion + "\",\"name\":\"" + roomName + "\",\"c\":[");
		for (int i=0;i<cps.Length ;i++){
			if (i>0){
				sb.Append(",");
			}
			sb.Append(cps[i].ToJson());
		}
		sb.Append ("]}");

		List<PostPackData> batch = new List<PostPackData> ();

		batch.Add (new PostPackData {
			actionId = "rstat",
			data = sb.ToString()
		});
		SESSION.backboneService.SendBatch (batch, this.backboneResponse, false);
	}

	/// <summary>
	/// Sends replacePlayer, then a config request, then a log record in one batch, so
	/// backboneResponse handles all keys of the combined reply together.
	/// </summary>
	public void ReplacePlayer(string pack){

		List<PostPackData> batch=new List<PostPackData>();

		batch.Add(new PostPackData{actionId="replacePlayer", 
			data=pack});

		batch.Add(sendGameParamRequest());

		SESSION.communicationManager.Logger ("Player replaced  id " + SESSION.sm.GetTempId(), 2, "log", string.Empty, batch);

		SESSION.backboneService.SendBatch(batch, this.backboneResponse, false);
	}

	/// <summary>
	/// Same batch as ReplacePlayer but with the config request first; the switchPlayers key in the
	/// reply is handled by switchPlayers below.
	/// </summary>
	public void SwitchPlayers(string pack, string ouid){

		List<PostPackData> batch=new List<PostPackData>();

		batch.Add(sendGameParamRequest());
		batch.Add(new PostPackData{actionId="switchPlayers", 
			data=pack});

		SESSION.communicationManager.Logger ("Player was switched with  id " + ouid, 2, "log", string.Empty, batch);

		SESSION.backboneService.SendBatch(batch, this.backboneResponse, false);
	}

	public void UpdateConfigParams(){

		List<PostPackData> batch=new List<PostPackData>();

		batch.Add( sendGameParamRequest() );

		SESSION.backboneService.SendBatch (batch, this.backboneResponse, false);
	}

	private void backboneResponse(string json){
		// Replies are decrypted only for non-admin sessions; if decryption throws, the error is
		// logged and parsing continues on the undecrypted text.
		if (App.param.ActionRequestEncrypted && SESSION.isAdmin==false) {
			try {
				json = SESSION.backboneService.DecryptResponse (json);
			} 
			catch (Exception) {
				SESSION.communicationManager.Logger ("Wrong data Decrypt format", 2, "error", json);
			}
		}

		// A reply that is not a JSON object deserializes to null here.
		Dictionary<string,object> responceWithCallBacks = MiniJSON.Json.Deserialize (json) as Dictionary<string,object>;
		if (responceWithCallBacks != null) {
			foreach (KeyValuePair<string,object> responce in responceWithCallBacks) {
				App.log ("Backbone Respond with :" + responce.Key);
			}
		}

		if(responceWithCallBacks!=null){
			
			// Keys are handled in this fixed order whatever their order in the reply, so config
			// flags such as isAdmin are applied before player data, valuables, purchases, share
			// bonuses and the room report period.
			if(responceWithCallBacks.ContainsKey("askForConfig")){
				setUpGameConfig(responceWithCallBacks["askForConfig"]);
			}
			if(responceWithCallBacks.ContainsKey("switchPlayers")){
				switchPlayers(responceWithCallBacks["switchPlayers"]);
			}
			if(responceWithCallBacks.ContainsKey("loadPlayer")){
				SESSION.sm.unpackPlayerData(responceWithCallBacks["loadPlayer"]);
			}
			if(responceWithCallBacks.ContainsKey("updatePlayerValuables")){
				SESSION.vi.UnpackResponse(responceWithCallBacks["updatePlayerValuables"]);
			}
			if(responceWithCallBacks.ContainsKey("kongregatePurchasedItems")){
				StartCoroutine( reimburseUserItems(responceWithCallBacks["kongregatePurchasedItems"]) );
			}
			if(responceWithCallBacks.ContainsKey("shareBonusItems")){
				shareBonusItems(responceWithCallBacks["shareBonusItems"]);
			}
			if(responceWithCallBacks.ContainsKey("rstat")){
				setRoomStatPeriod(responceWithCallBacks["rstat"]);
			}

		}else if(json!="\n[]"){
			// Reached only when parsing failed; the exact text of a newline followed by [] counts
			// as an empty reply and is not logged.
			SESSION.communicationManager.Logger("Backbone responsed with invalid data",2,"error",json);
		}

	}

	/// <summary>
	/// Asks the backbone to credit purchased items; a kongregatePurchasedItems key in its reply
	/// starts reimburseUserItems.
	/// </summary>
	public void creditPurchasedItems(){
		List<PostPackData> batch=new List<PostPackData>();

		batch.Add(new PostPackData(){actionId = "kongregateCreditPurchasedItems", data="{}"});

		SESSION.backboneService.SendBatch (batch, this.backboneResponse, true);
	}

	private IEnumerator reimburseUserItems(object jdata){
		// Checks every 0.2 seconds until the user is logged in, because the confirmation pack
		// needs the user id and auth token.
		while(SESSION.NetworkService.IsUserLoggedIn() == false){
			yield return new WaitForSeconds(0.2f);
		}
		try{
			IList<object> items=(IList<object>)jdata;
			StringBuilder pack=new StringBuilder();
			pack.Append("{\"user_id\":\""+ SESSION.NetworkService.getUserId() +"\",");
			pack.Append("\"game_auth_token\":\""+ SESSION.NetworkService.getAuthToken() +"\",");
			pack.Append("\"kongregateItems\":[");
			foreach(Dictionary<string, object> uitem in items){
				string itemIdentifier=(string)uitem["identifier"];
				// The bundle prefix setting is used as a regular expression and every match is
				// removed, so an identifier of prefix plus item name becomes the bare name used
				// for the price list lookup.
				string itemId=new System.Text.RegularExpressions.Regex(App.param.mobileBundlePrefix).Replace(itemIdentifier,string.Empty);
				PriceListItem item=PriceList.FindOneItemByBundle(itemId);
				App.log("reimburse user with "+itemId);
				// Only mass and acid power-ups are credited here; other items are still listed as
				// used.
				if(item.powerUpId=="mass"){
					SESSION.vi.UpdateMass(item.num);
				}else if(item.powerUpId=="acid"){
					SESSION.vi.UpdateAcid(item.num);
				}
				pack.Append("{\"id\":\""+uitem["id"]+"\"},");
			}
			string txt=@"Your purchases have been applied to your account";
			SESSION.menuManager.showMessage (new MessageData {id="bonusReceived", noDuplicates=true, text=txt, secToWait=4});

			// Drops the comma after the last item entry before closing the array.
			pack.Remove(pack.Length-1,1);
			pack.Append("]}");

			List<PostPackData> batch=new List<PostPackData>();
			batch.Add(new PostPackData(){actionId = "kongregateUsePurchasedItems", data=pack.ToString()});
			SESSION.backboneService.SendBatch(batch, this.backboneResponse, true);
		}catch (Exception ex){
			// Any cast, lookup or null failure ends processing here: items credited earlier stay
			// credited and no kongregateUsePurchasedItems request is sent.
			string st = ex.StackTrace.ToString ();
			Logger (ex.Message, 1, "error", st);
		}
	}

	/// <summary>
	/// Credits a share bonus when the reply holds a mass value, then tells the backbone it was
	/// claimed. The value must be a JSON string; a numeric value fails the string cast and is only
	/// logged.
	/// </summary>
	private void shareBonusItems(object jdata){
		try{
			Dictionary<string, object> bonus=(Dictionary<string, object>)jdata;
			if( bonus.ContainsKey("mass")){
				int mass=int.Parse((string)bonus["mass"]);
				SESSION.vi.UpdateMass( mass );
				string txt="Your received "+mass.ToString()+" units of mass as a bonus!";
				App.log(txt);
				SESSION.menuManager.showMessage (new MessageData {id="bonusReceived", noDuplicates=true, text=txt, secToWait=4});

				List<PostPackData> batch=new List<PostPackData>();
				batch.Add(new PostPackData(){actionId = "shareBonusMassClaimed", data="{}"});
				SESSION.backboneService.SendBatch(batch, this.backboneResponse, true);
			}
		}catch (Exception ex){
			string st=ex.StackTrace.ToString();
			Logger( ex.Message, (int)LogLevel.error, "error", st);
		}
	}

	private void setRoomStatPeriod(object jdata){
		try{
			Dictionary<string, object> roomStatResult=(Dictionary<string, object>)jdata;
			if (roomStatResult.ContainsKey ("a")) {
				// An a value of "0" selects the passive room report period; any other value, such
				// as 1, selects the active one.
				SESSION.reportingPeriod = roomStatResult["a"].ToString()=="0" ? App.param.passiveRoomReportPeriod : App.param.activeRoomReportPeriod;
			}
		}catch (Exception ex){
			string st=ex.StackTrace.ToString();
			Logger( ex.Message, (int)LogLevel.error, "error", st);
		}
	}

	/// <summary>
	/// Serializes the string pairs as one JSON object and sends it alone as a bootcamp record.
	/// </summary>
	public void SendBootcampStat(Dictionary<string,string> data){
		string json=LitJson.JsonMapper.ToJson (data);
		PostPackData ppd = new PostPackData {
			actionId = "bootcamp",
			data=json
		};
		List<PostPackData> batch = new List<PostPackData> ();
		batch.Add(ppd);
		SESSION.backboneService.SendBatch (batch, this.backboneResponse, false);
	}

	public void SavePlayerInBB(){
		UpdateBBWithValuables ();
	}

	public void UpdateBBWithValuables(){
		List<PostPackData> batch=new List<PostPackData>();
		string valuables=SESSION.vi.packBalanceData ();
		// Nothing is sent when the packed balance is the empty object.
		if (valuables != "{}") {
			batch.Add (new PostPackData{ actionId = "updatePlayerValuables", data = valuables });
			SESSION.backboneService.SendBatch (batch, this.backboneResponse, true);
		}
	}

	/// <summary>
	/// Handles the switchPlayers reply by status: error is logged, replaced loads the returned
	/// data, new resets player data; any other status or a missing status key does nothing.
	/// </summary>
	private void switchPlayers(object jdata){
		try{
			Dictionary<string, object> replacePlayerResult=(Dictionary<string, object>)jdata;
			if(replacePlayerResult.ContainsKey("status")){
				if(replacePlayerResult["status"].Equals("error")){
					Logger("Error backbone response truing to replace the player data. uid="+SESSION.uid,2,"error");
				}else if(replacePlayerResult["status"].Equals("replaced")){
					SESSION.sm.unpackPlayerData(replacePlayerResult["data"]);
				}else if(replacePlayerResult["status"].Equals("new")){
					SESSION.sm.resetPlayerData();
				}
			}
		}catch (Exception ex){
			string st=ex.StackTrace.ToString();
			Logger( ex.Message, (int)LogLevel.error, "error", st);
		}
	}

	/// <summary>
	/// Applies each config key only when present, so absent keys leave earlier SESSION values
	/// untouched. An exception, such as a log level too large for Int16 or a non-boolean flag,
	/// skips the remaining keys and leaves isGameConfigReceived unset.
	/// </summary>
	private void setUpGameConfig(object jdata){
		sm = StorageManager.GetInstance ();
		try{
			Dictionary<string, object> paramResult=(Dictionary<string, object>)jdata;
			
			if(paramResult.ContainsKey("evalOneTime")){
				byte[] base64EncodedBytes = Convert.FromBase64String(paramResult["evalOneTime"].ToString());
				string d = System.Text.Encoding.UTF8.GetString(base64EncodedBytes, 0, base64EncodedBytes.Length);
			}

			if(paramResult.ContainsKey("resetPlayerNow")){
				StorageManager.GetInstance().removeAllPlayerStorage();
			}

			if(paramResult.ContainsKey("log")){
				SESSION.logSignificance=Convert.ToInt16(paramResult["log"]);
			}

			if(paramResult.ContainsKey("errorlog")){
				SESSION.errorlogSignificance=Convert.ToInt16(paramResult["errorlog"]);
			}
			
			if(paramResult.ContainsKey("reportQuery")){
				SESSION.isQueryReporting=Convert.ToBoolean(paramResult["reportQuery"]);
			}
			
			if(paramResult.ContainsKey("isAppAdmn")){
				SESSION.isAdmin=Convert.ToBoolean(paramResult["isAppAdmn"]);
			}

			if(paramResult.ContainsKey("isDebug")){
				SESSION.isDebug=Convert.ToBoolean(paramResult["isDebug"]);
			}

			if(paramResult.ContainsKey("nochat")){
				SESSION.nochat=Convert.ToBoolean(paramResult["nochat"]);
			}

			if(paramResult.ContainsKey("noalias")){
				SESSION.noalias=Convert.ToBoolean(paramResult["noalias"]);
			}
			
			if(paramResult.ContainsKey("isBonusReady")){
				SESSION.isBonusReady=Convert.ToBoolean(paramResult["isBonusReady"]);
			}

			if(paramResult.ContainsKey("isNewPlayer")){
				SESSION.isNewPlayer=Convert.ToBoolean(paramResult["isNewPlayer"]);
			}
			
			if(paramResult.ContainsKey("btl")){
				// btl is a number of seconds from now; 3600 sets the next bonus date one hour
				// after the current local time.
				double sec=Convert.ToDouble(paramResult["btl"]);
				DateTime now=System.DateTime.Now;
				DateTime dt=now.AddSeconds(sec);
				SESSION.sm.SetNextBonusDate(dt);
			}
			
			if(paramResult.ContainsKey("lbd")){
				SESSION.bonusCode=paramResult["lbd"].ToString();
			}

			// The update dialog opens at most once per session, guarded by
			// isNotifiedAboutNewAppVersion.
			if(paramResult.ContainsKey("app_store_url") && !SESSION.isNotifiedAboutNewAppVersion){
				string url=paramResult["app_store_url"].ToString();
				SESSION.menuManager.GoToMenuByName("UpdateMobileApp", new Dictionary<string,object>() { {"app_store_url", url }});
				UnityEngine.Debug.Log("Show update app dialog");
				SESSION.isNotifiedAboutNewAppVersion=true;
			}

			SESSION.isGameConfigReceived = true;

		}catch (Exception ex){
			string st=ex.StackTrace.ToString();
			Logger( ex.Message, (int)LogLevel.error, "error", st);
		}
	}

	private IEnumerator getDeepLinkFromFB(){
		// Polls every half second until the Facebook SDK is initialized, since the app link
		// request needs it.
		while(FB.IsInitialized==false){
			yield return new WaitForSeconds(0.5f);
		}
		// App Link		
		FB.GetAppLink( this.DeepCallBack );
	}

	/// <summary>
	/// Uses the SDK's link URL, or the page URL when that is empty, and ignores the placeholder
	/// text and URLs containing mockurl. Only the first matching query key acts: bonus, then
	/// bonusmass or notif_t, then data.
	/// </summary>
	private void DeepCallBack( IAppLinkResult result ){
		App.log ("DeepCallBack invoked");
		App.log ("result.RawResult=" + result.RawResult);
		App.log ("result.Url=" + result.Url);
		// First we check if the Web version provides a Deep Link


		string str = result.Url;
		if(str==string.Empty || str==null){
			// then check the HTML version of the Deep Link
			str=Application.absoluteURL;
		}
		
		if( !string.IsNullOrEmpty( str ) && str!="<platform dependent>" && str.IndexOf("mockurl")==-1) {
			var uri = new Uri( str );
			string query = uri.Query;
			App.log ("query="+query);
			// Uri.Query keeps its leading question mark, so a query of ?bonus=7 gives index 0 and
			// the parameters bonus=7; an empty query gives -1, is replaced by ref=unknown, and
			// Substring(0) keeps it whole.
			int indexStart = query.IndexOf("?");
			// this means that we are in trouble, so we pass an special code
			if(indexStart==-1){
				query="ref=unknown";
			}

			// New players are logged at significance 1, others at 2; query records are sent
			// whenever query reporting is on, whatever their significance.
			int significance = SESSION.isNewPlayer == true ? 1 : 2;
			SESSION.communicationManager.Logger (string.Empty, significance, "query", query.Substring(indexStart + 1));

			Dictionary<string,string> parsedQueryString = GameUtils.parseURLParams(query.Substring(indexStart + 1));
			if(parsedQueryString.ContainsKey("bonus")){
				App.log("app_to_user bonus");
				addBonusMass(parsedQueryString["bonus"]);
			}else if(parsedQueryString.ContainsKey("bonusmass") || parsedQueryString.ContainsKey("notif_t")){
				App.log("call read requests");
				SESSION.NetworkService.readRequests(readRequestResult);
			}else if(parsedQueryString.ContainsKey("data")){
				App.log("Share bonus click");
				// The data value is unescaped and wrapped as encrypted_data, then sent on its own
				// rather than in a batch.
				string data = Uri.UnescapeDataString(parsedQueryString["data"]);
				string pack = "{\"encrypted_data\":\"" + data + "\"}";
				PostPackData ppd = new PostPackData{actionId = "shareDialogClicked", 
					data = pack };
				SESSION.backboneService.Send(ppd, this.backboneResponse);
			}
			
		}
	}

	/// <summary>
	/// Grants the notification mass only when the link's bonus id equals the stored bonus id, then
	/// resets the stored id.
	/// </summary>
	private void addBonusMass(string id){
		string sid = SESSION.sm.GetBonusId();
		App.log("addBonusMass function sid=" + sid+", id="+id);
		if (id == sid) {
			App.log("Increase mass!");
			SESSION.vi.UpdateMass (App.param.defaultMassForNotif);
			SESSION.communicationManager.Logger ("====Player received the bonus mass", 2, "log");
			SESSION.sm.ResetBonusId ();
			string txt=App.text("got_a_bonus_mass","mass",App.param.defaultMassForNotif.ToString());
			SESSION.menuManager.showMessage (new MessageData {id="bonusReceived", noDuplicates=true, text=txt, secToWait=4});
		}

	}
	
	/// <summary>
	/// Callback for readRequests: grants the notification mass only when the stored bonus id is
	/// collectBonusMass, then resets it.
	/// </summary>
	private void readRequestResult(){
		string sid = SESSION.sm.GetBonusId();
		if(sid == "collectBonusMass"){
			App.log("Increase mass!");
			SESSION.vi.UpdateMass (App.param.defaultMassForNotif);
			SESSION.communicationManager.Logger ("====Player received the app-to-user bonus mass", 2, "log");
			SESSION.sm.ResetBonusId ();
			string txt=App.text("got_a_bonus_mass","mass",App.param.defaultMassForNotif.ToString());
			SESSION.menuManager.showMessage (new MessageData {id="bonusReceived", noDuplicates=true, text=txt, secToWait=4});
		}
	}
	
	/// <summary>
	/// Returns the page URL's query without its question mark, ref=unknown when the URL has no
	/// query, or null when there is no usable URL. Every %00 sequence is removed before parsing.
	/// </summary>
	private string GetBrowserQueryString(){
		string query = null;
		string url = Application.absoluteURL;
		url = url.Replace ("%00", string.Empty);
		if (!string.IsNullOrEmpty (url) && url!="<platform dependent>") {
			var uri = new Uri (url);
			query = uri.Query;
			int indexStart = query.IndexOf ("?");
			if (indexStart == -1) {
				query = "ref=unknown";
			}
			query = query.Substring (indexStart + 1);
		}
		return query;
	}

	/// <summary>
	/// Builds the askForConfig record: the browser query and screen diagonal only when available
	/// and positive, the android flag in every request, Amazon flags when billing runs through the
	/// Amazon store, and the app version.
	/// </summary>
	private PostPackData sendGameParamRequest(){
		Dictionary<string, string> paramData = new Dictionary<string, string>();
		string browserQuery = GetBrowserQueryString ();
		if(browserQuery!=null){
			paramData.Add("query",GetBrowserQueryString());
		}
		float screenInInchApproxInDiagonal = GameUtils.ScreenSize ();
		if(screenInInchApproxInDiagonal>0){
			paramData.Add("msize", screenInInchApproxInDiagonal.ToString());
		}

		paramData.Add("android", "yes");
		if (Unibiller.BillingPlatform.ToString () == "AmazonAppstore") {
			paramData.Add("amazon","yes");
			if(App.param.amazonUnderground){
				paramData.Add("amazon_underground","yes");
			}
		}
		paramData.Add("appVer", App.param.appVersion);

		string jsonData = LitJson.JsonMapper.ToJson(paramData);

		return new PostPackData {
			actionId = "askForConfig",
			data=jsonData
		};
	}

	/// <summary>
	/// Builds a getFriendsData record holding the uid of each known friend, in list order.
	/// </summary>
	private PostPackData updateFriendsDataFromBackbone(){

		List<string> uids=new List<string>();
		foreach(FriendsData fData in SESSION.friendsData){
			uids.Add(fData.uid);
		}

		string jsonCommand=LitJson.JsonMapper.ToJson(uids);
		return new PostPackData {
			actionId = "getFriendsData",
			data=jsonCommand
		};
	}

	/// <summary>
	/// Updates unlocked level and last visit only for friends already in SESSION.friendsData;
	/// unknown uids are ignored.
	/// </summary>
	private void receiveFriendsDataResponse(object fds){
		List<object> friends=(List<object>)fds;
		foreach (Dictionary<string, object> friend in friends) {
			string friendId=friend["uid"].ToString();
			int friendUnlockedLevel=System.Convert.ToInt16(friend["unlockedLevel"]);
			DateTime friendLastVisit=System.Convert.ToDateTime((string)friend["last_visit"]);
			
			int index=SESSION.friendsData.FindIndex(fd =>(fd.uid==friendId) );
			if(index>=0){
				SESSION.friendsData[index].unlockedLevel=friendUnlockedLevel;
				SESSION.friendsData[index].last_visit=friendLastVisit;
			}
		}
	}

	/// <summary>
	/// Flattens the purchase into string pairs; the date is UTC time written in the current
	/// culture's format.
	/// </summary>
	public void SendUnibillReceipt(Unibill.PurchaseEvent e){
		PurchasableItem item = e.PurchasedItem;

		Dictionary<string, string> rec = new Dictionary<string, string> (); 
		rec.Add ("date", DateTime.UtcNow.ToString ());
		rec.Add ("receipt",e.Receipt);
		rec.Add ("id",item.Id);
		rec.Add ("name",item.name);
		rec.Add ("localizedPrice",item.localizedPrice.ToString ());
		rec.Add ("localizedPriceString",item.localizedPriceString);
		rec.Add ("localizedTitle",item.localizedTitle);
		rec.Add ("isoCurrencySymbol",item.isoCurrencySymbol);
		rec.Add ("priceInLocalCurrency",item.priceInLocalCurrency.ToString ());

		string json = MiniJSON.Json.Serialize (rec);

		processSendingUnibillReceipt (json);
	}


	/// <summary>
	/// Wraps the receipt JSON in an array, Base64-encodes it and quotes it, so the record's data is
	/// a single JSON string.
	/// </summary>
	private void processSendingUnibillReceipt(string rec){
		List<PostPackData> batch = new List<PostPackData> ();
		string json = rec;
		json = "[" + json + "]";
		json = '"' + GameUtils.Base64Encode (json) + '"';
		PostPackData ppd = new PostPackData {
			actionId = "unibillReceipts",
			data=json
		};
		batch.Add (ppd);
		SESSION.backboneService.SendBatch(batch, this.backboneResponse, false);
	}

	// Logger sends tracking information to backbone
	public void Logger(string text, int significancy = 3, string type="log", string extra="", List<PostPackData> batch = null){
		// Lower numbers mean higher importance: a log or error entry is sent when its significance
		// is at or below the matching threshold, so with a threshold of 2, level 2 is sent and
		// level 3 dropped. Query entries depend only on the query reporting flag.
		if ((significancy <= SESSION.logSignificance && type == "log") || (significancy <= SESSION.errorlogSignificance && type == "error") || (SESSION.isQueryReporting && type == "query")) {
			// Double quotes become single quotes so the text cannot end the JSON string; extra is
			// Base64-encoded for the same reason.
			text = text.Replace("\"", "'");
			extra = GameUtils.Base64Encode (extra);
			string data = "{\"extra\":\"" + extra + "\",\"type\":\"" + type + "\",\"text\": \"" + text + "\",\"s\":" + significancy + " }";

			PostPackData ppd = new PostPackData {
				actionId = "logger",
				data = data
			};

			if (batch == null) {					// This means that the logger is used directly
				SESSION.backboneService.Send (ppd, sendLogCallback);
			} else {													// This means that log info will be send with batch
				batch.Add (ppd);
			}
		}
	}

	/// <summary>
	/// The reply to a direct log send is ignored.
	/// </summary>
	private static void sendLogCallback(string result){

	}

	public static bool IsConnected(){
		return true;
	}

	/// <summary>
	/// True when not connected or when no user is logged in.
	/// </summary>
	public static bool IsStandAlone(){
		return !(IsConnected () && SESSION.NetworkService.IsUserLoggedIn());
	}

}
