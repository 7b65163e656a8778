/*
 * Listens for messenger events while enabled and counts food eaten, supreme amebas eaten and gates
 * owned. After each change it compares the counters against the target dictionary of the mission
 * stone taken when "missionChanged" fires. Once every listed target is met, it calls
 * MissionCompleted, and it does not call it again until the next mission resets the counters.
 * While the session is in bootcamp mode, a coroutine started from OnEnable periodically sends
 * player and session statistics to the communication manager. The counters and the reached flag
 * are static, so every instance shares them.
 */
using UnityEngine;
using SimpleJSON;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Mission watcher.
/// 
///  Description: A class used in Mission Scene to watch the board and game situation.
///  Completion is checked against the targets of the current mission stone.
/// 
/// </summary>




public class MissionWatcher : MonoBehaviour {


    /// <summary>
    /// Public and static, so the reporting coroutine and any other reader see one shared value;
    /// resetCounters clears all three together.
    /// </summary>
    public static int amebasCounter;
    public static int foodCounter = 0;
    public static int gateCounter;

    /// <summary>
    /// Latch that stops checkCompletion from reporting the same mission twice; only resetCounters
    /// clears it.
    /// </summary>
    static  bool targetIsReachedAlready;

    /// <summary>
    /// Stays null until the first "missionChanged" event, so no completion check can succeed before
    /// then.
    /// </summary>
    MissionStone missionStone;
    
    void OnEnable(){
        Messenger.AddListener("playerEatFood", onPlayerEatFood);
        Messenger.AddListener("playerEatSuprimeAmeba", onPlayerEatSuprimeAmeba);
        Messenger.AddListener("missionChanged", onMissionChanged);
		Messenger<Dictionary<string, object>>.AddListener("gateChangedOwner", onGateChangedOwner); 
        // Each enable starts a new reporting loop, and that loop only runs while
        // SESSION.isBootcamp is true.
        StartCoroutine("reportBootcamp");
    }
    void OnDisable(){
        Messenger.RemoveListener("playerEatFood", onPlayerEatFood );
        Messenger.RemoveListener("playerEatSuprimeAmeba", onPlayerEatSuprimeAmeba);
        Messenger.RemoveListener("missionChanged", onMissionChanged);
		Messenger<Dictionary<string, object>>.RemoveListener("gateChangedOwner", onGateChangedOwner); 
        
    }

    /// <summary>
    /// Waits SESSION.reportingPeriod one-second steps (a period of 30 gives 30 waits), then
    /// rebuilds and sends the report. The bootcamp flag is checked only before each wait, so a
    /// report still goes out if the flag turns false during the wait.
    /// </summary>
    IEnumerator reportBootcamp()
    {
        Dictionary<string, string> reportCard = new Dictionary<string, string>();

        while (SESSION.isBootcamp)
        {
            for (int i = 0; i < SESSION.reportingPeriod; i++)
            {
                yield return new WaitForSeconds(1.0f);
            }

            // The same dictionary is reused, so it must be cleared first; otherwise Add would
            // throw on the repeated keys.
            reportCard.Clear();
            Player p = SESSION.gameManager.player;
            reportCard.Add("ver", App.param.appVersion);
            // When there is no player, the player fields fall back to "0"; food and amebas also
            // report "0" then, whatever the counters hold.
            reportCard.Add("mass", p == null ? "0" : Mathf.Round(p.GetMaxMassOfClaster()).ToString());
            reportCard.Add("acid", p == null ? "0" : Mathf.Round(p.getAcidAmount()).ToString());
            reportCard.Add("food", p == null ? "0" : foodCounter.ToString());
            reportCard.Add("amebas", p == null ? "0" : amebasCounter.ToString());
            // The session fields are sent whether or not a player exists.
            reportCard.Add("gn", SESSION.sm.GetGameNum().ToString());
            reportCard.Add("mis", SESSION.sm.GetCurrentMission().ToString());
            reportCard.Add("emass", Mathf.Round(SESSION.sm.GetExtraMass()).ToString());
            reportCard.Add("eacid", Mathf.Round(SESSION.sm.GetAcid()).ToString());

           

            SESSION.communicationManager.SendBootcampStat(reportCard);
        }

        yield return null;
    }

    /// <summary>
    /// Always casts "oldId" and "newId" as boxed ints, so a missing key or another type throws
    /// before anything is counted. When the player becomes the owner, gateCounter takes "newOwned";
    /// when the player loses ownership, it takes "oldOwned". Any other change only reruns the
    /// check.
    /// </summary>
    void onGateChangedOwner(Dictionary<string, object> data)
    {
        var oldId = (int)data["oldId"];
        var newId = (int)data["newId"];
        var p = SESSION.gameManager.player;
        if (p != null)
        {
            int ownerId = p.GetOwnerId();
            if (newId == ownerId)
            {
                gateCounter = (int)data["newOwned"];
                // The session's running gate total goes up by one, for example from 4 to 5, and
                // the new value is stored and broadcast.
                var n = SESSION.sm.GetGatesTotal();
                n += 1;
                SESSION.sm.SetGatesTotal(n);
                Messenger<int>.Broadcast("playerCaptureNewGate", n);
            }
            else if (oldId == ownerId)
            {
                gateCounter = (int)data["oldOwned"];
            }
        }
        checkCompletion();
    }

    void onMissionChanged()
    {
    	// Takes the new mission from SESSION and clears the counters, so progress from the
    	// previous mission never counts toward it.
    	missionStone = SESSION.currentMission;
        resetCounters();
    }

    void onPlayerEatFood()
    {
        foodCounter += 1;
        checkCompletion();
    }

    void onPlayerEatSuprimeAmeba()
    {
        amebasCounter += 1;
        checkCompletion();
    }

    void resetCounters()
    {
        foodCounter = 0;
        amebasCounter = 0;
        gateCounter = 0;
        targetIsReachedAlready = false;
    }


    /// <summary>
    /// Returns at the first target whose counter is below its value. Keys other than food, amebas,
    /// gate and gates are ignored, so an empty target completes at once. Example: with target
    /// {food:5, gate:2}, food 5 and gates 1, the check returns on gate; at gates 2 it latches and
    /// completes.
    /// </summary>
    void checkCompletion()
    {
        if (missionStone != null && !targetIsReachedAlready)
        {
            foreach (KeyValuePair<string, int> pair in missionStone.target)
            {
                if (pair.Key == "food" && foodCounter < pair.Value) return;
                if (pair.Key == "amebas" && amebasCounter < pair.Value) return;
                if (pair.Key == "gate" && gateCounter < pair.Value) return;
                if (pair.Key == "gates" && gateCounter < pair.Value) return;
                
            }
            
            targetIsReachedAlready = true;
            SESSION.gameManager.MissionCompleted();
             
        }
    }
}
