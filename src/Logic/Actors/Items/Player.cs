/*
 * Specializes the ameba for the locally controlled player. It reads keyboard input, checks mass
 * thresholds (showing on-screen messages when a check fails) before split, defense and gifting,
 * and broadcasts mass and acid changes to listeners. Nearly all added logic runs only when
 * isMaster is true; other copies fall through to the base class. Every path that commits this
 * ameba to being eaten sets isEatenMark. EatMeRPC then reads it to choose between confirming the
 * eating and telling other clients it is still alive.
 */
using System;
using UnityEngine;
using System.Collections;

public class Player : SupremeAmeba
{
	public override bool isPresizePosition {
		get {
			return true;
		}
	}

	public Color slavePlayerColor;

	/// <summary>
	/// Set to true by collision swallowing, lethal acid, forced EatMe, the admin key and a verified
	/// EatMeRPC. Nothing in this class resets it to false.
	/// </summary>
	private bool isEatenMark = false;
	/// <summary>
	/// The last rounded cluster mass that massChanged broadcast. Because it starts at 0, a first
	/// mass that rounds to 0 is not broadcast.
	/// </summary>
	private int prevIntegratedMass = 0;
	private float minMass = 10f;

	protected override void OnEnable() {
		// Subscribing here and unsubscribing in OnDisable means a disabled player ignores
		// moveVelocity messages and leaves no dangling listener.
		Messenger<Vector2, Vector2>.AddListener("moveVelocity", onVelocityChanged);
		base.OnEnable ();
	}

	protected override void OnDisable() {
		Messenger<Vector2, Vector2>.RemoveListener("moveVelocity", onVelocityChanged);
		base.OnDisable ();
	}

	protected override void Awake() {

		// The canvas is created and set up before base.Awake runs, so tcanvas is already assigned
		// during base initialization.
		tcanvas = (GameObject) GameObject.Instantiate(SESSION.resourceReferral.playerTextCanvasPrefab);
		setupTextlayer(tcanvas);
		base.Awake ();
	}

	protected override void Start() {
		base.Start ();
		// Only the master pushes initial mass and acid values, giving UI listeners their first
		// numbers.
		if (isMaster) {
			massChanged ();
			acidAmountChanged ();
		}
	}

	protected override int showMassNumType() {
		int numType = base.showMassNumType ();
		// A base result of 0 is replaced by 1, and every other value passes through unchanged.
		if (numType == 0) {
			numType = 1;
		}
		return numType ;
	}

	public override void AddMass (float m, bool instantly = false) {
		base.AddMass (m, instantly);

		if (isMaster) {
			// Raises the session best score only. For example, mass 57.6 rounds to 58 and replaces
			// a stored 55, while a drop leaves the stored value alone.
			int intMass = Mathf.RoundToInt (GetMass ());
			if (intMass > SESSION.gameMaxScore) {
				SESSION.gameMaxScore = intMass;
			}
		}
	}


