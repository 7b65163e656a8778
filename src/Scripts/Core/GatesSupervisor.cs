/*
 * Spawns a fixed layout of gates as networked scene objects, keeps their scale in step with the
 * player's cluster mass, and turns "gateChangedOwner" messages into on-screen notices. Start
 * launches three endless coroutines: createGates polls every second, checkGateScales every 0.3 s
 * and watchForReleasedGates every 5 s. The message handler puts lost gates into releasedGates, and
 * the watcher empties that list in batches, so several losses within one window give a single
 * message. Awake publishes the instance as SESSION.gatesSupervisor, where the public lookups
 * (count by owner, find by name, nearest capturable) can be reached.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Layout template for one gate: its name is used for lookup and in messages, and its location and
/// rotation are copied onto the Gate component before SetUpPosition runs.
/// </summary>
public struct GateInitParam {
  public string name;
  public float xLocation;
  public float yLocation;
  public float initRotation;
}

public class GatesSupervisor : MonoBehaviour {
  /// <summary>
  /// Seven gates: three along the top (y = 1, rotation 0), two on the left (x = -1, rotation 90)
  /// and two on the right (x = 1, rotation -90).
  /// </summary>
  List<GateInitParam> gates = new List<GateInitParam>(){
    new GateInitParam(){name="Top Left"  , xLocation=-1f, yLocation= 1.0f, initRotation= 0f    },
    new GateInitParam(){name="Top"       , xLocation= 0f, yLocation= 1.0f, initRotation= 0f    },
    new GateInitParam(){name="Top Right" , xLocation= 1f, yLocation= 1.0f, initRotation= 0f    },
    
    new GateInitParam(){name="Far Left"  , xLocation=-1f, yLocation=-1f, initRotation= 90f},
    new GateInitParam(){name="Left"      , xLocation=-1f, yLocation= 0.0f, initRotation= 90f},    
    new GateInitParam(){name="Far Right" , xLocation= 1f, yLocation=-1f, initRotation=-90f},
    new GateInitParam(){name="Right"     , xLocation= 1f, yLocation= 0.0f, initRotation=-90f},
  };
  
  public GameObject GatePrefab;
  public Transform gatesHost;
  /// <summary>
  /// Gate names lost since the last watcher pass; a name is added at most once per batch, and
  /// watchForReleasedGates clears the list.
  /// </summary>
  List<string> releasedGates = new List<string>();
  /// <summary>
  /// Mass and gate count from the last rescale; checkGateScales recomputes only when either one
  /// differs, and these starting values make the first known mass trigger a pass.
  /// </summary>
  float prevMass = -1;
  int prevGatesNum = 0;
  
  /// <summary>
  /// Subscription is paired with OnDisable, so a disabled supervisor stops queuing releases and
  /// showing ownership notices.
  /// </summary>
  void OnEnable() {
    Messenger<Dictionary<string, object>>.AddListener( "gateChangedOwner", onGateChangedOwner );
  }

  void OnDisable() {
    Messenger<Dictionary<string, object>>.RemoveListener( "gateChangedOwner", onGateChangedOwner );
  }

  void Awake() {
    SESSION.gatesSupervisor = this;
  }
  
  void Start () {
    StartCoroutine("createGates");
    StartCoroutine("checkGateScales");
    StartCoroutine("watchForReleasedGates");
  }
  
  /// <summary>
  /// Expects integer "oldId" and "newId" entries and a "gn" gate name; a newId of 0 queues the name
  /// for the batched release message, and any other id goes to the ownership-loss check.
  /// </summary>
  void onGateChangedOwner(Dictionary<string, object> data) {
    int oldId = (int)data["oldId"];
    int newId = (int)data["newId"];
    string gn = data["gn"].ToString();
    App.log("####Received onGateChangedOwner. " + gn + ", oldId:" + oldId + ", newId:" + newId);
    if (newId == 0 ){ // gate lost
      if (!releasedGates.Contains( gn )) {
        releasedGates.Add( gn );
      }
    } else {
      onGateOwnershipChanged( data);
    }
  }
  
  void Update () {
    
  }
  
  /// <summary>
  /// After a one-second delay this loops forever, waiting each pass until a room exists. Only the
  /// master client spawns, and only when gatesHost has no children, so the spawn repeats whenever
  /// that count drops back to zero.
  /// </summary>
  IEnumerator createGates() {
    yield return new WaitForSeconds(1f);
    
    while (true) {
      while (PhotonNetwork.room == null) {
        yield return null;
      }

      if (PhotonNetwork.isMasterClient ) {
        int num = getGatesNum();
        if (num == 0 ) { // first time
          foreach(GateInitParam g in gates) {
        
            // Spawned off-field at (-100, -100, -100); the real placement comes from SetUpPosition
            // once the layout values are set.
            Vector3 pos = new Vector3( -100f, -100f, -100f);
            GameObject gateGO = (GameObject)PhotonNetwork.InstantiateSceneObject(
              GatePrefab.name,
              pos,
              Quaternion.identity,
              0, 
              new object[]{ /* no params*/ } );
        
            Gate gate = gateGO.GetComponent<Gate>();
            gate.gateName = g.name;
            gate.initRotation = g.initRotation;
            gate.xLocation = g.xLocation;
            gate.yLocation = g.yLocation;
            gate.SetUpPosition();
          
            gateGO.SetActive(true);
          } // foreach
        } // # gates
        
      }//  masterClient

      yield return new WaitForSeconds(1f);
    } // while
  }
  
  /// <summary>
  /// Counts children of gatesHost whose Gate has currentOwnerId equal to id; children without a
  /// Gate are skipped, and 0 is returned when none match.
  /// </summary>
  public int CountGateOwnerByActor(int id) {
    int total = 0;
    foreach (Transform t in gatesHost) {
      Gate gate = t.GetComponent<Gate>();
      if (gate != null && gate.currentOwnerId == id) {
        total ++;
      }
    }
    return total;
  }
  
  /// <summary>
  /// Linear scan of gatesHost children; returns the first gate with a matching gateName, or null
  /// when none matches.
  /// </summary>
  public Gate FindGateByName( string name ) {
    foreach (Transform t in gatesHost) {
      Gate gate = t.GetComponent<Gate>();
      if (gate.gateName == name) {
        return gate;
      }
    }
    return null;
  }
  
  // maxDistance - будем искать только те гейты, после захвата которых мы окажемся ближе чем maxDistance.
  // Если не указан maxDistanse, то ищем ближайший, любой
  // Но только те, за которые можем сражаться (те, на которых уже достаточно наших амеб, уже выбывают из поиска)
  public Gate FindClosestCapturableGate( SupremeAmeba sameba, float maxDistance = float.MaxValue) {
    // A gate qualifies when its currentOwnerAmount is below half the ameba's mass and it is nearer
    // than maxDistance. Among qualifying gates the nearest is kept, and ties keep the one found
    // first because the comparison is strict. Example: mass 25 gives RoundToInt(12.5) = 12, so a
    // gate held by 12 is skipped and one held by 11 qualifies. Returns null when no gate
    // qualifies.
    Gate gate = null;
    int amebaMass = Mathf.RoundToInt( sameba.GetMass() / 2f );
    Gate targetGate = null;
    float closestdistFromTargetGateToEnemy = 0f;
    foreach (Transform g in gatesHost) {
      gate = g.GetComponent<Gate>();
      float distGateToEnemy = Vector3.Distance(sameba.transform.position, gate.transform.position);
      
      if ( targetGate == null && gate.currentOwnerAmount < amebaMass && distGateToEnemy < maxDistance) {
        targetGate = gate;
        closestdistFromTargetGateToEnemy = distGateToEnemy; // дистанция до гейта от врага
      } else if ( targetGate != null /* нашли какой-то, неважно какой*/ && gate.currentOwnerAmount < amebaMass && distGateToEnemy < maxDistance && distGateToEnemy < closestdistFromTargetGateToEnemy) {
        targetGate = gate;
        closestdistFromTargetGateToEnemy = distGateToEnemy; // дистанция до гейт от врага
      }
      else {
        // closest is not suitable for our money
      }
    }
    return targetGate;
  }

  // по которому структура меняет свой размер
  IEnumerator checkGateScales() {
    while (true) {
      int gnum = getGatesNum();
      // Mass is 0 when no player exists, and the whole rescale is then skipped.
      float mass = SESSION.gameManager.player != null ? SESSION.gameManager.player.GetMidMassOfClaster() : 0;
      if (mass != 0) { // player is known
        if (prevMass != mass || prevGatesNum != gnum) { // need to recalculate scales
          prevMass = mass;
          prevGatesNum = gnum;
          // Example: mass 100 gives log10 = 2, and 2 / 2.5 = 0.8; mass 10 gives 0.4, clamped up to
          // 0.75; mass 10^7 gives 2.8, clamped down to 2.5. Z stays at 1.
          float scale = Mathf.Clamp(Mathf.Log10(mass) / 2.5f ,0.75f, 2.5f);
          foreach (Transform child in gatesHost) {
            child.localScale = new Vector3(scale, scale, 1f);
          }
        }
      } // mass !=0
      yield return new WaitForSeconds(0.3f);
    }
  }
  

  /// <summary>
  /// Every 5 s it joins the queued names with ", " (for example "Top, Left") and clears the list
  /// before notifying, so names added later go into the next batch.
  /// </summary>
  IEnumerator watchForReleasedGates() {
    while (true) {
      if (releasedGates.Count > 0) {
        int releasedNum = releasedGates.Count;
        string names;
        if (releasedNum > 1) {
          names = string.Join(",", releasedGates.ToArray() );
          names = names.Replace(",", ", ");
        } else {
          names = releasedGates[0];
        }
        releasedGates.Clear();
        onGatesReleased(releasedNum, names);
      }
      yield return new WaitForSeconds(5f);
    }
  }
  
  /// <summary>
  /// The text key depends on whether one gate or several were released. With no player the batch is
  /// dropped, because the queue has already been cleared.
  /// </summary>
  void onGatesReleased(int num, string names) {
    if (SESSION.gameManager.player != null ) { 
      string msg;
      if (num == 1) {
        msg = App.text("oneGateReleased", "gateName", names);
      } else {
        msg = App.text("manyGatesReleased", "gatesNames",names);
      }
      SESSION.menuManager.showMessage( 
        new MessageData{
          id = "gatesReleased", 
          noDuplicates = false, 
          text = msg,
          secToWait = 8
        } 
      ); 
    }
  }
  
  /// <summary>
  /// Shows a notice only when the previous owner id matches the local player's owner id and the new
  /// owner resolves to a SupremeAmeba, whose Alias is put into the text.
  /// </summary>
  void onGateOwnershipChanged(Dictionary<string, object> data) {
    int newId = (int)data["newId"];
    int oldId = (int)data["oldId"];
    string gn = data["gn"].ToString();
    // теряем контрол над этим гейтом.
    // ! на самом деле это могут быть рипликант клоны игрока, утерявшие контрол.
    // попытаемся определить - кто захватил
    if (SESSION.gameManager.player != null && oldId == SESSION.gameManager.player.GetOwnerId() ) {
      SupremeAmeba alien = SESSION.gameManager.FindSuprimeAmebaById(newId);
      if (alien != null ) {
        string alias = alien.Alias;
        string msg = App.text("gateLostToSomeone",  new Dictionary<string, string>() { {"gateName", gn}, {"alias", alias} }  );
        SESSION.menuManager.showMessage( new MessageData{id = "gateIsLost", noDuplicates = false, text = msg, secToWait = 6} );
      }
    }
  }

  int getGatesNum() {
    // The gate count is the number of child transforms under gatesHost.
    return gatesHost.childCount;
  }
}
