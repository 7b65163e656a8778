/*
 * Eases this object toward the target each frame by a fraction scaled by portion, 50 and frame
 * time, snapping onto it once within minDistance.
 */
using UnityEngine;

public class FolowingPoint : MonoBehaviour {

	public Transform point;
	public float portion = 0;
	public float minDistance = 0.05f;

	void Update () {
		float dist = Vector3.Distance (this.transform.position, point.position);
		if (dist != 0) {
			if (dist > minDistance) {
				this.transform.position = Vector3.Lerp (this.transform.position, point.position, portion * 50f * Time.deltaTime);
			} else {
				this.transform.position = point.position;
			}
		}
	}
}