	void LateUpdate()
	{
		if (isMaster) {
			// GetKeyDown fires once per press. The Shift+digit combinations below use GetKey
			// instead, so they reapply on every frame while held.
			if (Input.GetKeyDown (KeyCode.Space) || Input.GetKeyDown (KeyCode.C)) {
				Split ();
			}

			if (Input.GetKeyDown (KeyCode.D)) {
				Defense ();
			}

			if (Input.GetKeyDown (KeyCode.N)) {
				foreach (PhotonPlayer player in PhotonNetwork.playerList) {
				}
			}

			if (Input.GetKeyDown (KeyCode.F)) {
				Gifting ();
			}

			if (SESSION.isAdmin) {
				if (Input.GetKeyDown (KeyCode.E)) {
					isEatenMark = true;
					EatMe ();
				}
				if (Input.GetKeyDown (KeyCode.R)) {	
					StartCoroutine (keepBodyPartTogether ());
				}

				if (Input.GetKeyDown (KeyCode.T)) {
					// Toggles between ameba and greenMonster. Any other current type, such as a
					// spider, switches to ameba.
					SESSION.sm.SetInsectType (SESSION.sm.GetInsectType () == InsectType.ameba ? InsectType.greenMonster : InsectType.ameba); 
					SetInsectType (SESSION.sm.GetInsectType ());
				}
				if (Input.GetKey (KeyCode.LeftShift) && Input.GetKey (KeyCode.Alpha1)) {
					SESSION.sm.SetInsectType (InsectType.houseSpider); 
					SetInsectType (SESSION.sm.GetInsectType ());
				}
				if (Input.GetKey (KeyCode.LeftShift) && Input.GetKey (KeyCode.Alpha2)) {
					SESSION.sm.SetInsectType (InsectType.mouseSpider); 
					SetInsectType (SESSION.sm.GetInsectType ());
				}
				if (Input.GetKey (KeyCode.LeftShift) && Input.GetKey (KeyCode.Alpha3)) {
					SESSION.sm.SetInsectType (InsectType.steatodaSpider); 
					SetInsectType (SESSION.sm.GetInsectType ());
				}
				if (Input.GetKeyDown (KeyCode.M)) {
					// Only a host (no HostAmeba) can grow this way: it gains a star and 33 mass,
					// and that mass can also raise gameMaxScore through AddMass.
					if (this.HostAmeba == null) {
						Stars++;
						AddMass (33);
					}
				}
			}
		}
	}

	public void ExitMission(float massToSave) {
		// Mass is saved only when positive. Children are called with 0, so only the caller's value
		// is saved, and it is saved once.
		if (massToSave > 0) {
			SESSION.vi.UpdateMass (massToSave);
		}

		foreach (SupremeAmeba child in GetAmebaChildren()) {
			((Player)child).ExitMission (0);
		}
		EatMe (0, Vector3.zero, Vector3.zero, true);

	}

	public override void EatMe(int eaterId = 0, Vector3 bigPos = default(Vector3), Vector3 smallPos = default(Vector3), bool force = false) 
	{
		if (force) {
			// Forcing marks the ameba, so a later EatMeRPC confirms the eating instead of sending
			// stillAliveRPC.
			isEatenMark = true;
		}
		base.EatMe (eaterId, bigPos, smallPos, force);
	}


	public override void Split(bool jumpForward=true) {
		float hostMass = GetHostAmebaMass ();
		// The comparison is strictly greater, so a host mass exactly equal to the limit gets the
		// message instead of a split.
		if (hostMass > App.param.minSplittableAmebaWeight) {
			base.Split ();
		} else {
			string message = App.text ("mass_limit_to_split", "mass", App.param.minSplittableAmebaWeight.ToString());
			SESSION.menuManager.showMessage ( new MessageData {
				id = "massLimit", 
				noDuplicates = true,
				text = message, 
				secToWait = 5
			});
		}
	}

	public override void Defense() {
		// An exact zero acid amount is checked first. The mass check applies only when some acid
		// is present.
		if (getAcidAmount () == 0) {
			string message = App.text ("no_acid_to_inject");
			SESSION.menuManager.showMessage ( new MessageData {
				id = "noAcid", 
				noDuplicates = true,
				text = message, 
				secToWait = 5
			});

		} else {
			float hostMass = GetHostAmebaMass ();
			if (hostMass > App.param.minAmebaMassToInjectAcid) {
				base.Defense ();
			} else {
				string message = App.text ("mass_limit_to_inject_acid", "mass", App.param.minAmebaMassToInjectAcid.ToString());
				SESSION.menuManager.showMessage ( new MessageData {
					id = "massLimit", 
					noDuplicates = true,
					text = message, 
					secToWait = 5
				});
			}
		}
	}

	public override float Gifting() {
		float spentAmount = 0;
		float hostMass = GetHostAmebaMass ();
		// A refused gift returns 0 as the spent amount.
		if (hostMass > App.param.minGiftingAmebaWeight) {
			spentAmount = base.Gifting ();
		} else {
			string message = App.text ("mass_limit_to_inject_food", "mass", App.param.minGiftingAmebaWeight.ToString());
			SESSION.menuManager.showMessage ( new MessageData {
				id = "massLimit", 
				noDuplicates = true,
				text = message, 
				secToWait = 5
			});
		}
		return spentAmount;
	}

