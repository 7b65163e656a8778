/*
 * Steers by the mouse's offset from screen center, each axis clamped to ±100 pixels, and passes
 * that vector to sendVelocity each recalculation.
 */
using UnityEngine;

public class CursorMovementManager : MovementBase {
	protected override void recalculateVelocity(){
		Vector3 mousePos = Input.mousePosition;
		
		if (gameCamera == null) {
			App.logError("Error Game Camera is not set for CursorMovementManager!");
			return;
		}
		
		float centerx = Screen.width / 2;
		float centery = Screen.height / 2;
		var direction = new Vector2(Mathf.Clamp(mousePos.x-centerx,-100,100), Mathf.Clamp(mousePos.y-centery,-100,100));
		sendVelocity(direction);
	}
}
