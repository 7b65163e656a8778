/*
 * Animates one core each physics step. Perlin noise drives its local height and its x and y scale,
 * and a sine of time rotates its parent by up to ±360°. Random offsets set in Start keep cores out
 * of step with each other.
 */
using UnityEngine;

public class CoreManager : MonoBehaviour {

	float rTimeShift;
	float xTimeShift;
	float hShift;
	float rShift;

	public float heightScale = 1f;

	float rScale = 0.3f;
	float xScale = 1f;
	float rotScale = 360f;

	// Use this for initialization
	void Start () {
		rTimeShift = UnityEngine.Random.Range(0f, 80f);
		xTimeShift = UnityEngine.Random.Range(0f, 80f);
		hShift = UnityEngine.Random.Range(0f, 1f);
		rShift = UnityEngine.Random.Range(0f, 1f);
	}

	void FixedUpdate () {
		float h = heightScale*Mathf.PerlinNoise(( Time.time +xTimeShift)*xScale, 0.4f);
		float rotation = Mathf.Sin ((Time.time - rTimeShift)/5f)*rotScale;

		Vector3 pos = this.transform.localPosition;
		// Noise in roughly 0–1 maps to a local y of about −1 to 1 when heightScale is 1.
		pos.y = (h - 0.5f) *2f;

		this.transform.parent.transform.eulerAngles = new Vector3 (0f, 0f, rotation);
		this.transform.localPosition = pos;
		// Each axis scales between about 0.05 and 0.15.
		this.transform.localScale = new Vector3(0.05f +(Mathf.PerlinNoise(Time.time +rTimeShift, 0f))*0.1f , 0.05f + (Mathf.PerlinNoise(Time.time +xTimeShift, 0f)*0.1f), 1f);
	}
}