	/**
	 * reacts on collision with an item being eaten by the player 
	 */
	protected override void OnTriggerStay2D (Collider2D other) {
		base.OnTriggerStay2D(other);

		if (isMaster) {
			
			Item eatenItem = other.gameObject.GetComponent<Item> ();


			Player player = GetComponent<Player> ();

			// preventing any actions related with bots and their parts (we are using just player's body and arm so far now)
			if (player == null || eatenItem == null || eatenItem.Kind == "Acid" || eatenItem.Kind == "AcidContainer") {
				return;
			}

			// preventing any actions related with brother
			if (eatenItem is SupremeAmeba && player.IsBrotherWith((SupremeAmeba) eatenItem )) {
				return;
			}
	

			if (player.GetCoverId () != eatenItem.GetCoverId ()) {
				return;
			}

			// preventing this if both are in the same team
			if (player.GetTeamId () > -1 && player.GetTeamId () == eatenItem.GetTeamId ()) {
				return;
			}

				
			if (!player.IsProtected && IsSmallerThen (eatenItem) && !(eatenItem is Gift)) {

				float dist = Vector3.Distance (this.transformObject.position, other.gameObject.transform.position);
				// The item swallows this player when the centre distance is below its radius minus
				// a quarter of the player's radius. For example, with an item radius of 4 and a
				// player radius of 2, the distance must be under 3.5.
				if (dist < eatenItem.GetRadius () - player.GetRadius()/4) {
					isEatenMark = true;
					player.Hide ();
					// The player is hidden at once. ProcessEating runs synchronously when the
					// coroutine starts.
					StartCoroutine (eatenOnMaster (eatenItem));
				}

			}
		}

	}

	protected override void meetAcid (Acid acid) {
		if (!acid.IsActive) {
			return;
		}
		if (IsProtected)  {
			return;
		}

		base.meetAcid (acid);
		// After the base handles the acid hit, a mass at or below minActiveAmebaWeight makes the
		// player eaten.
		if (GetMass () <= App.param.minActiveAmebaWeight) {
			isEatenMark = true;
			EatMe ();
		}
		return;
	}

	protected override void meetAcidContainer(AcidContainer acidContaier) {
		if (acidContaier.IsActive) {
			float eatenMass = acidContaier.GetMass ();
			// A container is eaten only when its mass times 3 is below the player's mass. For
			// example, a container of 10 needs a player over 30.
			if (eatenMass*3 < GetMass ()) {
				SESSION.soundManager.playLocalSound (SoundType.take_off, transformObject.position, eatenMass / 30);
				acidContaier.EatMe ();
				// The acid total is clamped to insectLimits.maxAcid instead of overshooting it.
				if (getAcidAmount () + eatenMass <= insectLimits.maxAcid) {
					addAcidAmount (eatenMass);
				} else {
					setAcidAmount(insectLimits.maxAcid);
				}
				acidAmountChanged ();
			}
		}
		return;
	}
	private IEnumerator eatenOnMaster(Item oa) {
		SESSION.gameManager.ProcessEating(this, oa, this);
		yield return null;
	}


