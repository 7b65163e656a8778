/*
 * Contract for the social sign-in service: start and login, user identity, friends data, invites
 * and requests, the daily bonus, publish permissions and sharing. Login with publish rights,
 * publishing and the share dialog report back through Facebook SDK delegate types, so every
 * implementation depends on that SDK.
 */
using Facebook.Unity;

// Social network the player signs in with (Facebook, Kongregate or none)
public interface INetworkService
{
    NetworkServiceType GetNetworkType();
    void StartService();
    void Login();
    bool IsUserLoggedIn();
    string getUserId();
    string getUserName();
    string getAuthToken();
    void OpenUserProfilePage(string uid);
    bool IsFriendsDataReady();
    bool IsAllFriendsDataReady();
    void InviteFriends(System.Action callback);
    void readRequests(System.Action callback);
    void SendDailyBonus();
    void CheckUserPermissions();
    bool IsPublishPermissionGiven();
    bool IsPublishActionFlagChecked();
    void loginWithPublishPermissions(FacebookDelegate<ILoginResult> authCallback);
    void PublishAction(string data, FacebookDelegate<IGraphResult> callback);
    void ShareDialog(string shareLink, string shareTitle, string shareDescription, string shareImage, FacebookDelegate<IShareResult> callback);
}
