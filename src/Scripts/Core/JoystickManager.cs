/*
 * Turns the joystick dot's offset from its rest position into a target vector that MovementBase
 * smooths and broadcasts; moveDetection keeps the dot within maxShift of rest on each axis.
 */
using UnityEngine;

public class JoystickManager : MovementBase {
  public GameObject dot;
  
  public float maxShift = 34;
  Vector2 defaultPos = new Vector2(0, 5.7f);
  
  Vector2 moveScale    = new Vector2(0,0);

  protected virtual void OnEnable() {
    // initialize into normal joystick state
    dot.transform.localPosition = new Vector3(defaultPos.x, defaultPos.y, 0);
  }

  /// <summary>
  /// Each axis offset is tripled and clamped to ±100. For example, a dot 20 units right of rest
  /// gives 60, and the full 34-unit shift gives 102, clamped to 100.
  /// </summary>
  protected override void recalculateVelocity() {
    Vector3 dotLocalPos = dot.transform.localPosition;
    
    moveScale = new Vector2(
      Mathf.Clamp((dotLocalPos.x - defaultPos.x) * 3, -100 , 100),
      Mathf.Clamp((dotLocalPos.y - defaultPos.y) * 3, -100 , 100)
    );
    // Dead zone: very small deflections become exactly zero, so the dot at rest sends no movement.
    if (moveScale.sqrMagnitude < .05f) {
      moveScale = Vector2.zero;
    }
    
    sendVelocity( moveScale );
  }
    
  public void moveDetection() {
    Vector3 p = dot.transform.localPosition;
    p.x = Mathf.Clamp(p.x, defaultPos.x - maxShift , defaultPos.x + maxShift);
    p.y = Mathf.Clamp(p.y, defaultPos.y - maxShift , defaultPos.y + maxShift);
    dot.transform.localPosition = p;
  }
}
