/*
 * Makes a head object trail its host ameba with mass-based lag while it bobs and spins. Update
 * moves the parent toward the head's position, sets the parent's z rotation, and sets this
 * object's local height. Start picks random time offsets so that separate heads do not move in
 * step.
 */
using UnityEngine;

public class HeadFollower : MonoBehaviour {

	public Transform head;
	public Item hostAmeba;
	
	public float maxShift = 0.5f;		// максимальное смещение головы по вертикали (+/-)
	public float heightScale = 1;		// коэффициент высоты головы

	private float rScale = 0.3f;		// коэффициент вращения головы
	private float xScale = 1;			// коэффициент горизонтального смещения головы
	/// <summary>
	/// In degrees: the sine in Update is scaled by this, so the parent swings between -360 and +360
	/// about z.
	/// </summary>
	private float rotScale = 360;		// коэффициент вращения

	private float rTimeShift;
	private float xTimeShift;
	private float hShift;
	private float rShift;

	Vector3 myprevPosition;

	/// <summary>
	/// Re-seeds the lag anchor when the object is re-enabled, so Update does not lerp from a stale
	/// position.
	/// </summary>
	void OnEnable() {
		myprevPosition = hostAmeba.transformObject.position;
	}

	void Start() {
		myprevPosition = hostAmeba.transformObject.position;
		transform.position = head.position;
		// The head's position replaces the host position set two lines up, so the first Update
		// starts with no lag.
		myprevPosition = head.position;

		rTimeShift = UnityEngine.Random.Range(0f, 80f);
		xTimeShift = UnityEngine.Random.Range(0f, 80f);
		hShift = UnityEngine.Random.Range(0.0f, 1.0f);
		rShift = UnityEngine.Random.Range(0.0f, 1.0f);
	}

	void Update() {
		float mass = hostAmeba.GetMass();
		// The weight toward the old position rises with mass: at mass 0 it is 0, so the parent
		// snaps to the head; at mass 20 it is 0.49; for large masses it approaches 0.98.
		Vector3 newPosition = Vector3.Lerp(head.position, myprevPosition, 0.98f * mass / (mass + 20));
		myprevPosition = transform.parent.transform.position;
		transform.parent.transform.position = newPosition;
		float h = heightScale * Mathf.PerlinNoise((Time.time + xTimeShift) * xScale, 0.4f);
		// The period is 10π seconds, about 31 s.
		float r = Mathf.Sin((Time.time - rTimeShift) / 5) * rotScale;
		Vector3 lp = transform.localPosition;
		lp.y = (h - 0.5f) * maxShift;
		transform.parent.transform.eulerAngles = new Vector3(0, 0, r);
		transform.localPosition = lp;
	}
}
