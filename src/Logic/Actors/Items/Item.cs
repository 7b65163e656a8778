/*
 * Networked game body whose mass eases toward a target, which eats smaller bodies on contact,
 * moves by a direction plus accumulated impulses, and keeps its state in sync between peers. The
 * owning peer (isMaster) decides all eating and sends state, either as change-only dictionaries
 * through itemUpdatePRC or as a full stream through OnSerialize. Other peers apply what they
 * receive and steer toward masterPosition. Start caches sibling components and launches the
 * lifeTimeWatcher and updateMass coroutines before base.Start begins networking. Impulses pile up
 * in fields until predictPosition consumes them, and mass trails targetMass frame by frame.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
 
public class Item : NetworkObject {
	
		public GameObject testRing;
	
		protected bool isVisibleOnScreen = false;

		public bool IsProtected = false;

		public bool isOnhold = false; //контролируемый пользователем

		protected bool isAlreadyEaten = false;
		
		
		//Графические объекты
		public GameObject protectingShell = null;
		public GameObject[] BodyRenderers;
		public string Kind = "";
		public GameObject PhysicBody = null;

		/// <summary>
		/// Current mass, which trails targetMass through updateMass. Size, wall force and the decay
		/// in Update read this value, while GetMass and network sends use targetMass.
		/// </summary>
		public float mass = 10; // Объем 

		[SerializeField] //для инспектора
		protected int lifeTime = -1; // время жизни

		protected string coverId = string.Empty;
		
		[SerializeField]	//для инспектора
		protected float targetMass = 10;
		protected Vector2 currentDirection = Vector2.zero; // Текущий вектор напровления
		
		/// <summary>
		/// Last position received from the owner. Vector3.zero means none yet, and moveActor then
		/// skips the steering step.
		/// </summary>
		protected Vector3 masterPosition = Vector3.zero;

		protected Vector2 impulse = Vector2.zero; // импульс
		
		protected Vector2 fixedImpulse = Vector2.zero; // фиксированный импульс
		
		protected Vector2 headDirection = Vector2.zero; // куда должен двигаться передний край физического тела

		protected int teamId = -1; // принадлежность к команде

		
		/// <summary>
		/// fixedTime of the last fixed-impulse reset, so the fixed impulse is cleared at most once
		/// per physics step.
		/// </summary>
		private float lastImpulseReset = -1;
		/// <summary>
		/// Fractional mass decay carried across frames until it reaches a whole unit.
		/// </summary>
		private float accumLost = 0;
		

		//кешируем всякое для быстрого доступа
		private AcidContainer acComp;
		private Gift giftComp;
		private Acid acidComp;
		private Ameba amebaComp;
		private Wall wallComp;
		private Item itemComp;

		/// <summary>
		/// Last sent values, used to send only changes. prevMass -1 and prevCoverId make the first
		/// send include mass and cover, but prevTeamId starts equal to the default teamId, so team
		/// goes out only after a change or in a full update.
		/// </summary>
		private int prevMass = -1;
		private int prevCMass = -1;
		private int prevIsProtected = -1;
		private string prevCoverId = "_undefined_";
		private int prevTeamId = -1;
		private Vector2 prevDir = Vector2.zero;
		private Vector3 prevPos = Vector3.zero;
		private bool firstUpdate = true;
		/// <summary>
		/// Cluster mass received from the owner. Zero means nothing has been received, and
		/// GetMaxMassOfClaster then falls back to own mass.
		/// </summary>
		protected float maxClasterMass = 0; //измерительная поверхность для сервера

		private int order = 0;


		/// <summary>
		/// When true, sendNetworkData includes the predicted position in every send, not only after
		/// it moves 0.1.
		/// </summary>
		public virtual bool isPresizePosition{
			get { return false;}
		}
		
		private void OnBecameInvisible() {
			changeVisibility (false);
		}
		
		/// <summary>
		/// Unity calls these when the renderer leaves or enters every camera's view.
		/// isVisibleOnScreen then decides whether a non-owner runs impulse physics or just snaps to
		/// masterPosition.
		/// </summary>
		private void OnBecameVisible() {
			changeVisibility (true);
			updateSize ();
		}

		protected virtual void changeVisibility(bool visible){
			if (PhysicBody != null) {
				PhysicBody.SetActive (visible);
			}
			if (visible) {
				foreach (GameObject bodyRenderer in BodyRenderers) {
					if(bodyRenderer != null) {
						bodyRenderer.SetActive(true);
						// Renderers are moved onto the root when shown, so they reappear on the
						// body and not where they were hidden.
						bodyRenderer.transform.position = this.transform.position;
					}
				}
			} else {
				foreach (GameObject bodyRenderer in BodyRenderers) {
					if(bodyRenderer != null) {
						bodyRenderer.SetActive(false);
					}
				}
			}
			isVisibleOnScreen = visible;
		}
	
		/// <summary>
		/// These getters return components cached in Start. They are null before Start runs or when
		/// the component is absent.
		/// </summary>
		public AcidContainer GetComponentAcidContainer() {
			return acComp;
		}
		
		public Acid GetComponentAcid() {
			return acidComp;
		}

		public Gift GetComponentGift() {
			return giftComp;
		}

		public Ameba GetComponentAmeba() {
			return amebaComp;
		}
		
		public Wall GetComponentWall() {
			return wallComp;
		}

		public Item GetComponentItem() {
			return itemComp;
		}


		protected override void Awake () {
			base.Awake ();
		}
		
		protected override void Start () {
			acComp = GetComponent<AcidContainer>();
			acidComp = GetComponent<Acid>();
			giftComp = GetComponent<Gift> ();
			amebaComp = GetComponent<Ameba>();
			wallComp = GetComponent<Wall>();
			itemComp = GetComponent<Item>();
			
			// Coroutines are started by name, so they can also be stopped by name. base.Start runs
			// last and starts the network exchange.
			updateSize ();
			StartCoroutine ("lifeTimeWatcher");
			StartCoroutine ("updateMass");

			SetTransformParent ();

			base.Start ();
		}
		
	
		public virtual bool SetTeamId(int id) {
			teamId = id;
			return true;
		}

		public virtual int GetTeamId() {
			return teamId;
		}
		
			
		//возвращает последний выбранный вектор направления
		public Vector2 GetCurrentDirrection() {
			return currentDirection;
		}
		
		protected virtual void addImpulse(Vector2 v2) {
			impulse += v2;
		}
		protected virtual void addImpulse(Vector3 v3) {
			addImpulse(new Vector2(v3.x, v3.y));
		}
		protected virtual void addFixedImpulse(Vector2 v2) {
			fixedImpulse += v2;
		}
		protected virtual void addFixedImpulse(Vector3 v3) {
			addFixedImpulse(new Vector2(v3.x, v3.y));
		}

		/// <summary>
		/// The first call in a physics step returns the scaled impulse and clears it. Later calls
		/// in the same step return zero, and impulses added after the clear survive to the next
		/// step.
		/// </summary>
		protected virtual Vector2 getAndResetFixedImpulse() {
			Vector2 res = getFixedImpulse ();
			if (Time.fixedTime != lastImpulseReset) {
				lastImpulseReset = Time.fixedTime;
				fixedImpulse = Vector2.zero;
			}
			return res;
		}
		protected virtual Vector2 getFixedImpulse() {
			float currentMass = GetMidMassOfClaster();
			// The scale is 200·ln(mass): at mass 10 that is about 460.5, at mass 1 it is zero, and
			// below 1 it flips the direction.
			return fixedImpulse * 200f * Mathf.Log(currentMass);
			
		}
		protected virtual Vector2 getImpulse() {
			float currentMass = GetMidMassOfClaster();
			return impulse * 200f * Mathf.Log(currentMass);
		}
		
		protected virtual Vector2 getAndResetImpulse() {
			Vector2 res = getImpulse ();
			impulse = Vector2.zero;
			return res;
		}

		public virtual void SetCoverId(string cover) {
			coverId = cover;
		}

		public virtual string GetCoverId() {
			return coverId;
		}

		
		/// <summary>
		/// True only when this body is smaller than oa by App.param.largerFactor.
		/// </summary>
		public virtual bool IsEatanbleBy(Item oa) {
			if (oa == null) {
				return false;
			}
			return IsSmallerThen(oa); 
		}
		
		public virtual float GetMidMassOfClaster(bool recursive = false) {
			return GetMass();
		}

		public virtual float GetMaxMassOfClaster(bool recursive = false) {
			// A non-owner reports the cluster mass last received from the owner. The owner, or a
			// peer with nothing received yet, reports its own mass.
			if (!isMaster && maxClasterMass != 0) {
				return maxClasterMass;
			}
			return GetMass();
		}

		public virtual float GetMass() {
			return targetMass;
		}

		public virtual void SetMass(float m) {
			// Only the owner applies this, and it sets both values so no easing follows.
			if (isMaster) {
				this.mass = m;
				this.targetMass = m;
			}
		}

		public virtual void Hide() {
			// Unity's overloaded comparison makes this false on a destroyed object. Setting
			// isAlreadyEaten also stops Update and makes itemUpdatePRC ignore incoming data.
			if (this != null) {
				this.GetComponent<CircleCollider2D> ().enabled = false;
				foreach (GameObject bodyRenderer in BodyRenderers) {
					if (bodyRenderer != null) {
						bodyRenderer.SetActive(false);
					}
				}
                isAlreadyEaten = true;
            }
		}

		/// <summary>
		/// Reverses Hide and moves the body to pos. stillAliveRPC uses it to restore a body a
		/// non-owner hid too early.
		/// </summary>
		public virtual void Unhide(Vector3 pos) {
			this.GetComponent<CircleCollider2D> ().enabled = true;
			foreach (GameObject bodyRenderer in BodyRenderers) {
				bodyRenderer.SetActive(true);
			}
            isAlreadyEaten = false;
            transformObject.position = pos;
        }
				
		
		public virtual void AddMass(float m, bool instantly = false) {
			// On the owner, a non-instant change touches only targetMass and updateMass eases mass
			// toward it. For example, mass 20 plus 5 gives target 25 while mass stays 20 for now.
			// Other peers, or instant calls, move both at once.
			if (!isMaster || instantly) {
				targetMass += m;
				mass += m;
			} else {
				targetMass += m;
			}
		}

		public virtual void EatMe(int eaterId = 0, Vector3 bigPos = new Vector3(), Vector3 smallPos = new Vector3(), bool force = false) {
		    // The owner handles eating locally. A non-owner hides at once and sends EatMeRPC to
		    // the others, so the owner destroys the object.
		    if (isMaster)
		    {
		        EatMeRPC(eaterId, bigPos, smallPos);
		    }
		    else
		    {
		        Hide();
		        GetComponent<PhotonView>().RPC("EatMeRPC", PhotonTargets.Others, eaterId, bigPos, smallPos);
		    }
		}

		[PunRPC]
		public virtual void EatMeRPC(int eaterId, Vector3 bigPos = new Vector3(), Vector3 smallPos = new Vector3()) {
			// On the owner, processEatingMe destroys the networked object. Everyone else only
			// hides it.
			if (isMaster) {
				StartCoroutine("processEatingMe");
			} else {
				Hide();
			}
		}

		public virtual void DestroyMe() {
            if (isMaster)
            {
                DestroyMeRPC();
            }
            else
            {
                Hide();
                GetComponent<PhotonView>().RPC("DestroyMeRPC", PhotonTargets.Others);
            }
		}
		
		[PunRPC]
		public virtual void DestroyMeRPC() {
            if (isMaster) {
                // PhotonNetwork.Destroy on the owner removes the object on every peer.
                PhotonNetwork.Destroy(gameObject.GetComponent<PhotonView>());
            }
            else
            {
                Hide();
            }
        }

        [PunRPC]
        public virtual void stillAliveRPC(Vector3 pos)
        {
            if (!isMaster)
            {
                Unhide(pos);
            }
        }

		[PunRPC]
		public virtual void eatingConfirmation(float mass)
		{
		}
		
		protected virtual IEnumerator processEatingMe() {
			// Virtual, so subclasses can run extra steps before the networked destroy.
			PhotonNetwork.Destroy(this.gameObject.GetComponent<PhotonView>());
			yield return null;
		}

		protected virtual void checkPhysicImpulse() {
			// PhysicBody is a child whose local offset means it has been pushed away from the
			// root. An offset over 0.03 becomes impulse toward the child, scaled by wallForceCurve
			// at the current mass.
			bool collider = PhysicBody != null ? PhysicBody.transform.localPosition != Vector3.zero : false;
			if (collider) {
				if (PhysicBody.transform.localPosition.magnitude > 0.03f) {
					addImpulse (PhysicBody.transform.localPosition * App.param.wallForceCurve.Evaluate(this.mass));
				}
			}
		}

		protected virtual void Update() {
			if (isAlreadyEaten) {
				return;
			}

			{
				// These locals shadow the impulse fields. getImpulse only reads the field, and
				// predictPosition inside moveActor consumes it.
				Vector2 impulse = Vector2.zero;
				Vector2 fixedImpulse = Vector2.zero;
				if(isVisibleOnScreen || isMaster) {
					checkPhysicImpulse();
					impulse = getImpulse();
				}
				if (currentDirection != Vector2.zero || impulse != Vector2.zero || fixedImpulse != Vector2.zero || masterPosition != Vector3.zero) 
				{
					moveActor ();
				}
				
				// Bodies above mass 50 lose mass/10000·50 per second. At mass 200 that is 1 unit
				// per second, applied whenever accumLost passes 1.
				if (mass > 50) {
					accumLost += (mass / 10000f) * 50f * Time.deltaTime;
					if (accumLost > 1) {
						AddMass ( -1);
						accumLost -= 1;

						updateSize ();
					}
				}
			}
		}


		protected virtual void OnTriggerStay2D(Collider2D other) {
			// Only the owner decides eating. Peers learn the outcome through network updates.
			if (!isMaster) {
				return;
			}
			Item oa = other.gameObject.GetComponent<Item> ();

			Item me = this.GetComponentItem ();
			if (me == null || oa == null) {
				return;
			}
			//С разных серверов не едят
			if (oa.coverId != me.coverId) {
				return;
			}
			
			// A team id of -1 means no team, and then teammates are not filtered out.
			if (me.GetTeamId () > -1) {
				if (me.GetTeamId () == oa.GetTeamId ()) {
					return;
				}
			}
			//Нельзя есть защищенных
			if (oa.IsProtected) {
				return;
			}
			// Gift handling is not exclusive, so a gift can also fall into the acid or size checks
			// below.
			if (oa.Kind == "AmebaGift") {
				this.meetGift(oa as Gift);
			}

			if (oa.Kind == "Acid") {
				meetAcid(oa as Acid);
			} else if (oa.Kind == "AcidContainer") {
				meetAcidContainer(oa as AcidContainer);
			} else if (IsLargerThen(oa)) {
				float otherDistance = Vector3.Distance (this.transformObject.position, other.gameObject.transform.position);
				// Bodies under mass 10 are eaten on any overlap. Larger ones are eaten only once
				// the centers are closer than the summed radii: with radii 1 and 0.5 and a
				// distance of 1.2, the smaller one is eaten.
				if (oa.GetMass () < 10 || otherDistance < me.GetRadius() + oa.GetRadius()) {
					eatItem(me, oa);
				}
			}
		}
		
		protected virtual void eatItem(Item me, Item oa) {
			SESSION.gameManager.ProcessEating (this, me, oa);
		}
		
		protected virtual void meetGift(Gift gift){
		}
		
		protected virtual void meetAcid(Acid acid) {
		}

		protected virtual void meetAcidContainer(AcidContainer acid) {	
		}
		
		/// <summary>
		/// With a factor of 1.2, mass 30 is larger than 24 because 30 &gt; 28.8, but not larger
		/// than 25, since 25·1.2 = 30.
		/// </summary>
		public bool IsLargerThen (Item opponent) {
			return GetMass () > opponent.GetMass () * App.param.largerFactor;
		}
		
		public bool IsSmallerThen (Item opponent) {
			return GetMass () * App.param.largerFactor < opponent.GetMass ();
		}
		
		public bool IsEqualTo (Item opponent) {
			// The tolerance comes from this body's own mass: at mass 30 with factor 1.2, masses
			// within 6 count as equal.
			return Mathf.Abs(opponent.GetMass () - GetMass ()) < GetMass() * (App.param.largerFactor - 1);
		}

		//Ограничения
		public virtual void holdItem(){
			IsProtected = true;
			isOnhold = true;
			currentDirection = Vector2.zero;
		}
		
		public virtual void unholdItem(){
			isOnhold = false;
			// Protection lasts protectionTimeAfterHold seconds after release.
			StartCoroutine ("removeProtectionAfterHold");
		}

		IEnumerator removeProtectionAfterHold() {
			yield return new WaitForSeconds (App.param.protectionTimeAfterHold);
			this.IsProtected = false;
		}
		
		/// <summary>
		/// Runs only while a protecting shell exists. Turning protection on shows the shell at full
		/// size, and turning it off fades alpha and scale in 0.01 steps with 0.01 s waits, about
		/// 100 steps. Flag changes during a fade are seen only after it ends.
		/// </summary>
		IEnumerator keepProtection() {
			bool currentGlag = false;
			if (protectingShell != null) {				
				while(true) {
					if (currentGlag != IsProtected) {
						currentGlag = IsProtected;
						if (IsProtected) {
							protectingShell.SetActive (true);
							protectingShell.transform.localScale = new Vector3(1, 1, 1);
							protectingShell.GetComponent<SpriteRenderer>().color = Color.white;
						} else {
							float alpha = 1;
							while(alpha > 0) {
								Color c = protectingShell.GetComponent<SpriteRenderer>().color;
								protectingShell.GetComponent<SpriteRenderer>().color = new Color(c.r, c.g, c.b, alpha);
								protectingShell.transform.localScale = new Vector3(alpha, alpha, 1);
								yield return new WaitForSeconds(0.01f);
								alpha -= 0.01f;
							}
							protectingShell.SetActive (false);
						}
					}
					yield return null;
				}
			}
			yield return null;
		}

		/// <summary>
		/// Keeps each renderer after the first within a growing radius of the root. With radius 1,
		/// the limits are 6, 9 and 13.5. The pass stops at the first null entry.
		/// </summary>
		IEnumerator keepBodyPartClose() {
			while (true) {
				if (BodyRenderers.Length > 1) {
					float dist = GetRadius() * 6f;
					for(int i = 1;i < BodyRenderers.Length;i++){
						if(BodyRenderers[i] == null){
							break;
						}
						Vector3 cpos = BodyRenderers[i].transform.localPosition;
						if(Vector3.Distance(Vector3.zero, cpos) > dist){
							cpos = cpos.normalized * dist;
							BodyRenderers[i].transform.localPosition = cpos;
						}
						dist += dist/2;
					}
				}
				yield return null;
			}
		}


		protected virtual IEnumerator updateMass(){
			while (true) {
				// Sleeps while mass is within 0.1 of the target, then closes one fifth of the gap
				// per frame. From 10 toward 20, mass goes to 12, 13.6, 14.88 and so on.
				while (Mathf.Abs(mass - targetMass) < 0.1){
					yield return null;
				}
				float diff = targetMass - mass;
				mass += diff/5f;
				updateSize();
				massChanged();
				yield return null;
				// A target below 1 after a step starts EatMe.
				if (GetMass() < 1) {
					EatMe();
				}
			}
		}

		protected virtual void massChanged() {
		}
		
		protected virtual void updateSize(float scale = 0) {
			// A scale of 0 means derive it from mass divided by amebaSizeCurve at that mass.
			scale = (scale == 0 ? mass / App.param.amebaSizeCurve.Evaluate(mass) : scale);
			transformObject.localScale = new Vector3(scale, scale, 1);
		}
		
		
		
		protected virtual void moveActor() {
            if(SESSION.matchManager.isMatchOver) { return; }
			Vector3 originalPosition = transformObject.position;
			// A visible body or the owner first dead-reckons masterPosition along
			// currentDirection, clamped to the world, and lerps toward it at 2.5·dt. It then takes
			// a predictPosition step. An invisible non-owner just snaps to masterPosition.
			// masterPosition is set only by received updates.
			if (isVisibleOnScreen || isMaster) {
				if (masterPosition != Vector3.zero) {
					float currentMass = GetMidMassOfClaster();
					float currentSpeed = App.param.speedCurve.Evaluate(currentMass);
					masterPosition.x += Time.deltaTime * 50 * currentDirection.x / currentSpeed;
					masterPosition.y += Time.deltaTime * 50 * currentDirection.y / currentSpeed;
					masterPosition.x = Mathf.Clamp (masterPosition.x, World.minX, World.maxX);
					masterPosition.y = Mathf.Clamp (masterPosition.y, World.minY, World.maxY);
					transformObject.position = Vector3.Lerp(originalPosition, masterPosition, 2.5f * Time.deltaTime);
				}
				transformObject.position = predictPosition(1);
			} else {
				transformObject.position = this.masterPosition;
			}
		}

		protected virtual Vector3 predictPosition(float stepsForward = 1) {
			// Movement is direction times stepsForward plus the consumed impulse, divided by
			// speedCurve at the cluster mass. For example, dt 0.02, direction (1,0) and curve
			// value 5 give 0.2 units. Calls from the network senders also consume the impulse.
			float currentMass = GetMidMassOfClaster();
			Vector3 position = transformObject.position;
			Vector2 movement = currentDirection * stepsForward;
			movement += getAndResetImpulse();
			// Only single-step calls update headDirection, so the predictions made for sending do
			// not change it.
			if (stepsForward == 1 && movement != Vector2.zero) {
				headDirection = movement;
			}
			float currentSpeed = App.param.speedCurve.Evaluate(currentMass);
			position.x += Time.deltaTime * 50 * movement.x / currentSpeed;
			position.y += Time.deltaTime * 50 * movement.y / currentSpeed;
			// Clamping keeps the center 0.9 radius inside the world bounds.
			float border = GetRadius () * 0.9f;
			position.x = Mathf.Clamp (position.x, World.minX + border, World.maxX - border);
			position.y = Mathf.Clamp (position.y, World.minY + border, World.maxY - border);		
			return position;
		}


		public void relocateItem(Vector3 newLoc) {
			this.transformObject.position = newLoc;
			// Moves every renderer along with the root, so none trails behind.
			foreach (GameObject bodyRenderer in BodyRenderers) {
				bodyRenderer.transform.position = newLoc;
			}
		}

		//если есть время жизни отнимает подходящую массу
		IEnumerator lifeTimeWatcher(){
			// After lifeTime seconds, the body loses 10% of its current mass 50 times at 0.5 s
			// intervals. That leaves about 0.5% of the mass after roughly 25 s, and then EatMe is
			// called.
			if (lifeTime > 0) {
				yield return new WaitForSeconds(lifeTime);
		
				for(int i = 0;i < 50;i++){
					AddMass(GetMass()/-10f);
					yield return new WaitForSeconds(0.5f);
				}
				EatMe();
			}
			yield return null;
		}
		
		
		
		//NETWORK INTERACTIONS
		public override bool sendNetworkData(Dictionary<string, object> dic, bool isFullUpdate = false, PhotonPlayer photonPlayer = null)
		{
			// Builds a change-only dictionary whose keys itemUpdatePRC reads back. A field is
			// added when it differs from the last sent value or isFullUpdate is set. Nothing is
			// sent once the match is over.
			if(SESSION.matchManager.isMatchOver) { return false; }
			// Mass is rounded to int, so changes under 0.5 are not sent. The receiver casts the
			// value back to int.
			int iMass = Mathf.RoundToInt (GetMass ());
			if (prevMass != iMass || isFullUpdate) {
				prevMass = iMass;
				dic.Add("tm", iMass);
			}
			int iCMass = Mathf.RoundToInt(GetMaxMassOfClaster());
			if (prevCMass != iCMass || isFullUpdate)
			{
				prevCMass = iCMass;
				dic.Add("cm", iCMass);
			}
			
			
			int iProtected = (IsProtected ? 1 : 0);
			if (prevIsProtected != iProtected || isFullUpdate) {
				prevIsProtected = iProtected;
				dic.Add("isP", IsProtected);
			}
			
			if (prevCoverId != coverId || isFullUpdate) {
				prevCoverId = coverId;
				dic.Add ("cid", coverId);
			}
			
			if (prevTeamId != teamId || isFullUpdate) {
				prevTeamId = teamId;
				dic.Add("team", teamId);
			}
			
			// Frames per update interval minus the size of the turn since the last sent direction.
			// With updateRate 0.3 and dt 0.02, that is up to 15 steps ahead, and sharper turns
			// shorten the prediction.
			float step = (updateRate / Time.deltaTime) - System.Math.Abs(GameUtils.calcAngle(prevDir, currentDirection));
			float stepsForward =  Mathf.Clamp(step, 0, updateRate / Time.deltaTime);
			

			Vector3 exPos = predictPosition(stepsForward);
			if (isPresizePosition) {
				dic.Add ("p", exPos);
			} else if (Vector2.Distance (prevPos, exPos) > 0.1f || isFullUpdate) {
				prevPos = exPos;
				dic.Add ("p", exPos);
			}

			if (Vector2.Distance(prevDir, currentDirection) > 0.01f || isFullUpdate) {
				prevDir = currentDirection;
				dic.Add("cd", currentDirection);
			}
			// The base decides whether the dictionary is actually sent.
			return base.sendNetworkData(dic, isFullUpdate);
		}

		[PunRPC]
		public override void itemUpdatePRC(Dictionary<string, object> dic) {
			// The owner and eaten bodies ignore updates. Each key is optional.
			if (!isMaster && !isAlreadyEaten) {
				
				if (dic.ContainsKey ("tm")) {
					// Cast to int to match the int that sendNetworkData puts in.
					targetMass = (int) dic["tm"];
				}
				if (dic.ContainsKey("cm")) {
					maxClasterMass = (int) dic["cm"];
				}
				if (dic.ContainsKey ("isP")) {
					this.IsProtected = (bool) dic["isP"];
				}
				
				if (dic.ContainsKey ("cid")) {
					string cid = dic["cid"].ToString();
					SetCoverId(cid);
				}
				if (dic.ContainsKey("team")) {
					int team = (int) dic["team"];
					SetTeamId(team);
				}
				if (dic.ContainsKey("cd")) {
					Vector2 vect = (Vector2) dic["cd"];
					if (!(float.IsNaN (vect.x) || float.IsNaN (vect.y))) {
						currentDirection = vect;
					}
				}
				
				
				Vector3 newPosition = transformObject.position;
				if (!(float.IsNaN (newPosition.x) || float.IsNaN (newPosition.y))) {

					if (dic.ContainsKey ("p"))
					{
						newPosition = ((Vector3) dic ["p"]);
						
						// testRing marks the last received position when one is set.
						if (testRing != null) {
							testRing.SetActive (true);
							testRing.transform.position = newPosition;
						}
					} 
					else
					{
						if(testRing != null) {
							testRing.SetActive (false);
						}
					}

					// A stationary body snaps to the received position. A moving one keeps it as
					// the steering target, snapping only while still at the origin.
					if (currentDirection == Vector2.zero) {
						transformObject.position = newPosition;
					} else {	
						if (transformObject.position == Vector3.zero) {
							transformObject.position = newPosition;
						}
						masterPosition = newPosition;
					}
				}
			}
		}
		
		protected override void OnSerialize(PhotonStream stream, PhotonMessageInfo info) {
			// Stream mode sends every field each time. The write order must exactly match the read
			// order below.
			if (stream.isWriting) {
				stream.SendNext(targetMass);
				stream.SendNext(GetMaxMassOfClaster());
				stream.SendNext(IsProtected);
				
				stream.SendNext(coverId);
				stream.SendNext(teamId);
				
				stream.SendNext(currentDirection);


				float step = (updateRate / Time.deltaTime) - System.Math.Abs(GameUtils.calcAngle(prevDir, currentDirection));
				float stepsForward =  Mathf.Clamp(step, 0, updateRate / Time.deltaTime);
				
				
				Vector3 exPos = predictPosition(stepsForward);
				
				stream.SendNext(exPos);
				
			} else {
				targetMass = (float) stream.ReceiveNext();
				maxClasterMass =(float) stream.ReceiveNext();
				this.IsProtected = (bool) stream.ReceiveNext();
				this.coverId = (string) stream.ReceiveNext();
				this.teamId = (int) stream.ReceiveNext();
				Vector2 vect = (Vector2) stream.ReceiveNext();
				
				if (!(float.IsNaN (vect.x) || float.IsNaN (vect.y))) {
					currentDirection = vect;
				}

				Vector3 newPosition = (Vector3) stream.ReceiveNext();

				if (!(float.IsNaN (newPosition.x) || float.IsNaN (newPosition.y))) {
					
					if (testRing != null) {
						testRing.SetActive (true);
						testRing.transform.position = newPosition;
					}

					if (currentDirection == Vector2.zero) {
						transformObject.position = newPosition;
					} else {	
						if (transformObject.position == Vector3.zero) {
							transformObject.position = newPosition;
						}
						masterPosition = newPosition;
					}

					// The first received position is always applied directly.
					if (firstUpdate) {
						transformObject.position = newPosition;
						firstUpdate = false;
					}
				}
			}
			base.OnSerialize(stream, info);
		}
 }
