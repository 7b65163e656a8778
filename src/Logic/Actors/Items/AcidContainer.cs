/*
 * An item that shows its own mass on a label and becomes active activationDelay seconds after
 * Start. pushForward sets its direction and pushes its rigidbody, and on the master Update shrinks
 * that direction every frame. The empty trigger handler keeps it from eating.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

// a container of acid left by a dead insect; a big enough insect picks it up (meetAcidContainer)
public class AcidContainer : Item {

		public bool IsActive = false;
		public float activationDelay = 0.5f;

		private Text amountLabel;

		protected override void Awake () {
			base.Awake ();
			// Without a resource referral or prefab there is no label, and Update skips the text.
			GameObject prefab = SESSION.resourceReferral != null ? SESSION.resourceReferral.acidTextCanvasPrefab : null;
			if (prefab != null) {
				GameObject canvas = Instantiate (prefab);
				canvas.transform.SetParent (transform, false);
				Text[] texts = canvas.GetComponentsInChildren<Text> ();
				amountLabel = texts.Length > 0 ? texts [0] : null;
			}
		}

		protected override void Start () {
			base.Start ();
			SESSION.gameManager.AddActiveItem (this);
			StartCoroutine (activate ());
		}

		IEnumerator activate () {
			yield return new WaitForSeconds (activationDelay);
			IsActive = true;
		}

		public void pushForward (Vector2 force) {
			currentDirection = force;
			if (PhysicBody != null) {
				Rigidbody2D rb = PhysicBody.GetComponent<Rigidbody2D> ();
				if (rb != null) {
					rb.AddForce (force);
				}
			}
		}

		protected override void Update () {
			if (isMaster && currentDirection != Vector2.zero) {
				// At 0.99 per frame, a direction of length 30 falls below sqrt(0.1), about 0.32,
				// after roughly 450 frames and is then set to zero.
				currentDirection *= 0.99f;
				if (currentDirection.sqrMagnitude < 0.1f) {
					currentDirection = Vector2.zero;
				}
			}
			base.Update ();
			if (amountLabel != null) {
				amountLabel.text = Mathf.RoundToInt (GetMass ()).ToString ();
			}
		}

		// a container does not eat
		protected override void OnTriggerStay2D (Collider2D other) {
		}
}
