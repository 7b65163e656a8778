/*
 * Tilt becomes a velocity for MovementBase, with each axis times 100 and clamped: an x of 0.3
 * gives 30, and 1.5 clamps to 100.
 */
using UnityEngine;

public class AccelerometerManager : MovementBase {
  protected override void recalculateVelocity() {
    Vector3 tilt = Input.acceleration;
    sendVelocity(new Vector2(Mathf.Clamp(tilt.x * 100, -100, 100), Mathf.Clamp(tilt.y * 100, -100, 100)));
  }
}