	[PunRPC]
	override public void EatMeRPC(int eaterId, Vector3 bigPos = default(Vector3), Vector3 smallPos = default(Vector3)) {

		SupremeAmeba eaterAmeba = null;
		// A destroyed Unity object compares equal to null, so this returns when the RPC arrives
		// after destruction.
		if (this == null) {		// if the eating process and this raise rpc at the same time
			return;
		}

		if (isMaster) {
		

			if (!isEatenMark) {
				eaterAmeba = SESSION.gameManager.FindSuprimeAmebaById (eaterId);
			}
			if (eaterAmeba!=null) {

				float distToBorder = Vector3.Distance (this.transformObject.position, smallPos);
				// The reported smallPos must lie within 3 units of this centre for a Player eater,
				// or within 0.5 for any other eater.
				float maxDist = eaterAmeba is Player ? 3 : 0.5f; 

				if (distToBorder < maxDist) {
					// This is the gap from the eater's edge to this centre. Used as the Lerp t,
					// which Vector3.Lerp clamps to 0–1, a gap of 1 or more moves the eater fully
					// onto this position, and a negative gap leaves it in place.
					float dist = Vector3.Distance (eaterAmeba.transformObject.position, this.transformObject.position) - eaterAmeba.GetRadius();

					float angle = GameUtils.calcAngle (Vector2.up, this.transformObject.position - eaterAmeba.transformObject.position);
					eaterAmeba.visibleBody.eulerAngles = new Vector3(0,0, (-angle));
					eaterAmeba.transformObject.position = Vector3.Lerp (eaterAmeba.transformObject.position, this.transformObject.position, dist);
					eaterAmeba.relocateItem ( eaterAmeba.transformObject.position );
					eaterAmeba.keepAsSolidCircle ();
					isEatenMark = true;
				}
			}

			// The eating is unconfirmed and no merge is happening, so other clients are told this
			// ameba survives. The early return also skips base.EatMeRPC.
			if (!isEatenMark && !InMerge) {
				GetComponent<PhotonView>().RPC ("stillAliveRPC", PhotonTargets.Others, new object[] {
					transformObject.position
				});

				return;
			} else {
				if (!InMerge) {

					if (eaterAmeba == null) {
						eaterAmeba = SESSION.gameManager.FindSuprimeAmebaById (eaterId);
					}
					if (eaterAmeba != null) {
						eaterAmeba.eatingConfirmation (GetMass ());
					}

					if (SESSION.deathmatchSupervisor != null) {
						SESSION.deathmatchSupervisor.ConfirmedEating( eaterAmeba, this );
					}

				}
			}

			// Acid is saved only for a host holding acid with armProtected set, and it is then
			// zeroed.
			if (HostAmeba == null && getAcidAmount () > 0  && armProtected) {		// do not send acid if would not eat

				SESSION.vi.UpdateAcid (_acidAmount); 
				_acidAmount = 0;
			}

		}

		
		base.EatMeRPC(eaterId);
	}


	protected override void eatItem(Item me, Item oa) {
		base.eatItem (me, oa);
		if (me.IsMaster()) {
			// Only the master copy of the eater broadcasts food or bot eating events.
			if (oa is Food) {
				Messenger.Broadcast ("playerEatFood");
			} else if (oa is BotManager) {
				Messenger.Broadcast ("playerEatSuprimeAmeba");
			}
		}
	}

	[PunRPC]
	override public void eatingConfirmationRPC(float mass) {
		base.eatingConfirmationRPC(mass);
		if (isMaster) {
			Messenger.Broadcast ("playerEatSuprimeAmeba");
		}
	}

	void onVelocityChanged(Vector2 ms, Vector2 v) {
		// A direction change is applied only on the master host while it is not on hold.
		if (isMaster && !isOnhold && HostAmeba == null && currentDirection != v) {
			currentDirection = v;
		}
	}
		
	override protected void massChanged() {
		if (isMaster) {
			// Uses the cluster's maximum mass, rounded. For example, 41.4 and then 40.6 both give
			// 41, so the second call broadcasts nothing.
			int intMass = Mathf.RoundToInt (GetMaxMassOfClaster ());
			if (intMass != prevIntegratedMass) {
				prevIntegratedMass = intMass;
				Messenger<int>.Broadcast ("playerMassChanged", intMass);
			}
		}
	}

	override protected SupremeAmeba delegateHostPrivileges() {
		SupremeAmeba hostParent = base.delegateHostPrivileges ();

		if (isMaster && hostParent != null) {
			// When host privileges pass to a parent, the game manager's player becomes that
			// parent. The cast assumes the parent is a Player.
			SESSION.gameManager.SetPlayer ((Player)hostParent);
		}
		return hostParent;
	}

	override protected void acidAmountChanged() {
		if (isMaster) {
			Messenger<int>.Broadcast ("playerAcidChanged", Mathf.RoundToInt (getAcidAmount ()));
		}
	}

}
