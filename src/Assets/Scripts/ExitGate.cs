/*
 * Runs a mission exit zone. A once-per-second loop shows the panel only when the match has a
 * mission exit, updates the save-now and save-more texts from the player's largest mass, and
 * scales the gate. When the master player stays inside for two seconds, the player exits with the
 * calculated mass.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class ExitGate : MonoBehaviour {
	public Text title;
	public Text saveNowMessage;
	public Text saveMoreMessage;

	public Transform panelTransform;

	public GameObject particles;

	private bool isExiting = false;

	void Start () {
		particles.SetActive (false);
		title.text = App.text ("mission_exit_sign");
		StartCoroutine ("watchForMass");
	}

	void OnTriggerEnter2D( Collider2D other ){
		Player p=other.gameObject.GetComponent<Player>();
		if(p==null || p.IsMaster()==false || SESSION.matchManager.isHasMissionExit()==false){
			return;
		}
		// Started by name so that leaving the trigger can stop the same pending check by name.
		StartCoroutine ("checkStaying");
		isExiting = true;
		particles.SetActive (true);
	}

	void OnTriggerExit2D( Collider2D other ){
		Player p=other.gameObject.GetComponent<Player>();
		if(p==null || p.IsMaster()==false){
			return;
		}
		isExiting=false;
		StopCoroutine("checkStaying");
		particles.SetActive (false);
	}
	
	private IEnumerator checkStaying(){
		// The player must still be inside after two seconds; leaving earlier stops this coroutine
		// and clears isExiting.
		yield return new WaitForSeconds (2);
		if (isExiting == true && SESSION.gameManager.player!=null) {
			particles.SetActive (false);
			Player p = SESSION.gameManager.player;
			float emass=GameUtils.calcMassToExit (p.GetMaxMassOfClaster (false));
			p.ExitMission(emass);
			// The exit dialog opens only when stored extra mass is nonzero.
			if(SESSION.sm.GetExtraMass()!=0){
				SESSION.menuManager.GoToMenuByName("exitGameDialog", null);
			}
		}

	}

	private IEnumerator watchForMass(){
		while(true){
			panelTransform.gameObject.SetActive(SESSION.matchManager.isHasMissionExit());
			if(SESSION.gameManager.player!=null){
				float maxMass=SESSION.gameManager.player.GetMaxMassOfClaster(false);
				float massToExit=GameUtils.calcMassToExit (maxMass);
				float nextMassToExit=GameUtils.calcNextMassToExit(maxMass);
				saveMoreMessage.gameObject.SetActive(massToExit!=nextMassToExit);
				saveNowMessage.text=App.text("exit_you_save_now","mass",massToExit.ToString());
				saveMoreMessage.text=App.text("exit_you_save_more","mass",nextMassToExit.ToString());
				// Scale grows with the magnitude of mass: 1000 gives 3/1.5-1 = 1, while 10 gives
				// about -0.33 and is clamped to 0.3.
				float sc=Mathf.Clamp(Mathf.Log10(maxMass)/1.5f-1f,0.3f,2.5f);
				transform.localScale=new Vector3(sc,sc,1);
			}
			yield return new WaitForSeconds(1);
		}
	}
}
