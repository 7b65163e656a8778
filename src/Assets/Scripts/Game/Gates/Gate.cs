/*
 * Runs a map gate that players claim by feeding it gifts. A gift from a SupremeAmeba controlled on
 * this client enters the trigger, suckingGift pulls it in, and donate sends its rounded mass to
 * the master client. There DonateRPC adds the mass to donors and gives ownership to any donor
 * whose total reaches the owner's amount plus App.param.deltaToOwn. The master shares the result
 * through the gateChangedOwner broadcast and through sendNetworkData/itemUpdatePRC or OnSerialize.
 * Two coroutines from Start refresh the labels and prune visitors.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using System.Linq;
using UnityEngine.UI;
using System;

public class Gate : NetworkObject
{
    public Text gateNameLabel;
    /// <summary>
    /// Sucking stops once a gift is within 1.3 times this radius, scaled by the gate's x scale.
    /// </summary>
    public CircleCollider2D guardColider;
    public Text amountToOwnLabel;
    public Text totalAmountLabel;
    /// <summary>
    /// Rotated to initRotation in SetUpPosition; the gate itself is not rotated.
    /// </summary>
    public RectTransform textCanvas;
    public Text text1;
    public Text text2;
    public SpriteRenderer ring;

    /// <summary>
    /// Looked up by tag in Start; the gate is reparented under it.
    /// </summary>
    private GameObject gatesHost;

    public string gateName;
    public float initRotation;

    public GameObject animator;

    /// <summary>
    /// Mirrors the animator's active state and changes only through activateGate.
    /// </summary>
    private bool isActive = false;

    /// <summary>
    /// Mass credited to the current owner; a challenger's total must reach this plus
    /// App.param.deltaToOwn.
    /// </summary>
    public int currentOwnerAmount;
    /// <summary>
    /// Zero means the gate has no owner.
    /// </summary>
    public int currentOwnerId;

    /// <summary>
    /// Actor id to total mass donated. It is changed on the master and replaced wholesale on other
    /// clients by sync.
    /// </summary>
    public Dictionary<int, int> donors = new Dictionary<int, int>();
    public int currentTotal;

    /// <summary>
    /// SupremeAmebas inside the trigger that passed the mass check. A non-empty list activates the
    /// animator.
    /// </summary>
    private List<SupremeAmeba> visitors = new List<SupremeAmeba>();
    /// <summary>
    /// Gifts already being sucked, so a repeated trigger enter cannot start a second coroutine or a
    /// second donation.
    /// </summary>
    private List<Gift> gifts = new List<Gift>();

    /// <summary>
    /// These start at -1, so the first sendNetworkData call always includes owner amount, total and
    /// owner id.
    /// </summary>
    private int prevCurrentOwnerAmount = -1;
    private int prevCurrentOwnerId = -1;
    private int prevTotal = -1;

    public string currentOwnerName = string.Empty;
    string prevGateName = string.Empty;
    public string prevCurrentOwnerName = string.Empty;

    private float prevXLocation = 0f;
    private float prevYLocation = 0f;
    private float prevInitRotation = 0f;

    /// <summary>
    /// Multipliers of half the world size. For example, 1 and 1 place the gate at (worldWidth/2,
    /// worldHeight/2).
    /// </summary>
    public float xLocation = 1f;
    public float yLocation = 1f;

    /// <summary>
    /// Handlers are subscribed only while enabled. OnDisable removes the same delegates.
    /// </summary>
    void OnEnable()
    {
        Messenger<int, int>.AddListener("playerChangeId", onPlayerChangeId);
        Messenger<int>.AddListener("supremeAmebaDead", onSupremeAmebaDead);
    }

    void OnDisable()
    {
        Messenger<int, int>.RemoveListener("playerChangeId", onPlayerChangeId);
        Messenger<int>.RemoveListener("supremeAmebaDead", onSupremeAmebaDead);
    }

    override protected void Awake()
    {
        // The animator is switched off before base setup, so every gate starts idle until a
        // visitor arrives.
        activateGate(false);
        base.Awake();
    }

    override protected void Start()
    {
        base.Start();

        gatesHost = GameObject.FindGameObjectWithTag("gatesHost");
        // Passing false keeps the gate's local position, rotation and scale relative to the new
        // parent.
        transformObject.SetParent(gatesHost.transform, false);

        // Both coroutines loop forever and run until the object is disabled or destroyed.
        StartCoroutine("checkVisitors");
        this.updateTextCanvas();
        StartCoroutine("refreshTextCanvas");

        gateNameLabel.text = gateName;

        // Placement comes from xLocation, yLocation and initRotation, which sync may update later.
        SetUpPosition();
    }

    /// <summary>
    /// Only the master edits donors, so other clients forward the id change to the master client.
    /// </summary>
    private void onPlayerChangeId(int oldId, int newId)
    {        
        if(isMaster)
        {
            changePlayerIdRPC(oldId, newId);
        } else
        {
            GetComponent<PhotonView>().RPC("changePlayerIdRPC", PhotonTargets.MasterClient, new object[] { oldId, newId });
        }
    }

    [PunRPC]
    private void changePlayerIdRPC(int oldId, int newId)
    {
        if (currentOwnerId == oldId) currentOwnerId = newId;

        // The donors are copied into a new dictionary because keys cannot be changed in place
        // during enumeration.
        Dictionary<int, int> newDictionary = new Dictionary<int, int>();
        foreach (var pair in donors)
        {
            if (!newDictionary.ContainsKey(pair.Key))
            {
                int newKey = (pair.Key == oldId) ? newId : pair.Key;
                newDictionary.Add(newKey, pair.Value);
            }
        }
        donors = newDictionary;
                    
        currentTotal++;
    }

    /// <summary>
    /// Builds the payload for an ownership change. Id 0 means no owner and keeps an empty alias and
    /// a zero owned count. Callers update currentOwnerId first, so CountGateOwnerByActor already
    /// counts this gate for the new owner.
    /// </summary>
    private void gateChangingOwner(int oldId, int newId)
    {
        // change current owner
        Dictionary<string, object> dic = new Dictionary<string, object>() {
                    { "gn", gateName },
                    { "oldId", oldId },
                    { "newId", newId },
                    { "oldAlias", string.Empty },
                    { "newAlias", string.Empty },
                    { "oldOwned", 0 },
                    { "newOwned", 0 }
                };

        if (oldId != 0)
        {
            // An empty alias is used when no ameba with that id is found.
            dic["oldAlias"] = SESSION.gameManager.FindSuprimeAmebaById(oldId) != null ? SESSION.gameManager.FindSuprimeAmebaById(oldId).Alias : string.Empty;
            dic["oldOwned"] = SESSION.gatesSupervisor.CountGateOwnerByActor(oldId);
        }
        
        if (newId != 0)
        {
            dic["newAlias"] = SESSION.gameManager.FindSuprimeAmebaById(newId) != null ? SESSION.gameManager.FindSuprimeAmebaById(newId).Alias : string.Empty;
            dic["newOwned"] = SESSION.gatesSupervisor.CountGateOwnerByActor(newId);
        }

        // Sent to all clients including the master, so every client raises the gateChangedOwner
        // event.
        GetComponent<PhotonView>().RPC("gateChangingOwnerRPC", PhotonTargets.All, new object[] { dic });          
    }

    [PunRPC]
    private void gateChangingOwnerRPC(Dictionary<string, object> data)
    {
        int oldId = (int)data["oldId"];
        int newId = (int)data["newId"];

        // Local listeners on each client react to the ownership change through this event.
        Messenger<Dictionary<string, object>>.Broadcast("gateChangedOwner", data);
    }

    /// <summary>
    /// Only a dead owner or donor matters here. Non-master clients forward the death to the master.
    /// </summary>
    private void onSupremeAmebaDead(int ownerId)
    {
        if (currentOwnerId == ownerId || donors.ContainsKey(ownerId))
        {
            if (isMaster)
            {
                supremeAmebaDeadPRC(ownerId);
            }            
            else
            {
                GetComponent<PhotonView>().RPC("supremeAmebaDeadPRC", PhotonTargets.MasterClient, new object[] { ownerId });                
            }
        }
    }

    [PunRPC]
    private void supremeAmebaDeadPRC(int ownerId)
    {
        // The owner's death frees the gate and wipes every donor's contribution, not just the
        // owner's.
        if (currentOwnerId == ownerId)
        {
            donors = new Dictionary<int, int>();
            currentOwnerId = 0;
            currentOwnerName = string.Empty;
            currentTotal = 0;
            currentOwnerAmount = 0;

            // update on other clients
            gateChangingOwner(ownerId, 0);
        }
        else
        {
            // A dead donor who is not the owner loses only their entry; currentTotal keeps their
            // mass.
            donors.Remove(ownerId);
        }
    }

    public void SetUpPosition()
    {
        var originalScale = transformObject.localScale;

        // Bootcamp shrinks the spread: worldWidth 100 with xLocation 0.5 gives x = 100*0.75/2*0.5
        // = 18.75.
        var resizeFloat = SESSION.isBootcamp ? 0.75f : 1f;
        transformObject.localScale = new Vector3(1f, 1f, 1f);
        // z is fixed at -0.1, in front of objects at z 0.
        transformObject.position = new Vector3(App.param.worldWidth * resizeFloat / 2f * this.xLocation, App.param.worldHeight * resizeFloat / 2f * this.yLocation, -0.1f);
        textCanvas.eulerAngles = new Vector3(0f, 0f, this.initRotation);

        transformObject.localScale = originalScale;
    }

    /// <summary>
    /// Only the client that controls the gift's SupremeAmeba sucks it in and reports the donation,
    /// so each gift is credited once.
    /// </summary>
    private void processGift(Gift gift)
    {
        // state internal variables
        if ((gift.ownerAmeba is SupremeAmeba) && gift.ownerAmeba.IsMaster() && !gifts.Contains(gift))
        {
            gifts.Add(gift);
            StartCoroutine(suckingGift(gift));
        }
    }

    /// <summary>
    /// Called every 0.3 s and after each donation on the master.
    /// </summary>
    private void updateTextCanvas()
    {
        // Without a local player, only the owner state is shown and no personal numbers.
        var person = SESSION.gameManager.player;

        // amountToOwn means difference amount between attempting action and needed minimum gift of current gate weight
        int amountToOwn;

        // The owner gets -1, which hides the label. Otherwise, with owner amount 40, deltaToOwn 5
        // and 10 already given, the label shows 35.
        if (person != null)
        {
            var ownerId = person.GetOwnerId();

            // person is ONWER at the moment
            if (ownerId == currentOwnerId)
                amountToOwn = -1;
            else
                amountToOwn = currentOwnerAmount + App.param.deltaToOwn - GetContributionByActorId(ownerId);

            // show amount needed to reach weight
            if (amountToOwn > 0)
                amountToOwnLabel.text = string.Empty + amountToOwn;
            else
                amountToOwnLabel.text = string.Empty;
        }
        else
        {
            amountToOwnLabel.text = string.Empty;
        }

        totalAmountLabel.text = currentTotal.ToString();

        if (person != null)
        {
            var ownerId = person.GetOwnerId();
            // Recomputed without the owner check; it is shown only in the non-owner branches
            // below.
            amountToOwn = currentOwnerAmount + App.param.deltaToOwn - GetContributionByActorId(ownerId);

            // player if OWNER
            if (currentOwnerId == person.GetOwnerId())
            {
                ring.color = new Color(0f, 1f, 0f);
                text1.text = App.text("gate_owned_by_you");
                text2.text = App.text("gate_your_contribution", "mass", GetContributionByActorId(ownerId).ToString());
            }
            // somebody is owner
            else if (currentOwnerId != 0)
            {
                ring.color = new Color(0f, 0.7f, 1f);
                text1.text = App.text("gate_owned_by_others", "name", currentOwnerName);
                text2.text = App.text("gate_need_to_feed", "mass", amountToOwn.ToString());
            }
            // nobody is owner
            else
            {
                ring.color = new Color(0.7f, 0.7f, 0.7f);
                text1.text = App.text("gate_free");
                text2.text = App.text("gate_need_to_feed", "mass", amountToOwn.ToString());
            }
        }
        else
        {
            text2.text = string.Empty;
            // somebody is owner
            if (currentOwnerId != 0)
            {
                ring.color = new Color(0f, 0.7f, 1f);
                text1.text = App.text("gate_owned_by_others", "name", currentOwnerName);
            }
            // nobody is owner
            else
            {
                ring.color = new Color(0.7f, 0.7f, 0.7f);
                text1.text = App.text("gate_free");
            }
        }
    }

    /// <summary>
    /// A linear scan that returns 0 for actors who never donated.
    /// </summary>
    public int GetContributionByActorId(int id)
    {
        foreach (KeyValuePair<int, int> pair in donors)
        {
            if (pair.Key == id)
            {
                return pair.Value;
            }
        }
        return 0;
    }

    /// <summary>
    /// Uses the same rule as DonateRPC's takeover test, but returns 0 for the current owner.
    /// </summary>
    public int GetAmountToOwnByActorId(int id)
    {
        if (id == currentOwnerId)
            return 0;
        else
            return currentOwnerAmount + App.param.deltaToOwn - GetContributionByActorId(id);
    }

    public bool IsInToughWith(SupremeAmeba ameba)
    {
        return visitors.Contains(ameba);
    }

    //=> GATE METHODS
    IEnumerator suckingGift(Gift gift)
    {
        if (gift != null)
        {
            gift.NetralizePhysic();

            while (gift != null && Vector3.Distance(gift.transform.position, transform.position) > guardColider.radius * 1.3f * transform.localScale.x)
            {
                Vector3 newPos = Vector3.Lerp(gift.transform.position, transform.position, 0.05f);
                gift.transform.position = newPos;
                yield return null;
            }

            if (gift != null)
            {
                // sucking is finished
                SupremeAmeba ameba = gift.ownerAmeba as SupremeAmeba;
                // processGift admitted only gifts owned by a SupremeAmeba, so this cast holds.
                int ownerId = ameba.GetOwnerId();
                int mass = Mathf.RoundToInt(gift.GetMass());

                donate(ownerId, ameba.Alias, mass);

                // The gift is eaten only after its mass was read and donated.
                gift.EatMe(0, Vector3.zero, Vector3.zero);
            }
        }
    }

    private void takeOwnership(int ownerId, string alias, int mass)
    {
        int oldId = currentOwnerId;
        
        currentOwnerAmount = mass;
        currentOwnerName = alias;
        // The fields are set before gateChangingOwner so the payload's owned counts reflect the
        // new owner.
        currentOwnerId = ownerId;

        gateChangingOwner(oldId, currentOwnerId);
    }

    private void donate(int ownerId, string alias, int mass)
    {
        // Applied directly only by the master inside a room; otherwise it goes to the master
        // client.
        if (PhotonNetwork.room != null && isMaster)
        {
            DonateRPC(ownerId, alias, mass);
        }
        else
        {                
            GetComponent<PhotonView>().RPC("DonateRPC", PhotonTargets.MasterClient, new object[] { ownerId, alias, mass });
        }
    }

    [PunRPC]
    public void DonateRPC(int ownerId, string alias, int mass)
    {
        // Donations accumulate per actor.
        if (donors.ContainsKey(ownerId))
        {
            donors[ownerId] += mass;
        }
        else
        {            
            donors.Add(ownerId, mass);
        }

        if (ownerId != currentOwnerId)
        {
            // Takeover example: owner amount 20, deltaToOwn 5, and a donor with 10 who gives 15
            // reaches 25 >= 25. The donor becomes owner with amount 25.
            if (currentOwnerAmount + App.param.deltaToOwn <= GetContributionByActorId(ownerId))
            {
                takeOwnership(ownerId, alias, GetContributionByActorId(ownerId));
            }            
        }
        else
        {          
            // An owner donating more raises the bar challengers must clear.
            currentOwnerAmount = GetContributionByActorId(ownerId);
        }

        currentTotal += mass;

        // Refreshed immediately instead of waiting for the next 0.3 s tick.
        updateTextCanvas();
    }

    //=> TRIGGER METHODS
    protected void OnTriggerEnter2D(Collider2D other)
    {
        // GIFT
        if (other.gameObject.GetComponent<Gift>())
        {
            // One collider can be both a gift and an ameba, so both checks run independently.
            Gift gift = other.gameObject.GetComponent<Gift>();
            processGift(gift);
        }

        // PERSON-AMEBA
        if (other.gameObject.GetComponent<SupremeAmeba>())
        {
            SupremeAmeba ameba = other.gameObject.GetComponent<SupremeAmeba>();

            // A hosted ameba is ignored. The threshold uses prevCurrentOwnerAmount, the last owner
            // amount written by sendNetworkData, which starts at -1.
            if (ameba.HostAmeba == null && !visitors.Contains(ameba) && ameba.GetMass() > this.prevCurrentOwnerAmount + App.param.minGiftingAmebaWeight)
            {
                visitors.Add(ameba);
                ameba.setActiveGate(this);
            }
        }
    }

    protected void OnTriggerExit2D(Collider2D other)
    {
        // PERSON-AMEBA
        if (other.gameObject.GetComponent<SupremeAmeba>())
        {
            SupremeAmeba ameba = other.gameObject.GetComponent<SupremeAmeba>();

            // The ameba leaves only if it is unhosted and was admitted on entry.
            if (ameba.HostAmeba == null && visitors.Contains(ameba))
            {
                visitors.Remove(ameba);
                ameba.resetActiveGate();
            }
        }
    }

    IEnumerator refreshTextCanvas()
    {
        while (true)
        {
            updateTextCanvas();
            yield return new WaitForSeconds(0.3f);
        }
    }

    IEnumerator checkVisitors()
    {
        while (true)
        {
            // Destroyed objects compare equal to null in Unity and are dropped here.
            gifts = gifts.Where(s => s != null).ToList();
            visitors = visitors.Where(s => s != null).ToList();
            // The animator is toggled only on transitions between empty and non-empty.
            if (visitors.Count == 0)
            {
                if (isActive)
                    activateGate(false);
            }
            else if (!isActive)
            {
                activateGate(true);
            }
            yield return new WaitForSeconds(0.5f);
        }
    }

    void activateGate(bool flag)
    {
        animator.SetActive(flag);
        isActive = flag;
    }

    /// <summary>
    /// Delta encoding: each value is added under a short key only when it changed since the last
    /// call or on a full update.
    /// </summary>
    public override bool sendNetworkData(Dictionary<string, object> dic, bool isFullUpdate = false, PhotonPlayer photonPlayer = null)
    {
        int newAmount = currentOwnerAmount;
        if (prevCurrentOwnerAmount != newAmount || isFullUpdate)
        {
            prevCurrentOwnerAmount = newAmount;
            dic.Add("oa", newAmount);
        }

        int newTotal = currentTotal;
        if (prevTotal != newTotal || isFullUpdate)
        {
            prevTotal = newTotal;
            dic.Add("t", newTotal);
            // Donors travel only together with the total under "t".
            dic.Add("d", donors);
        }

        int newOwnerId = currentOwnerId;
        if (prevCurrentOwnerId != newOwnerId || isFullUpdate)
        {
            prevCurrentOwnerId = newOwnerId;
            dic.Add("id", newOwnerId);
        }

        float newXLocation = xLocation;
        if (prevXLocation != newXLocation || isFullUpdate)
        {
            prevXLocation = newXLocation;
            dic.Add("xl", newXLocation);
        }

        float newYLocation = yLocation;
        if (prevYLocation != newYLocation || isFullUpdate)
        {
            prevYLocation = newYLocation;
            dic.Add("yl", newYLocation);
        }

        float newInitRotation = initRotation;
        if (prevInitRotation != newInitRotation || isFullUpdate)
        {
            prevInitRotation = newInitRotation;
            dic.Add("r", newInitRotation);
        }

        string newOwnerName = currentOwnerName;
        if (prevCurrentOwnerName != newOwnerName || isFullUpdate)
        {
            prevCurrentOwnerName = newOwnerName;
            dic.Add("al", newOwnerName);
        }

        string newGateName = gateName;
        if (prevGateName != newGateName || isFullUpdate)
        {
            prevGateName = newGateName;
            dic.Add("gn", newGateName);
        }

        return base.sendNetworkData(dic, isFullUpdate);
    }

    [PunRPC]
    public override void itemUpdatePRC(Dictionary<string, object> dic)
    {
        // The master holds the authoritative state, so it ignores these updates.
        if (!isMaster)
        {
            bool isLocationUpdated = false;
            if (dic.ContainsKey("oa"))
            {
                currentOwnerAmount = (int)dic["oa"];
            }

            if (dic.ContainsKey("id"))
            {
                currentOwnerId = (int)dic["id"];
            }

            if (dic.ContainsKey("t"))
            {
                currentTotal = (int)dic["t"];
                donors = (Dictionary<int, int>)dic["d"];
            }

            if (dic.ContainsKey("xl"))
            {
                isLocationUpdated = true;
                xLocation = (float)dic["xl"];
            }

            if (dic.ContainsKey("yl"))
            {
                isLocationUpdated = true;
                yLocation = (float)dic["yl"];
            }

            if (dic.ContainsKey("r"))
            {
                isLocationUpdated = true;
                initRotation = (float)dic["r"];
            }

            if (dic.ContainsKey("al"))
            {
                // An owner name change also triggers SetUpPosition, the same as a placement
                // change.
                isLocationUpdated = true;
                currentOwnerName = dic["al"].ToString();
            }

            if (dic.ContainsKey("gn"))
            {
                gateName = dic["gn"].ToString();
                gateNameLabel.text = this.gateName;
            }

            if (isLocationUpdated)
            {
                SetUpPosition();
            }

            base.itemUpdatePRC(dic);
        }
    }

    //=> photon part
    protected override void OnSerialize(PhotonStream stream, PhotonMessageInfo info)
    {
        if (stream.isWriting)
        {
            // The full state is written every time. The read branch below must consume values in
            // exactly this order.
            stream.SendNext(currentOwnerAmount);
            stream.SendNext(currentTotal);
            stream.SendNext(donors);
            stream.SendNext(currentOwnerId);
            stream.SendNext(xLocation);
            stream.SendNext(yLocation);
            stream.SendNext(initRotation);
            stream.SendNext(currentOwnerName);
            stream.SendNext(gateName);
        }
        else
        {
            bool isLocationUpdated = false;

            currentOwnerAmount = (int)stream.ReceiveNext();
            currentTotal = (int)stream.ReceiveNext();
            donors = (Dictionary<int, int>)stream.ReceiveNext();
            currentOwnerId = (int)stream.ReceiveNext();

            xLocation = (float)stream.ReceiveNext();
            // Each received placement value or owner name is compared with the last one received;
            // any difference repositions the gate once.
            if (xLocation != prevXLocation)
            {
                prevXLocation = xLocation;
                isLocationUpdated = true;
            }

            yLocation = (float)stream.ReceiveNext();
            if (yLocation != prevYLocation)
            {
                prevYLocation = yLocation;
                isLocationUpdated = true;
            }

            initRotation = (float)stream.ReceiveNext();
            if (initRotation != prevInitRotation)
            {
                prevInitRotation = initRotation;
                isLocationUpdated = true;
            }

            currentOwnerName = (string)stream.ReceiveNext();
            if (currentOwnerName != prevCurrentOwnerName)
            {
                prevCurrentOwnerName = currentOwnerName;
                isLocationUpdated = true;
            }

            gateName = (string)stream.ReceiveNext();
            gateNameLabel.text = gateName;

            if (isLocationUpdated)
            {
                SetUpPosition();
            }
        }
        base.OnSerialize(stream, info);
    }
}
