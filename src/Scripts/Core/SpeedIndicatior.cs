/*
 * Drives one of four directional speed bars from the "moveVelocity" broadcast. It reads the target
 * vector rather than the smoothed one, and kind picks which component counts as forward: top +y,
 * bottom -y, left -x, anything else +x. The bar lights one, three or five pips, with larger scales
 * at higher tiers.
 */
using UnityEngine;

public class SpeedIndicatior : MonoBehaviour {
  
  public string kind;
  public GameObject gp1;
  public GameObject gp2l;
  public GameObject gp2r;
  public GameObject gp3l;
  public GameObject gp3r;

  void OnEnable() {
    Messenger<Vector2, Vector2>.AddListener("moveVelocity", onVelocityChanged );
    
  }

  void OnDisable() {
    Messenger<Vector2, Vector2>.RemoveListener("moveVelocity", onVelocityChanged );
    
  }


  void Start () {
    turnOffGreens();
  }
  
  void Update () {
    
  }
  
  void onVelocityChanged(Vector2 v, Vector2 ac) {
    float speed;
    if (kind == "top")
      speed = v.y;
    else if (kind == "bottom")
      speed = v.y * -1f;
    else if (kind == "left")
      speed = v.x * -1f;
    else
      speed = v.x;
    
    // Everything is reset before lighting, so dropping to a lower tier leaves no stale pips, and a
    // missing player leaves the bar dark.
    turnOffGreens();
    
    // might be that we lost player - he is dead
    if (SESSION.gameManager.player != null ) {
      // Tiers: above 99 all five pips at 0.9, above 60 three pips at 0.8, above 10 the centre pip
      // at 0.7, otherwise none. With JoystickManager's ±100 clamp, the top tier needs near-full
      // deflection.
      if (speed > 99) {
        gp3r.SetActive(true);
        gp3l.SetActive(true);
        gp2r.SetActive(true);
        gp2l.SetActive(true);
        gp1.SetActive(true);
        gp1.transform.localScale = new Vector3(0.9f,0.9f,1f);
        gp2r.transform.localScale = new Vector3(0.9f,0.9f,1f);
        gp2l.transform.localScale = new Vector3(0.9f,0.9f,1f);
        gp3r.transform.localScale = new Vector3(0.9f,0.9f,1f);
        gp3l.transform.localScale = new Vector3(0.9f,0.9f,1f);
        
      } else if (speed > 60) {
        gp1.SetActive(true);
        gp2r.SetActive(true);
        gp2l.SetActive(true);
        gp1.transform.localScale = new Vector3(0.8f,0.8f,1f);
        gp2r.transform.localScale = new Vector3(0.8f,0.8f,1f);
        gp2l.transform.localScale = new Vector3(0.8f,0.8f,1f);        
      } else if (speed > 10) {
        gp1.SetActive(true);
        gp1.transform.localScale = new Vector3(0.7f,0.7f,1f);
      }
    }
    
  }
  
  /// <summary>
  /// Hidden pips go back to 0.5 scale.
  /// </summary>
  void turnOffGreens() {
    gp1.SetActive(false);
    gp1.transform.localScale = new Vector3(0.5f,0.5f,1f);
    gp2r.SetActive(false);
    gp2r.transform.localScale = new Vector3(0.5f,0.5f,1f);
    gp2l.SetActive(false);
    gp2l.transform.localScale = new Vector3(0.5f,0.5f,1f);
    gp3r.SetActive(false);
    gp3r.transform.localScale = new Vector3(0.5f,0.5f,1f);
    gp3l.SetActive(false);    
    gp3l.transform.localScale = new Vector3(0.5f,0.5f,1f);
  }
}
