/*
 * Offers a choice when a mission is completed: take the current stone's award and end, or continue
 * to the next stone with its own target and award. showMenu reads SESSION.currentMission and looks
 * up the next stone. Both button handlers rely on those two cached stones, so showMenu must run
 * first.
 */
using UnityEngine;
using UnityEngine.UI;

public class MissionChallenge : MissionBaseDialog
{
    public Text title;
    public Text haveAChose;
    public Text awardCurrent;
    public Text or;
    public Text continueNext;
    public Text futureTarger;
    public Text futureAward;
    public Text endButtonLabel;
    public Text continueButtonLabel;

    private MissionStone cStone;
    private MissionStone nStone;

    public override bool isBlocked
    {
        get
        {
            return true;
        }
    }

    void Start()
    {
        title.text = App.text("mission_c_title");
        haveAChose.text = App.text("mission_c_chose");
        or.text = App.text("mission_c_or");
        continueNext.text = App.text("mission_c_continue_text");
        endButtonLabel.text = App.text("mission_c_end_button");
        continueButtonLabel.text = App.text("mission_c_continue_button");
    }

    public override void showMenu(object data = null)
    {
        cStone = SESSION.currentMission;
        nStone = MissionList.getNextMissionStoneById(cStone.id);
        
        // Each prefix is wrapped in rich-text color tags, so only the label takes the tag's color.
        updateMissionAward(awardCurrent, cStone, "<color=#00490CFF>" + App.text("mission_c_take") + ":</color> ");
        
        updateMissionTarget(futureTarger, nStone, "<color=#00490CFF>" + App.text("mission_target_label") + ":</color> ");

        updateMissionAward(futureAward, nStone, "<color=#00490CFF>" + App.text("mission_award_label") + ":</color> ");
    }

    public void endMissionClicked()
    {
        SESSION.gameManager.playerTakesMissionAward(cStone, nStone);
        SESSION.menuManager.HideMenu();
        // Leaving boot camp for a regular mission reloads the "main" scene; every other case
        // restarts the game in place.
        if (nStone != null && cStone.bootCamp && !nStone.bootCamp)
        {
            Application.LoadLevel("main");
        }
        else
        {
            SESSION.gameManager.StartGame(true);
        }
    }

    public void continueMissionClicked()
    {
        // The held item is released before switching to the next mission.
        SESSION.gameManager.player.unholdItem();
        SESSION.gameManager.SetNewMission(nStone, true);
        SESSION.menuManager.HideMenu();
    }

}
