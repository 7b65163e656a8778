/*
 * Implements INetworkService as a no-op: it reports the Dummy type, StartService only logs, every
 * action method does nothing, and every query returns false or an empty string. Callbacks handed
 * to InviteFriends, readRequests, ShareDialog, PublishAction and loginWithPublishPermissions are
 * never called, and the readiness checks never turn true, so callers that wait on either keep
 * waiting.
 */
using System.Collections.Generic;
using UnityEngine;

using MiniJSON;
using Facebook.Unity;

public class DummyService : INetworkService
{

    #region INetworkService

    public DummyService()
    {
    }

    public NetworkServiceType GetNetworkType()
    {
        return NetworkServiceType.Dummy;
    }

    public void StartService()
    {
        App.log("Start Dummy Service");
    }

    #region DUMMY SERVICE

    public void OpenUserProfilePage(string uid)
    {

    }

    public void Login()
    {

    }

    public void GetFriendsData()
    {

    }

    public void GetAllFriendsData()
    {

    }

    public void SendInviteToFriends(List<string> uids)
    {

    }

    /// <summary>
    /// An empty URL is returned for every uid and size, so picture loads get no address.
    /// </summary>
    public string GetProfilePicURL(string uid, int size)
    {
        return string.Empty;
    }


    public bool IsUserLoggedIn()
    {
        return false;
    }

    public bool IsPublishPermissionGiven()
    {
        return false;
    }

    public bool IsPublishActionFlagChecked()
    {
        return false;
    }

    public bool IsFriendsDataReady()
    {
        return false;
    }


    /// <summary>
    /// Always false, so no friend list is ever reported ready.
    /// </summary>
    public bool IsAllFriendsDataReady()
    {
        return false;
    }

    public void InviteFriends(System.Action callback)
    {

    }

    public void ShareDialog(string shareLink, string shareTitle, string shareDescription, string shareImage, FacebookDelegate<IShareResult> callback)
    {

    }

    public void PublishAction(string data, FacebookDelegate<IGraphResult> callback)
    {

    }

    public void CheckUserPermissions()
    {

    }

    public void SendDailyBonus()
    {

    }

    public void readRequests(System.Action callback)
    {

    }

    public void loginWithPublishPermissions(Facebook.Unity.FacebookDelegate<ILoginResult> authCallback)
    {

    }

    public string getAuthToken()
    {
        return string.Empty;
    }

    public string getUserId()
    {
        return string.Empty;
    }

    public string getUserName()
    {
        return string.Empty;
    }

    #endregion

    #endregion

}
