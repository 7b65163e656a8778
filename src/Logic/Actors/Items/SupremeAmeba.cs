/*
 * An insect item that can become a cluster: one host, with HostAmeba null, keeps the children
 * list, the shared acid, the gate count and the active gate, and on the master each child steers
 * after the host. On the master, Split moves half the mass into a new networked part, touching
 * brothers merge after mergeDelay, and on death the heaviest part inherits the host role or else
 * the acid is dropped as containers. Update turns the body and refreshes the text layer.
 * sendNetworkData sends only fields that changed, and itemUpdatePRC applies them on other clients.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

// an insect (player or bot): body, alias and text layer, a cluster of parts after splitting, acid, gifts and gates
public class SupremeAmeba : Ameba {

		public string Alias = string.Empty;
		public int Stars = 0;
		public string bodyColor = "FFFFFF";
		public InsectType insectType = InsectType.ameba;
		public InsectLimits insectLimits;
		public float massOver = 0; // mass above insectLimits.maxMass

		public Transform visibleBody; // the insect body, turned along the direction
		protected GameObject tcanvas; // the text layer over the insect

		public SupremeAmeba HostAmeba = null; // the host of the cluster, null for the host itself
		public bool InMerge = false;

		public int ownedGatesNum = 0;
		protected Gate activeGate;

		/// <summary>
		/// Cluster acid lives on the host: getAcidAmount, addAcidAmount, setAcidAmount and Defense
		/// all read and write host._acidAmount.
		/// </summary>
		protected float _acidAmount = 0;
		public bool armProtected = false; // the acid was armed from the store: it goes back there when the host dies

		public float acidDoze = 10f;
		public float giftDoze = 10f;
		public float giftForce = 100f;
		public float acidContainerDoze = 20f;
		public float mergeDelay = 8f;
		/// <summary>
		/// Split stops once the host plus its children reach this count, so with 16 a cluster of 15
		/// parts can still split once more.
		/// </summary>
		public int maxClusterParts = 16;

		private int likes = 0;
		/// <summary>
		/// Filled only on the host; entries of destroyed parts become null and are dropped in
		/// GetAmebaChildren.
		/// </summary>
		private List<SupremeAmeba> children = new List<SupremeAmeba> ();
		private float splitTime = 0;
		/// <summary>
		/// Set on the host for 3 s by keepBodyPartTogether. While set, children pull harder toward
		/// the host and merging ignores mergeDelay.
		/// </summary>
		private bool isGathering = false;
		private bool isDead = false;
		private InsectBody body;
		private Text aliasText;
		private Text massText;
		/// <summary>
		/// -1 makes the next refreshBody push the sorting order and leg speed; SetInsectType resets
		/// both for a new body.
		/// </summary>
		private int prevSortingMass = -1;
		private int prevLegsMoving = -1;
		private Dictionary<string, object> sentData = new Dictionary<string, object> ();

		protected virtual void OnEnable () {
			Messenger<Dictionary<string, object>>.AddListener ("gateChangedOwner", onGateChangedOwner);
		}

		protected virtual void OnDisable () {
			Messenger<Dictionary<string, object>>.RemoveListener ("gateChangedOwner", onGateChangedOwner);
		}

		protected override void Awake () {
			base.Awake ();
			if (visibleBody == null) {
				visibleBody = transform;
			}
			// A random color name becomes the body color; on other clients itemUpdatePRC
			// overwrites it with the master's value.
			if (App.param.colors != null && App.param.colors.Count > 0) {
				bodyColor = GameUtils.RandomKeyInDictionary<string, Color> (App.param.colors);
			}
		}

		protected override void Start () {
			base.Start ();
			// A type set before Start, as Split does on a new part, has already built the body, so
			// the body is not built twice.
			if (body == null) {
				SetInsectType (insectType);
			}
			StartCoroutine ("keepProtection");
		}

		protected override void SetTransformParent () {
			transformObject.SetParent (SESSION.gameManager.supremes, false);
		}

		//------------------------------ looks ------------------------------

		public void SetInsectType (InsectType type) {
			insectType = type;
			InsectLimits.limits.TryGetValue (type, out insectLimits);
			GameObject prefab = SESSION.resourceReferral.GetInsectBodyByType (type);
			if (prefab == null) {
				return;
			}
			List<GameObject> parts = new List<GameObject> (BodyRenderers ?? new GameObject[0]);
			if (body != null) {
				parts.Remove (body.gameObject);
				Destroy (body.gameObject);
			}
			GameObject go = Instantiate (prefab);
			go.transform.SetParent (transformObject, false);
			body = go.GetComponent<InsectBody> ();
			body.SetSpider (this);
			body.SetBodyColor (bodyColor);
			visibleBody = go.transform;
			parts.Add (go);
			BodyRenderers = parts.ToArray ();
			prevSortingMass = prevLegsMoving = -1;
		}

		public void SetStars (int stars) {
			Stars = stars;
		}

		public void SetLikes (int likes) {
			this.likes = likes;
		}

		// the first Text of the canvas shows the alias and stars, the second the mass
		protected void setupTextlayer (GameObject canvas) {
			canvas.transform.SetParent (transform, false);
			Text[] texts = canvas.GetComponentsInChildren<Text> ();
			aliasText = texts.Length > 0 ? texts [0] : null;
			massText = texts.Length > 1 ? texts [1] : null;
		}

		// 0: no mass on the text layer, 1: the mass, 2: the mass and the acid
		protected virtual int showMassNumType () {
			return SESSION.isAdmin ? 2 : 0;
		}

		void refreshTextLayer () {
			if (aliasText != null) {
				// Stars are drawn as that many asterisks after the alias, so 3 stars gives "Alias
				// ***".
				aliasText.text = SESSION.noalias ? string.Empty : Alias + (Stars > 0 ? " " + new string ('*', Stars) : string.Empty);
			}
			if (massText != null) {
				int numType = showMassNumType ();
				string text = numType == 0 ? string.Empty : Mathf.RoundToInt (GetMass ()).ToString ();
				if (numType == 2) {
					// For type 2, mass 120, host acid 15 and likes 4 show as "120 / 15 / 4".
					text += " / " + Mathf.RoundToInt (getAcidAmount ()) + " / " + likes;
				}
				massText.text = text;
			}
		}

		void refreshBody () {
			if (visibleBody != null && currentDirection != Vector2.zero) {
				// calcAngle is clockwise-positive and Unity's z rotation turns counter-clockwise,
				// hence the minus. Moving right gives calcAngle(up, right) = 90, so z is -90 and
				// the body faces right.
				visibleBody.eulerAngles = new Vector3 (0, 0, -GameUtils.calcAngle (Vector2.up, currentDirection));
			}
			if (body == null || body.legs == null) {
				return;
			}
			int intMass = Mathf.RoundToInt (GetMass ());
			if (intMass != prevSortingMass && body.levelParts != null) {
				prevSortingMass = intMass;
				body.SetSortingOrder (intMass); // covers hide insects lighter than their maxMass
			}
			int moving = currentDirection == Vector2.zero ? 0 : 1;
			if (moving != prevLegsMoving) {
				prevLegsMoving = moving;
				body.SetLegsSpeed (moving);
			}
		}

		public void keepAsSolidCircle () {
			if (PhysicBody != null) {
				PhysicBody.transform.localPosition = Vector3.zero;
			}
			foreach (GameObject part in BodyRenderers) {
				if (part != null) {
					part.transform.position = transformObject.position;
				}
			}
		}

		protected override void Update () {
			base.Update ();
			if (isAlreadyEaten) {
				return;
			}
			if (isMaster && HostAmeba != null && !isOnhold) {
				followHost ();
			}
			// A houseSpider (maxMass 800) at mass 950 gets massOver 150. Below the cap, or with no
			// limits entry, massOver is 0.
			massOver = insectLimits == null ? 0 : Mathf.Clamp (GetMass () - insectLimits.maxMass, 0, float.MaxValue);
			refreshBody ();
			refreshTextLayer ();
		}

		//------------------------------ cluster ------------------------------

		SupremeAmeba host {
			// The cluster host, or this part when it has no host. Routing through it lets a call
			// on any child act on the whole cluster.
			get { return HostAmeba != null ? HostAmeba : this; }
		}

		public int GetOwnerId (bool ofHost = true) {
			// With ofHost set, every part reports the host's view id, so acid ownership, gates and
			// death events treat the cluster as one owner.
			return ofHost ? host.GetViewId () : GetViewId ();
		}

		public bool IsBrotherWith (SupremeAmeba other) {
			return other != null && other != this && other.host == host;
		}

		public List<SupremeAmeba> GetAmebaChildren () {
			children.RemoveAll (c => c == null);
			return new List<SupremeAmeba> (children);
		}

		public int CountBrothers () {
			return host.GetAmebaChildren ().Count;
		}

		public float GetHostAmebaMass () {
			return host.GetMass ();
		}

		// the whole cluster's mass
		public override float GetMaxMassOfClaster (bool recursive = false) {
			// The children list is filled only where Split ran, so non-master clients fall back to
			// the base result.
			if (!isMaster) {
				return base.GetMaxMassOfClaster (recursive);
			}
			float total = host.GetMass ();
			foreach (SupremeAmeba c in host.children) {
				if (c != null) {
					total += c.GetMass ();
				}
			}
			return total;
		}

		// the mean mass of the cluster's parts (they move at one speed)
		public override float GetMidMassOfClaster (bool recursive = false) {
			if (!isMaster) {
				return GetMass ();
			}
			int parts = 1;
			foreach (SupremeAmeba c in host.children) {
				if (c != null) {
					parts++;
				}
			}
			// A host of 100 with children of 40 and 60 totals 200 over 3 parts, about 66.7 each.
			return GetMaxMassOfClaster () / parts;
		}

		Vector2 heading () {
			Vector2 dir = currentDirection != Vector2.zero ? currentDirection : headDirection;
			// Uses headDirection when not moving, and up when both directions are zero; the result
			// is always a unit vector.
			return dir == Vector2.zero ? Vector2.up : dir.normalized;
		}

		public virtual void Split (bool jumpForward = true) {
			// Needs the master, no hold or merge, mass above minSplittableAmebaWeight and room in
			// the cluster. Called on a child, the new part still joins the host's list.
			if (!isMaster || isOnhold || InMerge || GetMass () <= App.param.minSplittableAmebaWeight || CountBrothers () + 1 >= maxClusterParts) {
				return;
			}
			float half = GetMass () / 2;
			Vector2 dir = heading () * (jumpForward ? 1 : -1);
			// The new part lands two radii ahead, or behind, clamped into the world bounds.
			Vector3 pos = transformObject.position + (Vector3)(dir * (GetRadius () * 2));
			pos.x = Mathf.Clamp (pos.x, World.minX, World.maxX);
			pos.y = Mathf.Clamp (pos.y, World.minY, World.maxY);
			// Kind is used as the prefab name. The new part copies looks, team and cover, then
			// takes half the mass that this part gives up, so 80 becomes 40 and 40.
			GameObject go = PhotonNetwork.Instantiate (Kind, pos, Quaternion.identity, 0);
			SupremeAmeba child = go.GetComponent<SupremeAmeba> ();
			child.Kind = Kind;
			child.HostAmeba = host;
			child.Alias = Alias;
			child.Stars = Stars;
			child.bodyColor = bodyColor;
			child.SetInsectType (insectType);
			child.SetTeamId (teamId);
			child.SetCoverId (coverId);
			child.SetMass (half);
			child.currentDirection = currentDirection;
			host.children.Add (child);
			AddMass (-half);
			// Both parts share the split time, so neither can merge for mergeDelay seconds unless
			// the host gathers.
			splitTime = child.splitTime = Time.time;
		}

		void followHost () {
			SupremeAmeba h = HostAmeba;
			Vector3 d = h.transformObject.position - transformObject.position;
			Vector2 pull = Vector2.zero;
			// A child farther than touching distance, or any child while the host gathers, gets
			// the offset to the host times 20, or 60 while gathering, on top of the host's
			// direction.
			if (h.isGathering || d.magnitude > GetRadius () + h.GetRadius ()) {
				pull = new Vector2 (d.x, d.y) * (h.isGathering ? 60f : 20f);
			}
			currentDirection = h.currentDirection + pull;
		}

		// the parts of the cluster come together and may merge at once
		public IEnumerator keepBodyPartTogether () {
			// The flag is cleared after 3 s on the same host it was set on, if that object still
			// exists.
			SupremeAmeba h = host;
			h.isGathering = true;
			yield return new WaitForSeconds (3f);
			if (h != null) {
				h.isGathering = false;
			}
		}

		// two brothers touch (BrotherSensor): after mergeDelay the host, else the bigger part, takes the other in
		public void processBrotherSensorSignal (SupremeAmeba brother) {
			if (!isMaster || isDead || InMerge || !IsBrotherWith (brother) || brother.InMerge) {
				return;
			}
			// Both parts must be mergeDelay past their last split, unless the host is gathering.
			if (!host.isGathering && (Time.time - splitTime < mergeDelay || Time.time - brother.splitTime < mergeDelay)) {
				return;
			}
			// The host is never absorbed, and a child never absorbs a heavier brother. With equal
			// masses, whichever signal runs first absorbs, and InMerge on the absorbed part stops
			// the other side.
			if (brother == host || (this != host && brother.GetMass () > GetMass ())) {
				return;
			}
			if (Vector3.Distance (transformObject.position, brother.transformObject.position) > GetRadius () + brother.GetRadius ()) {
				return;
			}
			// The absorbed part leaves the host's list, and its mass goes to this part before it
			// is eaten.
			brother.InMerge = true;
			host.children.Remove (brother);
			AddMass (brother.GetMass ());
			brother.EatMe ();
		}

		// the host dies: its biggest part becomes the host of the others
		protected virtual SupremeAmeba delegateHostPrivileges () {
			SupremeAmeba heir = null;
			foreach (SupremeAmeba c in GetAmebaChildren ()) {
				if (!c.InMerge && (heir == null || c.GetMass () > heir.GetMass ())) {
					heir = c;
				}
			}
			if (heir == null) {
				return null;
			}
			children.Remove (heir);
			heir.HostAmeba = null;
			heir.currentDirection = currentDirection; // it was following this host
			// The heir takes over this host's list object and repoints each remaining part to
			// itself; this host is left with a fresh empty list.
			heir.children = children;
			foreach (SupremeAmeba c in heir.children) {
				c.HostAmeba = heir;
			}
			children = new List<SupremeAmeba> ();
			// Acid, arm protection, gate count and active gate move to the heir, and this host's
			// acid becomes 0.
			heir._acidAmount = _acidAmount;
			heir.armProtected = armProtected;
			_acidAmount = 0;
			heir.ownedGatesNum = ownedGatesNum;
			heir.activeGate = activeGate;
			App.log ("Host privileges of " + Alias + " passed to " + heir.GetViewId ());
			return heir;
		}

		protected override IEnumerator processEatingMe () {
			if (!isDead) {
				isDead = true;
				onDeath ();
			}
			return base.processEatingMe ();
		}

		void onDeath () {
			if (HostAmeba != null) {
				HostAmeba.children.Remove (this);
				return;
			}
			int ownerId = GetOwnerId ();
			SupremeAmeba heir = delegateHostPrivileges ();
			if (heir != null) {
				// Listeners learn that the owner id moved from this host's view id to the heir's.
				Messenger<int, int>.Broadcast ("playerChangeId", ownerId, heir.GetOwnerId ());
				return;
			}
			Messenger<int>.Broadcast ("supremeAmebaDead", ownerId);
			// Containers hold at most acidContainerDoze each: 45 acid with a doze of 20 gives 20,
			// 20 and 5, each pushed by a random force of up to 30 per axis.
			while (_acidAmount > 0) {
				float amount = Mathf.Clamp (_acidAmount, 0, acidContainerDoze);
				_acidAmount -= amount;
				Vector2 force = new Vector2 (Random.Range (-30f, 30f), Random.Range (-30f, 30f));
				SESSION.gameManager.InjectAcidContainer (transformObject.position, amount, force);
			}
		}

		//------------------------------ eating ------------------------------

		// brothers do not eat each other: they merge
		protected override void eatItem (Item me, Item oa) {
			if (oa is SupremeAmeba && IsBrotherWith ((SupremeAmeba)oa)) {
				return;
			}
			base.eatItem (me, oa);
		}

		[PunRPC]
		public override void eatingConfirmation (float mass) {
			// On the master the mass is added here; elsewhere the call is forwarded by RPC only to
			// the owner player.
			if (isMaster) {
				eatingConfirmationRPC (mass);
			} else {
				PhotonPlayer owner = getOwnerPlayer ();
				if (owner != null) {
					GetComponentPhotonView ().RPC ("eatingConfirmationRPC", owner, mass);
				}
			}
		}

		// on the eater's owner: the eater gains the victim's mass
		[PunRPC]
		public virtual void eatingConfirmationRPC (float mass) {
			if (isMaster) {
				AddMass (mass);
			}
		}

		//------------------------------ acid ------------------------------

		public float getAcidAmount (bool ofHost = true) {
			return ofHost ? host._acidAmount : _acidAmount;
		}

		// armed (not picked up) acid is protected: it goes back to the store
		public void addAcidAmount (float amount, bool pickedUp = true) {
			host._acidAmount += amount;
			if (!pickedUp && amount > 0) {
				host.armProtected = true;
			}
			// acidAmountChanged is a hook, empty here, run on the host after each change.
			host.acidAmountChanged ();
		}

		public void setAcidAmount (float amount) {
			host._acidAmount = amount;
			host.acidAmountChanged ();
		}

		protected virtual void acidAmountChanged () {
		}

		public virtual void Defense () {
			// Takes at most acidDoze from the host: 25 acid gives a drop of 10 and leaves 15, and
			// 4 acid gives a drop of 4.
			float amount = Mathf.Clamp (getAcidAmount (), 0, acidDoze);
			if (!isMaster || isOnhold || amount <= 0) {
				return;
			}
			host._acidAmount -= amount;
			host.acidAmountChanged ();
			// The drop is placed 1.5 radii behind the heading and carries the cluster's owner id,
			// so meetAcid spares every part of this cluster.
			Vector3 pos = transformObject.position - (Vector3)(heading () * (GetRadius () * 1.5f));
			SESSION.gameManager.InjectAcid (pos, GetOwnerId (), amount);
			SESSION.soundManager.playLocalSound (SoundType.explosion, pos);
		}

		protected override void meetAcid (Acid acid) {
			// Acid harms only on the master, once active, when not protected and when injected by
			// another cluster; it removes its mass but never brings the part below 0.
			if (!isMaster || acid == null || !acid.IsActive || IsProtected || acid.ownerViewId == GetOwnerId ()) {
				return;
			}
			// Deactivated before the mass change, so a second contact cannot apply the same drop
			// again.
			acid.IsActive = false;
			AddMass (-Mathf.Clamp (acid.GetMass (), 0, GetMass ()));
			acid.EatMe ();
		}

		//------------------------------ gifts and gates ------------------------------

		// returns the mass spent
		public virtual float Gifting () {
			// Needs two doses of mass: with giftDoze 10, a part of 19 cannot gift, and a part of
			// 20 drops to 10.
			if (!isMaster || isOnhold || GetMass () < giftDoze * 2) {
				return 0;
			}
			Vector2 dir = heading ();
			// The gift appears just beyond the front edge and is pushed along the heading with
			// giftForce.
			Vector3 pos = transformObject.position + (Vector3)(dir * (GetRadius () * 1.5f + 0.5f));
			AddMass (-giftDoze);
			SESSION.gameManager.InjectGift (pos, this, giftDoze, dir * giftForce);
			return giftDoze;
		}

		public virtual void setActiveGate (Gate gate) {
			activeGate = gate;
		}

		public void resetActiveGate () {
			activeGate = null;
		}

		void onGateChangedOwner (Dictionary<string, object> data) {
			// Compared by host view id, so every part of a cluster keeps the same count; an id
			// matching neither newId nor oldId leaves the count alone.
			int id = GetOwnerId ();
			if ((int)data ["newId"] == id) {
				ownedGatesNum = (int)data ["newOwned"];
			} else if ((int)data ["oldId"] == id) {
				ownedGatesNum = (int)data ["oldOwned"];
			}
		}

		//------------------------------ network ------------------------------

		void putData (Dictionary<string, object> dic, string key, object value, bool isFullUpdate) {
			object prev;
			// A key is added on a full update, the first time, or when object.Equals finds it
			// differs from the last value sent; boxed ints, floats and strings compare by value.
			if (isFullUpdate || !sentData.TryGetValue (key, out prev) || !object.Equals (prev, value)) {
				sentData [key] = value;
				dic.Add (key, value);
			}
		}

		public override bool sendNetworkData (Dictionary<string, object> dic, bool isFullUpdate = false, PhotonPlayer photonPlayer = null) {
			putData (dic, "al", Alias, isFullUpdate);
			putData (dic, "st", Stars, isFullUpdate);
			putData (dic, "it", (int)insectType, isFullUpdate);
			putData (dic, "bc", bodyColor, isFullUpdate);
			// 0 means no host; receivers look the host up by its view id.
			putData (dic, "h", HostAmeba != null ? HostAmeba.GetViewId () : 0, isFullUpdate);
			putData (dic, "ac", _acidAmount, isFullUpdate);
			return base.sendNetworkData (dic, isFullUpdate, photonPlayer);
		}

		[PunRPC]
		public override void itemUpdatePRC (Dictionary<string, object> dic) {
			// Masters ignore incoming values and keep their own.
			if (!isMaster) {
				if (dic.ContainsKey ("al")) {
					Alias = (string)dic ["al"];
				}
				if (dic.ContainsKey ("st")) {
					Stars = (int)dic ["st"];
				}
				if (dic.ContainsKey ("bc")) {
					bodyColor = (string)dic ["bc"];
					if (body != null) {
						body.SetBodyColor (bodyColor);
					}
				}
				// The body is rebuilt only when none exists yet or the type differs.
				if (dic.ContainsKey ("it") && (body == null || (int)insectType != (int)dic ["it"])) {
					SetInsectType ((InsectType)(int)dic ["it"]);
				}
				if (dic.ContainsKey ("h")) {
					int hostId = (int)dic ["h"];
					HostAmeba = hostId == 0 ? null : SESSION.gameManager.FindSuprimeAmebaById (hostId);
				}
				if (dic.ContainsKey ("ac")) {
					_acidAmount = (float)dic ["ac"];
				}
			}
			base.itemUpdatePRC (dic);
		}
}
