/*
 * Mission briefing: showMenu fills the target and award for SESSION.currentMission without
 * prefixes, because the static labels set in Start sit beside them.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class MissionDialog : MissionBaseDialog
{
    public Text title;
    public Text targetLabel;
    public Text awardLabel;

    public Text target;
    public Text award;

    private MissionStone missionStone;

    void Start()
    {
        title.text = App.text("mission_dialog_title");
        targetLabel.text = App.text("mission_target_label")+":";
        awardLabel.text = App.text("mission_award_label")+":";
    }

    public override void showMenu(object data = null)
    {
        missionStone = SESSION.currentMission;
        updateMissionTarget(target, missionStone);
        updateMissionAward(award, missionStone);
    }

    /// <summary>
    /// UI button action
    /// </summary>
    public void NextClicked()
    {
        // When the stone asks for help, the HelpDialog menu opens with the stone's helpId under
        // key "id" instead of starting the game; otherwise the game starts directly.
        if (missionStone.showHelp)
        {
            HelpKind helpId = missionStone.helpId;
            SESSION.menuManager.GoToMenuByName("HelpDialog", new Dictionary<string, object>() { { "id", helpId } });
        }
        else
        {
            SESSION.gameManager.StartGame(true);
        }
    }

}
