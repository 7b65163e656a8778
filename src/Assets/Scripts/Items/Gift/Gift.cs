/*
 * Drives a thrown gift item that a gate can absorb. It is protected for 0.2 s after Start. On the
 * master, its drift direction and rigidbody velocity then decay by 1% per frame until its physics
 * body is switched off. Gate calls NetralizePhysic before pulling it in, which also stops
 * master-side trigger handling. Other clients steer it toward the master's reported position.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Gift : Item
{
    public Color slavePlayerColor;

    /// <summary>
    /// The item that produced the gift. Gate accepts it only when this is a SupremeAmeba controlled
    /// locally.
    /// </summary>
    public Item ownerAmeba;

    /// <summary>
    /// Set once by NetralizePhysic and never cleared.
    /// </summary>
    private bool isNetrilized = false;

    //=> Awake Start and Update fuctions
    override protected void Start()
    {
        IsProtected = true;

        base.Start();

        StartCoroutine(activate());
    }

    override protected void Awake()
    {
        base.Awake();
    }

    override protected void Update()
    {
        if (isMaster)
        {
            // A direction of magnitude 1 falls below the 0.1 squared threshold (about 0.316) after
            // roughly 115 frames.
            this.currentDirection *= 0.99f;
            if (this.currentDirection.sqrMagnitude < 0.1f)
            {
                this.currentDirection = Vector2.zero;
                PhysicBody.SetActive(false);
            }
            else
            {
                PhysicBody.GetComponent<Rigidbody2D>().velocity *= 0.99f;
            }
        }
        
        base.Update();
    }

    // SPAWNING RELATED METHODS
    IEnumerator activate()
    {
        // Protection lasts 0.2 s after spawning.
        yield return new WaitForSeconds(0.2f);
        IsProtected = false;
    }

    public void NetralizePhysic()
    {
        this.isNetrilized = true;
        this.PhysicBody.SetActive(false);
    }

    public void pushForward(Vector2 force)
    {
        // The push is stored as the direction too, so Update's decay starts from it.
        currentDirection = force;
        this.PhysicBody.GetComponent<Rigidbody2D>().AddForce(force);
    }

    void changeBodyColor()
    {
        foreach (GameObject go in BodyRenderers)
        {
            go.GetComponentInChildren<SpriteRenderer>().color = slavePlayerColor;
        }
    }

    // TRIGGER METHODS
    protected override void OnTriggerStay2D(Collider2D other)
    {
        if (!isMaster)
        {
            return;
        }
        if (!isNetrilized)
        {
            base.OnTriggerStay2D(other);
        }
    }

    protected override void eatItem(Item me, Item oa)
    {
        // Only another gift's eating logic proceeds.
        if (oa is Gift)
            base.eatItem(me, oa);
    }


    //--------------------------------
    // photon part
    //--------------------------------
    protected override void OnSerialize(PhotonStream stream, PhotonMessageInfo info)
    {
        // Reset on every serialize, so it stays zero unless a moving update sets it below.
        masterPosition = Vector3.zero;

        if (stream.isWriting)
        {
            stream.SendNext(currentDirection);
            stream.SendNext(this.transform.position);
        }
        else
        {
            // set direction
            currentDirection = (Vector2)stream.ReceiveNext();
            Vector3 masterPositionNow = (Vector3)stream.ReceiveNext();

            // stand still
            if (currentDirection == Vector2.zero)
            {                    
                this.transform.position = masterPositionNow;
            }
            else
            {                
                // set un initialized objects in proper position
                if (this.transform.position == Vector3.zero)
                {
                    this.transform.position = masterPositionNow;
                }

                Vector3 deltaPosition = masterPositionNow - this.transform.position;
                // The positional error is added to the direction, pulling the local copy toward
                // the master's position.
                currentDirection += new Vector2(deltaPosition.x, deltaPosition.y);

                masterPosition = masterPositionNow;
            }
        }
        base.OnSerialize(stream, info);
    }
}
