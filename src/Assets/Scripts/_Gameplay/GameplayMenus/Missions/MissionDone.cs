/*
 * Completion screen: shows the award just earned and a note about boot camp progress, then routes
 * the player onward. showMenu caches the current and next stones, and continueButtonClicked reads
 * them.
 */
using UnityEngine;
using UnityEngine.UI;

public class MissionDone : MissionBaseDialog
{
    public Text title;
    public Text grantedAwardIntro;
    public Text award;
    public Text missionDonePostMessage;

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
        title.text = App.text("mission_done_title");
    }

    public override void showMenu(object data = null)
    {
        cStone = SESSION.currentMission;
        nStone = MissionList.getNextMissionStoneById(cStone.id);

        grantedAwardIntro.text = App.text("mission_done_award_message");

        updateMissionAward(award, cStone);

        // With a next stone, the note reflects boot camp state, either staying in it or leaving
        // it; with no next stone the note is cleared.
        if (nStone != null)
        {
            if (cStone.bootCamp && nStone.bootCamp)
            {
                this.missionDonePostMessage.text = App.text("mission_done_still_bootcamp");
            }
            else if (cStone.bootCamp && !nStone.bootCamp)
            {
                this.missionDonePostMessage.text = App.text("mission_done_end_bootcamp");
            }
        }
        else
        {
            missionDonePostMessage.text = string.Empty;
        }
    }

    public void continueButtonClicked()
    {
        // Routing: leaving boot camp loads the "main" scene. Otherwise, if the current stone
        // offers the next one, it becomes the mission and MissionDialog opens to brief it. In all
        // remaining cases, including no next stone, the game restarts.
        if (nStone != null)
        {
            if (cStone.bootCamp && !nStone.bootCamp)
            {
                Application.LoadLevel("main");
            }
            else if (cStone.offerNext)
            {
                SESSION.gameManager.SetNewMission(nStone, true);
                SESSION.menuManager.HideMenu();
                SESSION.menuManager.GoToMenuByName("MissionDialog", null);
            }
            else
            {
                SESSION.gameManager.StartGame(true);
            }
        }
        else
        {
            SESSION.gameManager.StartGame(true);
        }
    }
}
