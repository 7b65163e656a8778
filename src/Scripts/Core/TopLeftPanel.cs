/*
 * Builds the top-left status line for the local player: alias, mass and acid, with "(max)" at the
 * insect's acid limit, plus mission counters and score while a mission is active. Messenger events
 * update local copies of mass and acid and rebuild the line; the subscriptions are paired with
 * OnEnable and OnDisable.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TopLeftPanel : MonoBehaviour {

  public Text label;

  private float acidAmount = 0;
  private int capturedGates = 0;

  /// <summary>
  /// Shown as 10 until the first playerMassChanged event arrives.
  /// </summary>
  private int mass = 10;
  
  void OnEnable() {
    Messenger.AddListener("playerEatFood",  changeLabel );
    Messenger.AddListener("playerEatSuprimeAmeba",  changeLabel );
    Messenger.AddListener("playerScoreChanged",  onPlayerScoreChanged );
    Messenger<int>.AddListener("playerMassChanged",  onPlayerMassChanged );
    Messenger<int>.AddListener("playerAcidChanged",  onPlayerAcidChanged );
    Messenger<Dictionary<string, object>>.AddListener( "gateChangedOwner", onGateChangedOwner );
    Messenger.AddListener("missionChanged", onMissionChanged);
  }

  void OnDisable() {
    Messenger.RemoveListener("playerEatFood",  changeLabel );
    Messenger.RemoveListener("playerEatSuprimeAmeba",  changeLabel );
    Messenger.RemoveListener("playerScoreChanged",  onPlayerScoreChanged );
    Messenger<int>.RemoveListener("playerMassChanged",  onPlayerMassChanged );
    Messenger<int>.RemoveListener("playerAcidChanged",  onPlayerAcidChanged );
    Messenger<Dictionary<string, object>>.RemoveListener( "gateChangedOwner", onGateChangedOwner );
    Messenger.RemoveListener("missionChanged", onMissionChanged);
  }
  
  void Start () {
    label.text = string.Empty;
  }

  void onMissionChanged() {
    changeLabel();
  }
    
  void onPlayerScoreChanged() {
    changeLabel();
  }
  
  void onPlayerMassChanged(int nmass) {
    mass = nmass;
    changeLabel();
  }
  
  void onPlayerAcidChanged(int acid) {
    this.acidAmount = acid;
    changeLabel();
  }

  /// <summary>
  /// Stores the player's owned-gate count from whichever side of the transfer the player is on. The
  /// new-owner side is checked first, so newOwned wins when both ids match. The label is not
  /// rebuilt here.
  /// </summary>
  void onGateChangedOwner(Dictionary<string, object> data) {
    int oldId = (int)data["oldId"];
    int newId = (int)data["newId"];
    string gn = data["gn"].ToString();
    Player pl = SESSION.gameManager.player;
    if (pl != null ) {      
      int id = pl.GetOwnerId();
      if (newId == id) {
        capturedGates = (int)data["newOwned"];
      } else if (oldId == id) {
        capturedGates = (int)data["oldOwned"];
      }
    }
  }
  
  void changeLabel() {
    // The acid limit comes from the currently stored insect type; for example, with a limit of 50
    // and acid of 50 the text shows "50(max)".
    float limit = InsectLimits.limits[ SESSION.sm.GetInsectType() ].maxAcid;
    string extra = this.acidAmount >= limit ? "(max)" : string.Empty;
    
    MissionStone mstone = SESSION.currentMission;
    
    label.text = SESSION.alias  + "  " + App.text("mass") + ": "+ this.mass + "   " + App.text("acid") + ": " + this.acidAmount + extra + "   " ;
    // The food and amebas counters appear only when the mission target has those keys. The score
    // uses the "n0" format, which adds culture-dependent group separators with no decimals.
    if (mstone != null) {
      if ( mstone.target.ContainsKey( "food" ) ) {
        label.text = label.text + App.text( "food" ) + ": " + MissionWatcher.foodCounter + "   ";
      }
      if ( mstone.target.ContainsKey( "amebas" ) ) {
        label.text = label.text + App.text( "amebas" ) + ": " + MissionWatcher.amebasCounter + "   ";
      }
      label.text = label.text + App.text("score") + ": " + SESSION.matchManager.playerIntScore().ToString("n0");
    }
  }
}
