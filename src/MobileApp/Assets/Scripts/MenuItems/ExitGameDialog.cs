/*
 * Blocking exit dialog. It shows the player's rounded extra mass and how that mass shrinks.
 * GameUtils.ShrinkenMassForDay is called with day indexes 0, 1 and 2 for the first 24 hours, after
 * 24 hours and after 48 hours. Titles are set once in Start; the figures are recomputed on every
 * showMenu.
 */
using UnityEngine;
using UnityEngine.UI;

public class ExitGameDialog : MenuBase {


    public Text title;
    public Text totalMassInfo;
    public Text infoMessage;
    public Text for24title;
    public Text for24text;
    public Text after24title;
    public Text after24text;
    public Text after48title;
    public Text after48text;

    /// <summary>
    /// Always blocked, so MenuManager inserts other requested menus beneath this one.
    /// </summary>
    public override bool isBlocked {
        get {
            return true;
        }
    }

    // Use this for initialization
    void Start () {
        title.text = App.text("exit_dialog_title");
        infoMessage.text = App.text("exit_shrink_info");
        for24title.text = App.text("exit_for24title") + ":";
        after24title.text = App.text("exit_after24title") + ":";
        after48title.text = App.text("exit_after48title") + ":";
    }

    public override void showMenu(object data = null) {
        
        float extraMass = Mathf.Round(SESSION.sm.GetExtraMass());
        totalMassInfo.text = App.text("exit_total_prefix") + ": " + extraMass;

        for24text.text =        "" + GameUtils.ShrinkenMassForDay(0, extraMass);
        after24text.text = "" + GameUtils.ShrinkenMassForDay(1, extraMass);
        after48text.text = "" + GameUtils.ShrinkenMassForDay(2, extraMass);
        
    }

    public void goBackButton() {
        SESSION.menuManager.GoBack();
    }
}
