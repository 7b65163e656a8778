/*
 * Each frame, subclasses compute a target through recalculateVelocity and pass it to sendVelocity.
 * sendVelocity moves actualScale toward the target by at most maxStep and broadcasts
 * "moveVelocity" with the target and the smoothed value only when the smoothed value changes.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class MovementBase : MonoBehaviour {
  public Camera gameCamera;
  
  float maxStep;
  
  protected Vector2 actualScale      = Vector2.zero;
  Vector2 prevVelocity  = Vector2.zero;
  
  
  void Start () {
    maxStep = App.param.moveInertiaFactor;
  }
  
  void Update() {
    // Scaled by frame time, so the rate of approach per second does not depend on frame rate; at
    // 50 fps the step equals moveInertiaFactor.
    maxStep = App.param.moveInertiaFactor * 50f * Time.deltaTime;
    recalculateVelocity();
  }
  
  protected virtual void recalculateVelocity() {
    // Method for internal use
  }
  
  protected virtual void sendVelocity(Vector2 moveScale) {
    float dist = Vector2.Distance(moveScale, actualScale);
    if ( dist <= maxStep ) {
      actualScale = moveScale;
    }
    else
    {
      // The lerp fraction maxStep / dist moves exactly maxStep toward the target. For example,
      // from 0 toward 100 with maxStep 10 the value becomes 10.
      actualScale = Vector2.Lerp(actualScale, moveScale, (maxStep / dist) );
    }

    if (prevVelocity != actualScale) {
      prevVelocity = actualScale;
      Messenger<Vector2, Vector2>.Broadcast("moveVelocity", moveScale, actualScale);
    }
    
  }
}
