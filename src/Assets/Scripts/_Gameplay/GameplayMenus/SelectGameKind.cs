/*
 * Game-kind selection screen shown between matches. showMenu disconnects Photon when not in a game
 * and schedules the Facebook login button. It also decides whether a daily bonus may be due and,
 * if so, swaps the Next button for a spinner while waitForConfig waits for configuration. The
 * chosen kind stays in currentGK until continuePressed stores it, informs the deathmatch
 * supervisor and hides the menu.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;

public class SelectGameKind : MenuBase
{
    public GameObject massMatch;
    public GameObject longGame;
    public GameObject nextButtonGO;
    public GameObject Spinner;
    public GameObject FbLoginButton;
    public GameObject insectSelectorContent;

    /// <summary>
    /// Set once the bonus menu has been opened, so later visits skip the bonus check.
    /// </summary>
    private bool bonusIsShownAlready = false;
    private GameKind currentGK;
    private bool loginInProgress = false;
    
    //Hack to correct loop of kind selector (on play same game)
    private bool updateDone = true;

    #region MENU BASE
    public override void showMenu(object data = null)
    {
        if (false == SESSION.isCommunicationOnHold) // we are not in the game
        {
            SESSION.photonManager.disconnect(true);
        }

        if (FbLoginButton != null)
        {
            FbLoginButton.SetActive(false);
            StartCoroutine("FbButtonWatcher");
        }

        // A bonus is due only if it has not yet been shown, the game runs on the Facebook canvas
        // with a stored uid other than "0", and the stored next-bonus date has passed.
        bool bonusDue = false == bonusIsShownAlready;
        if (bonusDue)
        {
            bonusDue = SESSION.isFBCanvas && SESSION.sm.GetStoredUid() != "0";
        }
        if (bonusDue)
        {
            DateTime nbDate = SESSION.sm.GetNextBonusDate();
            bonusDue = DateTime.Now > nbDate;
        }
        if (bonusDue)
        {
            showNextAndSpin(false);
            StartCoroutine("waitForConfig");
        }
        else
        {
            showNextAndSpin(true);
        }

        currentGK = SESSION.sm.GetGameKind();
        updateToggles();

        InsectSelector[] items = insectSelectorContent.GetComponentsInChildren<InsectSelector>();
        foreach (InsectSelector item in items)
        {
            item.updateStatus();
        }
    }

    private void showNextAndSpin(bool flag)
    {
        nextButtonGO.SetActive(flag);
        Spinner.SetActive(!flag);
    }

    /// <summary>
    /// Shows the login button after 2 seconds, and only for a Facebook network service with no
    /// logged-in user.
    /// </summary>
    private IEnumerator FbButtonWatcher()
    {
        yield return new WaitForSeconds(2.0f);
        if (SESSION.NetworkService.GetNetworkType() == NetworkServiceType.Facebook && false == SESSION.NetworkService.IsUserLoggedIn())
        {
            FbLoginButton.SetActive(true);
        }
    }

    /// <summary>
    /// Polls every 0.1 s, for at most 7 seconds, until config has arrived and the network type is
    /// Facebook. DailyBonus opens only if SESSION.isBonusReady, and the spinner is replaced by Next
    /// either way.
    /// </summary>
    private IEnumerator waitForConfig()
    {
        DateTime limitTime = DateTime.Now.AddSeconds(7);
        while (false == SESSION.isGameConfigReceived || SESSION.NetworkService.GetNetworkType() != NetworkServiceType.Facebook)
        {
            if (DateTime.Now > limitTime)
            {
                break;
            }
            yield return new WaitForSeconds(0.1f);
        }

        if (SESSION.isBonusReady)
        {
            SESSION.menuManager.GoToMenuByName("DailyBonus", null);
            bonusIsShownAlready = true;
        }

        showNextAndSpin(true);
        yield return null;
    }
    #endregion

    #region SELECT GAME
    public void selectGameKind(int gk)
    {
        // Ignored while updateToggles is setting toggle states, so currentGK keeps the value that
        // method is displaying.
        if (updateDone)
        {
            currentGK = (GameKind)gk;
            Debug.Log("SELECTED GK = " + gk);
        }
    }

    public void changeGameKindToggle(Toggle toggle)
    {
        if (updateDone)
        {
            toggle.isOn = true;
        }
    }
    #endregion

    #region BUTTONS
    public void continuePressed()
    {
        SESSION.sm.SetGameKind(currentGK);
        SESSION.deathmatchSupervisor.changeGameKind(currentGK);
        SESSION.menuManager.HideMenu();
        SESSION.isCommunicationOnHold = false;
    }
    #endregion

    #region UTILS

    private void updateToggles()
    {
        if (updateDone)
        {
            // updateDone is cleared while the toggles are set and restored afterwards; each toggle
            // is on only when its kind matches currentGK.
            updateDone = false;
            if (massMatch.GetComponentInChildren<Toggle>() != null)
            {
                massMatch.GetComponentInChildren<Toggle>().isOn = (currentGK == GameKind.massMatch);
            }

            if (longGame.GetComponentInChildren<Toggle>() != null)
            {
                longGame.GetComponentInChildren<Toggle>().isOn = (currentGK == GameKind.simpleLongRun);
            }
            updateDone = true;
        }
    }
    #endregion

    #region FB LOGIN

    public void FbPressing()
    {
        if (false == loginInProgress)
        {
            StartCoroutine(loginProcess(FbLoginButton));
        }
    }

    /// <summary>
    /// loginInProgress blocks a second run. The button hides one frame later, then login state is
    /// checked up to 20 times 0.5 s apart, about 10 seconds; if the user is still logged out, the
    /// button returns.
    /// </summary>
    private IEnumerator loginProcess(GameObject buttonGO)
    {
        loginInProgress = true;
        yield return null;
        buttonGO.SetActive(false);
        SESSION.NetworkService.Login();
        int count = 20;
        while (0 < count--)
        {
            if (SESSION.NetworkService.IsUserLoggedIn())
            {
                break;
            }
            yield return new WaitForSeconds(0.5f);
        }
        if (false == SESSION.NetworkService.IsUserLoggedIn())
        {
            buttonGO.SetActive(true);
        }
        loginInProgress = false;
    }
    #endregion
}
