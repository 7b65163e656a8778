/*
 * Daily bonus screen with two phases. Every showMenu returns to the intro phase, with picture,
 * text, consent toggle and send button. Confirming with the toggle on switches to the final phase
 * and asks the network service to send the daily bonus; the back button then appears ten seconds
 * later. Declining goes straight back.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class GetBonusMenu : MenuBase {

	public Text title;

	public GameObject intoPicture;
	public Text introText;

	public GameObject finalPicture;
	public Text finalText;

    public GameObject toggleBlock;
    public GameObject sendButton;
    public GameObject backButton;

    private bool introPhase = true;

	// Use this for initialization
	void Start () {
		title.text = App.text("daily_title");
		introText.text = App.text("daily_intro_text", "mass", App.param.defaultMassForNotif.ToString());
		finalText.text = App.text("daily_how_to_receive");
	}

    public override void showMenu(object data = null) {
        // Hidden on every show, so the final phase always waits again before the player can leave.
        backButton.SetActive(false);
        introPhase = true;
        updateView();
    }

    public void EscapePressed() {
        SESSION.menuManager.GoBack();
    }

    public void SendPressed(Toggle yesFlag) {
        if (yesFlag.isOn) {
            introPhase = false;
            updateView();
            SESSION.NetworkService.SendDailyBonus();
        } else {            
            SESSION.menuManager.GoBack();
        }
    }

    private void updateView() {
        intoPicture.SetActive(introPhase);
        introText.gameObject.SetActive(introPhase);
        sendButton.SetActive(introPhase);
        toggleBlock.SetActive(introPhase);
        finalPicture.SetActive(!introPhase);
        finalText.gameObject.SetActive(!introPhase);
        // Skips the delay when the back button is already showing.
        if (!introPhase && !backButton.activeInHierarchy) {
            StartCoroutine("showBackButtonAfterDelay");
        }
    }

    IEnumerator showBackButtonAfterDelay() {
        yield return new WaitForSeconds(10f);
        backButton.SetActive(true);
    }

}
