/*
 * Once a second, outside bootcamp, ranks top-level named amebas from the active items by cluster
 * max mass and writes the first numOfLeader into the places texts. Each row has an arrow rotated
 * to point from the local player toward that ameba.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// dir holds float.MinValue when no arrow applies, which is the case for the player's own row or
/// when no player exists.
/// </summary>
class LBRecord { public float mass; public string name; public float dir; }
public class LeaderBoard : MonoBehaviour {
  /// <summary>
  /// Rows are indexed into both places and arrows for each i below this value, so both arrays need
  /// at least that many entries.
  /// </summary>
  public int numOfLeader = 1;
  public Image[] arrows;
  public Text[] places;
  List<LBRecord> recs = new List<LBRecord>();
  
  void Start () {
    foreach(Text t in places) {
      t.text = string.Empty;
    }
    
    updateVisibility();
    StartCoroutine("updateLeaderboard");
  }
  
  IEnumerator updateLeaderboard() {
    while (true) {
      if (!SESSION.isBootcamp) {
        prepareNewRecords();
        updateVisibility();
        for (int i=0; i<numOfLeader; i++) {
          if (recs.Count > i) {
            // Rank padding: ranks 1 to 9 get two trailing spaces (for example "3  "), while 10 and
            // above get none.
            string pl = (i+1) > 9  ? (i+1).ToString() :  (i+1) + "  ";
            string rec = "<color=#FFF>" + pl + "</color> " + recs[i].name ;
            if (SESSION.isAdmin) {
              rec = rec + " " + Mathf.Round( recs[i].mass );
            }
            places[i].text =  rec;
            if (recs[i].dir != float.MinValue) {
              arrows[i].transform.eulerAngles = new Vector3(0,0,recs[i].dir );
            } else {
              // Disabled only until the next tick, when updateVisibility re-enables arrows for
              // existing rows if a player exists.
              arrows[i].enabled = false;
            }
          } else {
            // Rows past the number of records are blanked.
            places[i].text = "  ";
          }
        } // for
      } // not bc
      yield return new WaitForSeconds(1f);
    }
  }
  
  void prepareNewRecords() {
    float angle = 0;
    recs.Clear();
    List<Item> items = SESSION.gameManager.GetActiveItems();
    foreach (Item item in items) {
      if (item is SupremeAmeba) {
        SupremeAmeba sameba = item as SupremeAmeba;
        // Only amebas without a HostAmeba and with a non-empty Alias are listed. The name is
        // coloured by team from App.param.teamTextColor, or white for a negative team id, and the
        // owned gate count is appended when it is nonzero.
        if (sameba.HostAmeba == null ) {
          string name = sameba.Alias;
          if (!String.IsNullOrEmpty(name)) {
          
            string extra = sameba.Alias;
            if (sameba.ownedGatesNum != 0 ) {
              extra = extra + " <color=#FFFFFF>G:" + sameba.ownedGatesNum + "</color> ";
            }
            if (item is SupremeAmeba) {
              int teamId = (item as SupremeAmeba).GetTeamId();
              string color = "FFFFFF";
              if (teamId > -1) {
                color = GameUtils.ColorToHex( App.param.teamTextColor[teamId] );
              }
              extra = "<color=#" + color + ">" + extra + "</color>";
            }
            
            if (SESSION.isAdmin && item is Player) {
              extra += "<color=#B0F5FF>*</color>";
            }
            
            angle = findAngle(item);
            
            recs.Add( new LBRecord{ mass = sameba.GetMaxMassOfClaster(),  name = extra, dir = angle} );
          }
        }
      }
    }
    // Descending by mass, so the heaviest ameba gets rank 1.
    recs.Sort((x, y) => {
      return y.mass.CompareTo(x.mass);
    } );
  }
  
  void updateVisibility() {
    // The board's background image is hidden while there are no records.
    GetComponent<Image>().enabled =  !(recs.Count == 0);
    for(int i=0; i<arrows.Length; i++) {
      arrows[i].enabled = (i < recs.Count) && SESSION.gameManager.player != null;

    }
  }
  
  /// <summary>
  /// Returns the direction from the player to the item as a z rotation, measured counter-clockwise
  /// from +x. The up-referenced angle from Vector2.Angle runs 0 to 180, and cross.z equals dir.x,
  /// so directions to the right are mirrored. Examples: up gives 0 + 90 = 90, left gives 90 + 90 =
  /// 180, down gives 180 + 90 = 270, and right gives 270 + 90 = 360.
  /// </summary>
  float findAngle(Item item) {
    if (item == null) {
      return float.MinValue;
    }
    
    Player pl = SESSION.gameManager.player;
    if (pl == null) {
      return float.MinValue;
    }
    if (item.Equals(pl)) {
      return float.MinValue;
    }
    
    Vector2 dir = (item.transform.position - pl.transform.position).normalized;
    
    float angle = Vector2.Angle( new Vector2( dir.x, dir.y ), new Vector2(0,1) );
    Vector3 cross = Vector3.Cross( new Vector2( dir.x , dir.y ) , new Vector2(0,1));
    if (cross.z > 0) {
      angle = 360- angle;
    }
    
    return angle + 90f;
  }
}
