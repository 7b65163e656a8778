/*
 * Post-match bonus dialog that offers to share the result on Facebook. showMenu reads mass, acid
 * and wantToSelectGame from the data dictionary and shows step1. Declining on Next goes straight
 * to CloseDialogAndContinue. Accepting requests publish permission, polls for the answer, and then
 * shows step2 on success or stepFailed on timeout or refusal. SendFeed and HandleResult handle a
 * share dialog whose link and follow-up backbone record carry the same millisecond id, so the two
 * can be matched.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;

using MiniJSON;

using System.Collections.Generic;

public class PostMatchDialog : MenuBase
{
    public GameObject goButton;
    public GameObject step1;
    public GameObject step2;
    public GameObject stepFailed;
    public Text youve_got_a_bonus;

    private int mass;
    private int acid;
    private bool wantToSelectGame;

    private long shareDialogTimeStamp;
    private string share_vary;

    /// <summary>
    /// data must be a Dictionary&lt;string, object&gt; holding int "mass", int "acid" and bool
    /// "wantToSelectGame"; a missing key or another type makes the lookups or casts throw.
    /// </summary>
    public override void showMenu(object data = null)
    {
        Dictionary<string, System.Object> parameters = data as Dictionary<string, System.Object>;
        mass = (int) parameters["mass"];
        acid = (int) parameters["acid"];
        wantToSelectGame = (bool) parameters["wantToSelectGame"];

        goButton.SetActive(true);
        step2.SetActive(false);
        stepFailed.SetActive(false);
        step1.SetActive(true);

        youve_got_a_bonus.text =  App.text("postMatch_youve_got_a_bonus", "num", mass.ToString("n0"));
    }

    public void NextClicked(Toggle wantToShare)
    {
        if (false == wantToShare.isOn)
        {
            CloseDialogAndContinue();
        }
        else
        {
            // Hiding goButton keeps a second permission request from starting while this one is
            // pending.
            goButton.SetActive(false);
            AskForPermission();
        }
    }

    private void SendFeed()
    {
        string link = App.text("share_dialog_massMatch_results_link");
        Dictionary<string, string> pickRandomPictureFromThis = App.param.misteryGiftFeedPic;
        // A random key picks the picture; the key is kept in share_vary and reported with a
        // successful share.
        string picture_vary_key = GameUtils.RandomKeyInDictionary<string, string>(pickRandomPictureFromThis);
        string picture = pickRandomPictureFromThis[picture_vary_key];
        // Ticks are 100 ns units, so dividing by 10000 gives milliseconds; this value identifies
        // the share in both the link payload and the later backbone record.
        shareDialogTimeStamp = DateTime.Now.Ticks / 10000;
        string shareDialogClickedDataTimestamp = shareDialogTimeStamp.ToString();
        share_vary = picture_vary_key;

        // The JSON payload with the id and mass is encrypted by the backbone service and appended
        // to the link as its data parameter.
        string dataCustomPartOfSharedLink = "{\"shareDialogClicked\":{\"id\":\"" + shareDialogClickedDataTimestamp + "\",\"mass\":\"" + mass.ToString() + "\"}}";
        link = link + "&data=" + SESSION.backboneService.EncryptResponse(dataCustomPartOfSharedLink);

        // Falls back to the stored name when the session has no first name.
        string fbPersonAppInfo = string.IsNullOrEmpty(SESSION.first_name) ? SESSION.sm.GetStoredName() : SESSION.first_name;
        string title = App.text("share_dialog_massMatch_results_title", "name", fbPersonAppInfo);

        int yourMass = mass;
        int yourAcid = acid;
        // Stars are 0 when acid is 0 and 1 otherwise, giving the text "0 stars" or "1 star".
        int starsCount = (acid == 0) ? 0 : 1;
        string starsText = (starsCount == 1) ? starsCount + " star" : starsCount + " stars";

        string description = App.text("share_dialog_massMatch_results_description", new Dictionary<string, string>() 
                                                                                            { 
                                                                                                { "name"     , fbPersonAppInfo }, 
                                                                                                { "num_mass" , yourMass.ToString() },
                                                                                                { "num_acid" , yourAcid.ToString() }, 
                                                                                                { "stars"    , starsText }
                                                                                            });

        SESSION.NetworkService.ShareDialog(link, title, description, picture, HandleResult);
    }

    private void AskForPermission()
    {
        SESSION.NetworkService.loginWithPublishPermissions(HandleLoginResultCallback);
    }

    /// <summary>
    /// The login result itself is ignored: permissions are re-checked and HandleLoginResult polls
    /// the flag. The coroutine is started by name, so renaming that method breaks this call.
    /// </summary>
    private void HandleLoginResultCallback(Facebook.Unity.ILoginResult result)
    {
        SESSION.NetworkService.CheckUserPermissions();
        StartCoroutine("HandleLoginResult");
    }

    /// <summary>
    /// Polls once per frame for up to 5 seconds. result stays -1 if the publish flag was never
    /// checked, becomes 0 when permission was refused and 1 when it was granted. Only 1 credits the
    /// mass, shows step2 and publishes the action.
    /// </summary>
    private IEnumerator HandleLoginResult()
    {
        int result = -1;
        DateTime timeout = DateTime.Now.AddSeconds(5);
        while (!SESSION.NetworkService.IsPublishActionFlagChecked() && timeout > DateTime.Now)
        {
            yield return null;
        }

        if (SESSION.NetworkService.IsPublishActionFlagChecked())
        {
            result = SESSION.NetworkService.IsPublishPermissionGiven() ? 1 : 0;
        }
        step1.SetActive(false);
        string LastResponse = string.Empty;

        if (-1 == result)
        {
            App.log("AskForPermission, exit by timeout");
            stepFailed.SetActive(true);
        }
        else if (0 == result)
        {
            App.log("AskForPermission, permission not given");
            SESSION.communicationManager.Logger("==== publish_actions refused", (int)LogLevel.error, "log");
            stepFailed.SetActive(true);
        }
        else
        {
            App.log("AskForPermission, permission given");
            SESSION.communicationManager.Logger("==== publish_actions is given", (int)LogLevel.error, "log");
            SESSION.vi.UpdateMass(mass);
            step2.SetActive(true);

            SESSION.matchManager.PublishAction();
        }
    }

    /// <summary>
    /// Share callback: a null result, an error, a cancel, an empty body or a body without post_id
    /// all show stepFailed. Only a non-empty post_id counts as success, which credits the mass,
    /// sends a shareDialog record to the backbone and shows step2.
    /// </summary>
    private void HandleResult(Facebook.Unity.IResult result)
    {
        step1.SetActive(false);
        App.log("result=" + result);
        string LastResponse = string.Empty;

        if (result == null)
        {
            LastResponse = "Null Response\n";
            stepFailed.SetActive(true);
        }
        else if (!String.IsNullOrEmpty(result.Error))
        {
            LastResponse = "Error Response:\n" + result.Error;
            App.log(LastResponse);
            stepFailed.SetActive(true);
        }
        else if (result.Cancelled)
        {
            LastResponse = "Cancelled Response:\n" + result.RawResult;
            App.log(LastResponse);
            stepFailed.SetActive(true);
        }
        else if (!String.IsNullOrEmpty(result.RawResult))
        {
            var serializedResult = Json.Deserialize(result.RawResult) as Dictionary<string, System.Object>;
            System.Object post_id_value;
            string post_id = string.Empty;
            if (serializedResult.TryGetValue("post_id", out post_id_value))
            { 
                post_id = post_id_value.ToString(); 
            }

            if (!string.IsNullOrEmpty(post_id))
            {
                LastResponse = "Success Response:\n" + result.RawResult;
                App.log(LastResponse);

                // Mass is credited locally first. The backbone record then repeats the link's id
                // along with the post id, picture key and mass, and its callback does nothing with
                // the reply.
                SESSION.vi.UpdateMass(this.mass);
                //Send update mass transaction
                SESSION.backboneService.Send(new PostPackData()
                                                    {
                                                        actionId = "shareDialog",
                                                        data = "{\"id\":\"" + this.shareDialogTimeStamp + 
                                                                "\",\"post_id\":\"" + post_id + 
                                                                "\",\"share_vary\":\"" + share_vary + 
                                                                "\",\"mass\":\"" + this.mass.ToString() + "\"}"
                                                    }, 
                                                    backboneCallback);

                step2.SetActive(true);
            }
            else
            {
                LastResponse = "Cancelled Response:\n" + result.RawResult;
                App.log(LastResponse);
                stepFailed.SetActive(true);
            }
        }
        else
        {
            LastResponse = "Empty Response\n";
            App.log(LastResponse);
            stepFailed.SetActive(true);
        }
    }

    private void backboneCallback(string json)
    {
    }

    /// <summary>
    /// Returns to game-kind selection when that was requested; otherwise it just clears
    /// SESSION.isCommunicationOnHold.
    /// </summary>
    public void CloseDialogAndContinue()
    {
        if (wantToSelectGame)
        {
            SESSION.menuManager.GoToMenuByName("GameKindSelect", null);
        }
        else
        {
            SESSION.isCommunicationOnHold = false;
        }
    }
}
