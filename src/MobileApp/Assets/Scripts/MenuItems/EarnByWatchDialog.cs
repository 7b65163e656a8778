/*
 * Dialog that offers acid for watching a Unity Ads video. showMenu reads acid per watch from
 * App.param and optional settings from a dictionary, then opens step1. Each step (intro, success,
 * skipped, failed) opens through activateStep. It hides the other steps and starts a coroutine
 * that waits up to about 800 ms for an ad in the zone. The Go button then appears either way; the
 * earn toggle and text appear only if an ad is ready. With the toggle on, Go plays the ad and
 * routes the finish, skip and fail callbacks to the matching step. With it off, the dialog closes:
 * it either moves to game selection or clears the communication hold.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;


public class EarnByWatchDialog : MenuBase {
    
    public GameObject step1;    
    public GameObject step2;    

    public GameObject skipStep;
    public GameObject failStep;

    public GameObject GoButton;

    public Text earn_text;
    public Text success_text;
    public Text skip_text;
    public Text fail_text;

    public Toggle toggle;
    private float acidPerWatch;
    private bool wantToSelectGame;

    private GameObject currentStep;

    /// <summary>
    /// Replaced by a "zoneId" in showMenu data and kept for later shows that omit it;
    /// wantToSelectGame likewise keeps its last value.
    /// </summary>
    private string adZoneId = "defaultZone";



    public override void showMenu(object data = null) {
        earn_text.text = string.Empty;
        acidPerWatch = App.param.acidPerWatch;
        if (data != null) {
            // Data must be a Dictionary<string, object>. Any other type makes r null, and
            // ContainsKey then throws.
            Dictionary<string, object> r = data as Dictionary<string, object>;
            if (r.ContainsKey("wantToSelectGame")) {
                wantToSelectGame = (bool)r["wantToSelectGame"];
            }
            if (r.ContainsKey("zoneId")) {
                adZoneId = r["zoneId"].ToString();
            }
        }
        activateStep(step1, "do_you_want_to_earn_step1");
    }

    public void nextButtonPressed() {
        if (toggle.isOn) {
            UnityAdsHelper.ShowAd(adZoneId);
            toggle.gameObject.SetActive(false);
            earn_text.gameObject.SetActive(false);
            success_text.gameObject.SetActive(false);
            UnityAdsHelper.onFinished = OnFinished;
            UnityAdsHelper.onSkipped = OnSkipped;
            UnityAdsHelper.onFailed = OnFailed;
        } else {
            // Only the first decline on step1 is recorded, while lastAdUncheck is still MinValue;
            // declines on later steps just close.
            if (currentStep == step1 && SESSION.lastAdUncheck == DateTime.MinValue) {
                // Player not interested in ad
                SESSION.lastAdUncheck = DateTime.Now;
            }
            CloseDialogAndContinue();
        }
    }
    

    private void activateStep(GameObject step, string bundle) {
        currentStep = step;
        hideAllSteps();
        step.SetActive(true);
        success_text.text = App.text("acid_earned_notification", "num", acidPerWatch.ToString());
        skip_text.text = App.text("acid_skip_notification", "num", acidPerWatch.ToString());
        success_text.gameObject.SetActive(true);
        skip_text.gameObject.SetActive(true);
        fail_text.gameObject.SetActive(true);
        
        GoButton.SetActive(false);
        StartCoroutine(checkReadyAfterDelay(bundle));
    }

    private IEnumerator checkReadyAfterDelay(string bundle) {
        // Polls every 0.1 s and stops early once an ad is ready. After about 800 ms the Go button
        // shows regardless.
        DateTime limit = DateTime.Now.AddMilliseconds(800);
        while (DateTime.Now < limit) {
            yield return new WaitForSeconds(.1f);
            if (UnityAdsHelper.IsReady(adZoneId)) {
                break;
            }
        }
        GoButton.SetActive(true);
        if (UnityAdsHelper.IsReady(adZoneId)) {
            earn_text.gameObject.SetActive(true);
            // The toggle is pre-ticked only after afterMatchCheckboxMaratory seconds have passed
            // since the recorded decline. For example, with 3600 and a decline at 10:00, it stays
            // unticked until 11:00. With no decline recorded, it is always ticked.
            toggle.isOn = DateTime.Now > SESSION.lastAdUncheck.AddSeconds(App.param.afterMatchCheckboxMaratory);
            toggle.gameObject.SetActive(true);
            earn_text.text = App.text(bundle, "num", acidPerWatch.ToString());
        } else {
            toggle.isOn = false;
            toggle.gameObject.SetActive(false);
            earn_text.text = string.Empty;
        }
    }

    

    private void hideAllSteps() {
        step1.SetActive(false);        
        step2.SetActive(false);        
        skipStep.SetActive(false);
        failStep.SetActive(false);
    }

    private void OnSkipped() {
        Debug.Log("UnityAds ad skipped");
        activateStep(skipStep, "do_you_want_to_earn_step1");
    }

    private void OnFailed() {
        Debug.Log("UnityAds ad failed");
        activateStep(failStep, "do_you_want_to_earn_step1");
    }

    private void OnFinished() {
        // Acid is credited before the success step is shown.
        SESSION.vi.UpdateAcid(acidPerWatch);        
        activateStep(step2, "do_you_want_to_earn_step2");

    }

    private void CloseDialogAndContinue() {
        if (wantToSelectGame) {
            SESSION.menuManager.GoToMenuByName("GameKindSelect");
        } else {
            SESSION.isCommunicationOnHold = false;
        }
    }

}
