/*
 * Help screen that shows two image-and-text panels for each HelpKind. The panels come from
 * HelpList.screens and from HelpItem children found by name under metadata; the mobile picture is
 * used on mobile platforms. showMenu picks one of three modes. An id in the data is stored as the
 * current help and shown without browsing. Other dictionary data browses from move_and_food, and
 * an introHelp key marks the intro flow. No data shows the stored current id. Browsing steps
 * through HelpList.GetPrevKindForId and GetNextKindForId, which return the same kind at either
 * end. Going past the last page, or pressing back in intro mode, starts the game; otherwise the
 * menu goes back.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


public class HelpDialog : MenuBase {

    public Text title;

    public Image image1;
    public Image image2;
    public Text text1;
    public Text text2;

    [SerializeField]
    private Transform metadata;
    [SerializeField]
    private GameObject backButton;
    [SerializeField]
    private GameObject prevButton;
    [SerializeField]
    private GameObject nextButton;

    private bool isBrowsing;
    private bool isIntro;

    private HelpKind currentKey;

	// Use this for initialization
	void Start () {
        title.text = App.text("help_dialog_title");
    }

    public override void showMenu(object data = null) {

        HelpKind id = SESSION.sm.GetCurrentHelpId();
        if (data != null) {
            Dictionary<string, object> r = data as Dictionary<string, object>;
            if (r.ContainsKey("id")) {
                // The id must arrive as a boxed int; any other boxed type throws
                // InvalidCastException.
                id = (HelpKind)(int)r["id"];
                SESSION.sm.SetCurrentHelpId(id);
                isBrowsing = false;
            } else if (r.ContainsKey("introHelp")) {
                isBrowsing = true;
                isIntro = true;
                id = HelpKind.move_and_food;
            } else {
                isBrowsing = true;
                isIntro = false;
                id = HelpKind.move_and_food;
            }
        } else {
            isBrowsing = false;
        }

        showHelpContent(id);
        if (isBrowsing) {
            backButton.SetActive(true);
            nextButton.SetActive(true);
            // Prev is hidden on the first page, where GetPrevKindForId returns the same kind.
            prevButton.SetActive(HelpList.GetPrevKindForId(id) != id);
        } else {
            // In this mode Next keeps its current state, and pressing it always starts the game.
            backButton.SetActive(false);
            prevButton.SetActive(false);
        }
        currentKey = id;

    }

    private void showHelpContent(HelpKind key) {
        if (HelpList.screens.ContainsKey(key)) {            
            List<string> parts = HelpList.screens[key];
            // Each screen needs at least two child names. A missing child leaves the previous
            // sprite and text in that slot.
            Transform part = metadata.FindChild(parts[0]);
            if (part != null) {
                HelpItem item = part.GetComponent<HelpItem>();
                image1.sprite = Application.isMobilePlatform ? item.pic_mobile : item.pic;
                text1.text = App.text(item.textBundle);
            }
            part = metadata.FindChild(parts[1]);
            if (part != null) {
                HelpItem item = part.GetComponent<HelpItem>();
                image2.sprite = Application.isMobilePlatform ? item.pic_mobile : item.pic;
                text2.text = App.text(item.textBundle);
            }
        }
    }


    public void BackClicked() {
        if (isIntro) {
            SESSION.gameManager.StartGame(true);
        } else {
            SESSION.menuManager.GoBack();
        }
    }

    public void PrevClicked() {
        HelpKind key = HelpList.GetPrevKindForId(currentKey);
        // Already on the first page: only the prev button is hidden.
        if (key == currentKey) {
            prevButton.SetActive(false);
        } else {
            currentKey = key;
            nextButton.SetActive(true);
            prevButton.SetActive(currentKey != HelpList.GetPrevKindForId(currentKey));
            showHelpContent(currentKey);
        }
    }


    public void NextClicked() {
        if (isBrowsing) {
            HelpKind key = HelpList.GetNextKindForId(currentKey);
            // The next kind equals the current one only on the last page, so Next leaves help from
            // there.
            if (key == currentKey) {
                if (isIntro) {
                    SESSION.gameManager.StartGame(true);
                } else {
                    SESSION.menuManager.GoBack();
                }
            } else {
                currentKey = key;
                prevButton.SetActive(currentKey != HelpList.GetPrevKindForId(currentKey));
                showHelpContent(currentKey);
            }
        } else {
            // Non-browsing help always leads straight into the game.
            SESSION.gameManager.StartGame(true);
        }
    }
}
