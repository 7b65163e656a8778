/*
 * Once the full game config is received, polls every 0.2 s the stored acid, extra mass and
 * preferred region. When any of them changes it rewrites the store label and calls SavePlayerInBB.
 * On every pass it also refreshes the star and medal icons.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TopRightPanel : MonoBehaviour {

  public Text label;
  public Text starNum;
  public Text medalNum;
  
  public GameObject star1;
  public GameObject star2;
  public GameObject medal1;
  public GameObject medal2;
  
  
  /// <summary>
  /// -1 and empty starting values differ from the first polled values in the usual case, so the
  /// first pass writes the label and saves.
  /// </summary>
  private float acidAmount = -1;
  private float mass = -1;
  private string region = string.Empty;
  
  private int prevStars = -1;
  private int prevMedal = -1;

  void Start () {
    label.text = string.Empty;
    
    StartCoroutine("updateLabelWatcher");
  }
  
  // Подсчет звезд
  IEnumerator updateLabelWatcher() {
    // ждем пока будет получен фулл конфиг
    while (!SESSION.isGameConfigReceived) {
      yield return null;
    }
    
    while (true) {
      // Values are rounded before comparing, so fractional drift does not cause a save.
      float ac = Mathf.Round (SESSION.sm.GetAcid() );
      float am = Mathf.Round (SESSION.sm.GetExtraMass() );
      string reg = SESSION.sm.GetPreferableRegion();
      // проверяем что значения изменились, тогда нужно будет обновить
      if (ac != this.acidAmount || am != this.mass || reg != this.region) {
        this.acidAmount = ac;
        this.mass = am;
        this.region = reg;
        changeLabel();
        SESSION.communicationManager.SavePlayerInBB();
      }
      
      // set meadal and star awards
      checkAwards();
      
      yield return new WaitForSeconds(0.2f);
    }
  }
  
  /// <summary>
  /// Icons are redrawn only when either count changes, and the -1 starting values force the first
  /// draw. Zero shows no icon, one shows one icon and two show two icons. Three or more show one
  /// icon plus a number, so 5 stars show star1 with "5".
  /// </summary>
  void checkAwards() {
    int starsNum = SESSION.sm.GetStars();
    int medalsNum = SESSION.sm.GetMedals();
    // only when we changed awards number
    if (starsNum != prevStars || medalsNum != prevMedal) {
      prevStars = starsNum;
      prevMedal = medalsNum;
      if (starsNum < 3 ) {
        starNum.gameObject.SetActive(false);
        if (starsNum == 0) {
          star2.SetActive(false);
          star1.SetActive(false);
        } else if (starsNum == 1) {
          star2.SetActive(false);
          star1.SetActive(true);
        } else if (starsNum == 2) {
          star2.SetActive(true);
          star1.SetActive(true);
        }
      } else {
        // show special sign because we have alot of stars
        starNum.gameObject.SetActive(true);
        starNum.text = starsNum.ToString();
        star2.SetActive(false);
        star1.SetActive(true);
      }
      
      if (medalsNum < 3 ) {
        medalNum.gameObject.SetActive(false);
        if (medalsNum == 0) {
          medal2.SetActive(false);
          medal1.SetActive(false);
        } else if (medalsNum == 1) {
          medal2.SetActive(false);
          medal1.SetActive(true);
        } else if (medalsNum == 2) {
          medal2.SetActive(true);
          medal1.SetActive(true);
        }
      } else {
        // show special sign because we have alot of medals
        medalNum.gameObject.SetActive(true);
        medalNum.text = medalsNum.ToString();
        medal2.SetActive(false);
        medal1.SetActive(true);
      }
    } // we have a new values
  }
  
  void changeLabel() {
    string text = string.Empty;
    // Shows the stored mass and acid in the short form from GameUtils.getFloatStringShort.
    label.text = text + "    " + App.text("in_store")+ " - " + App.text("mass") + ":"+ GameUtils.getFloatStringShort(mass) + "   " + App.text("acid") +":" + GameUtils.getFloatStringShort(acidAmount) + "";   
  }
}
