/*
 * Drives a bot-controlled SupremeAmeba. On the owning client, Start launches several coroutines.
 * watchForTarget picks prey from radar data and may plan a split attack. whiteListDetector drops
 * targets that are chased too long. seekForGate assigns a capturable gate, and contrinuteToGate
 * then moves the bot to it and gifts mass. Each frame, Update steers toward targetNE through
 * directToTarget, which adds push-away vectors from a nearby big enemy and from close walls.
 * Non-owner copies only wait for a team id and alias, then register with the match manager.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System;

public class BotManager : SupremeAmeba {
    /// <summary>
    /// This is shared state. Coroutines set it, Update steers toward it, and while it is non-null
    /// watchForTarget waits in its inner loop.
    /// </summary>
    public NetworkObject targetNE;

    private float minMass = 10f;

    private bool isGateCapturing = false;
    private bool isSplittingSoon = false;

    /// <summary>
    /// Holds objects the bot will not pick as prey. It is filled by whiteListDetector and meetGift,
    /// and whiteListDetector wipes it once per cycle.
    /// </summary>
    private List<NetworkObject> whiteList = new List<NetworkObject>();

    RadarData rd = null;

    private bool isDefensing = false;

    protected override void Awake() {
        tcanvas = Instantiate(SESSION.resourceReferral.botTextCanvasPrefab);
        setupTextlayer(tcanvas);
        base.Awake();
    }

    // Use this for initialization
    protected override void Start() {
        base.Start();
        updateRate = 0.5f;

        // Only the PhotonView owner runs the bot's decision coroutines.
        if (GetComponent<PhotonView>().isMine) {
            StartCoroutine(watchForTarget());
            StartCoroutine("whiteListDetector");
            randomDirection();
            StartCoroutine("seekForGate");
        } else {
            StartCoroutine("waitForIdentification");
        }

    }

    IEnumerator waitForIdentification() {
        // Polls every frame until a non-negative team id and a non-empty alias are both present.
        while (GetTeamId() < 0 || string.IsNullOrEmpty(Alias)) {
            yield return null;
        }

        SESSION.matchManager.registerSlaveBot(this);
    }

    IEnumerator seekForGate() {
        yield return null;


        // Runs every 20 seconds while this client is master. It acts only when mass exceeds
        // minBotMassToSeekForGate and no gate is already active.
        while (isMaster) {
            if (GetMass() > App.param.minBotMassToSeekForGate && activeGate == null) {
                Gate gate = SESSION.gatesSupervisor.FindClosestCapturableGate(this, 10);
                if (gate != null && gate.currentOwnerId != GetOwnerId()) {
                    setActiveGate(gate);


                    // With more than twice the threshold mass and the gate over 3 units away, the
                    // bot splits to get there faster.
                    if (GetMass() > App.param.minBotMassToSeekForGate*2 && Vector3.Distance(transform.position, gate.transform.position) > 3 ) {
                        Split(true);
                    }
                }
            }
            yield return new WaitForSeconds(20);
        }
    }

    public override void setActiveGate(Gate gate) {
        // A gate stays active until resetGateCapturing clears it.
        if (activeGate != null) return;

        base.setActiveGate(gate);

        if (isMaster) {
            int amountToOwn = gate.GetAmountToOwnByActorId(GetOwnerId());
            if (amountToOwn == 0) {
                resetGateCapturing();
                return;
            }

            // The budget is half the rounded mass, using integer division: mass 301 gives 150.
            // Capturing starts only if the remaining amount is below the budget. The bot then pays
            // a random target of 100% to just under 130% of it, because the integer Range excludes
            // its maximum.
            int mass = Mathf.RoundToInt(GetMass())/2;

            if (amountToOwn < mass) {
                isGateCapturing = true;
                StartCoroutine(contrinuteToGate(gate, UnityEngine.Random.Range(amountToOwn, Mathf.RoundToInt(amountToOwn*1.3f))));
            }
        }
    }

    /// <summary>
    /// Each step re-aims at the gate. When the bot's edge is within 1.1 times the gate's scaled
    /// radius, it gifts and adds the returned amount to the total. The loop ends when the total
    /// reaches the target or the gate is destroyed, and either way capturing is then reset.
    /// </summary>
    IEnumerator contrinuteToGate(Gate gate, int mass) {
        float total = 0f;
        while (true) {
            if (gate == null) break;
            Vector3 dir = gate.transform.position - transform.position;
            currentDirection = new Vector2(dir.x, dir.y);

            if (distanceToItem(gate) < gate.GetRadius()* 1.1f *gate.transform.localScale.x) {
                total += Gifting();
            } 
            if (total >= mass) {
                break;
            }
            yield return new WaitForSeconds(UnityEngine.Random.Range(0.4f, 1.2f));
        }
        resetGateCapturing();
    }




    /// <summary>
    /// If the target is still the same after a random 3–10 second wait, it is treated as
    /// unreachable: it is whitelisted and dropped. The list is wiped 5 seconds later, so the object
    /// can be chosen again in a later cycle.
    /// </summary>
    IEnumerator whiteListDetector() {
        while (true) {
            yield return new WaitForSeconds(5);
            if (targetNE == null) continue;

            NetworkObject currentTarget = targetNE;
            yield return new WaitForSeconds(UnityEngine.Random.Range(3f, 10f));
            if (currentTarget == targetNE) {
                whiteList.Add(currentTarget);
                targetNE = null;
            }
            yield return new WaitForSeconds(5);
            whiteList.Clear();
        }
    }

    public override void AddMass(float m, bool instantly = false) {
        if ( this != null) {
            base.AddMass(m, instantly);

            // Keeps the bot's target mass from falling below minMass, which is 10.
            targetMass = Mathf.Clamp(targetMass, minMass, int.MaxValue);
        }
    }

    protected override void meetGift(Gift gift) {
        if (isMaster && gift != null && gift.ownerAmeba != null) {
            // The bot stops chasing, and whitelists, the ameba that owns a gift it meets.
            whiteList.Add(gift.ownerAmeba);
            if (targetNE != null && gift.ownerAmeba.GetInstanceID() == targetNE.GetInstanceID()) {
                targetNE = null;
            }
        }
    }

    protected override void meetAcidContainer(AcidContainer acidContaier) {
        // The bot only takes an active container lighter than itself. Sound volume scales as the
        // container's mass divided by 60.
        if (isMaster && acidContaier.IsActive) {
            float mass = acidContaier.GetMass();
            if (mass < GetMass()) {
                SESSION.soundManager.playLocalSound(SoundType.take_off, transform.position, mass/60f);
                acidContaier.EatMe(0, default(Vector3), default(Vector3));
            }
        }
    }

    protected override void Update() {
        base.Update();
        if (isMaster&& targetNE!=null) {
            directToTarget(targetNE);
        }

    }

    IEnumerator watchForTarget() {
        bool readyForSplitAttack = false;
        while (true) {
            Item ta = null;
            // Re-evaluated every 1.1 seconds. The whole pass is skipped while HostAmeba is set.
            yield return new WaitForSeconds(1.1f);
            if (HostAmeba!=null) {
                continue;
            }


            rd = GetComponent<RadarManager>().GetRadarData(this);


            // While the bot is capturing, the active gate takes over as the target.
            if (isGateCapturing) {
                if (activeGate != null) {
                    targetNE = activeGate;


                }
            }


            if (targetNE == null) {

                ta = getClosestEatableAmeba(rd);
                if (whiteList.Contains(ta)) ta = null;
                if (ta != null) {
                    // A target outside the World bounds that is not a SupremeAmeba gets EatMe
                    // called on it instead of being chased.
                    if (targetIsOutOfBoard(ta.gameObject) && !(ta is SupremeAmeba)) {
                        ta.EatMe(0, default(Vector3), default(Vector3));
                        yield return null;
                        continue;
                    }
                    targetNE = ta;
                    readyForSplitAttack = isSuitableForSplitAttach(ta);
                }

                // Yields each frame until targetNE is cleared elsewhere: by whitelisting, a gift,
                // or a missing target. A planned split attack fires once, when the edge gap falls
                // below half the bot's radius.
                while (targetNE != null) {
                    if (readyForSplitAttack) {
                        if (isSplitAttackDistance(targetNE)) {
                            Split(true);
                            readyForSplitAttack = false;
                        }
                    }

                    yield return null;
                } 
            } 
        }
    }

    bool targetIsOutOfBoard(GameObject go) {
        Vector3 pos = go.transform.position;
        return pos.x < World.minX || pos.x > World.maxX || pos.y < World.minY || pos.y > World.maxY;
    }

    /// <summary>
    /// A split attack needs all of the following: enough mass, at most 3 brothers, a radius 2–5
    /// times the target's, and a 1-in-3 roll, since Range(1,4) yields 1, 2 or 3.
    /// </summary>
    bool isSuitableForSplitAttach(Item ta) {
        if (GetMass() < App.param.minSplittableAmebaWeight) return false;
        if (CountBrothers() > 3) return false;
        float sizeRatio = GetRadius() / ta.GetRadius();
        if (sizeRatio < 2 || sizeRatio > 5) return false;
        if (UnityEngine.Random.Range(1, 4) > 1) return false;
        
        return true;
    }

    bool isSplitAttackDistance(NetworkObject ta) {
        return distanceToItem(ta) < GetRadius() / 2;
    }

    void botDefence() {
        if (!isDefensing) {
            // A roll from 0 to 15 below 4 (about 27%) triggers Defense. Otherwise a fresh roll
            // below 1 triggers a split. Either action blocks further defence until
            // defenceReloading clears the flag 5–14 seconds later.
            float prob = UnityEngine.Random.Range(0f, 15f);
            if (prob < 4) {
                Defense();
                isDefensing = true;
                StartCoroutine("defenceReloading");
            } else if (UnityEngine.Random.Range(0f, 15f) < 1) {
                Split(true);
                isDefensing = true;
                StartCoroutine("defenceReloading");
            }
        }
    }

    IEnumerator defenceReloading() {
        yield return new WaitForSeconds(UnityEngine.Random.Range(5, 15));
        isDefensing = false;
    }

    private void directToTarget(NetworkObject ta) {
        // If the target's object is gone, the target is dropped and no heading is computed.
        if (ta.gameObject == null) {
            targetNE = null;
            return;
        }

        Vector3 direction = ta.transformObject.position - this.transformObject.position;

        float dist = direction.magnitude;
        if (dist == 0) return;

        Vector3 normDirection = direction/dist;



        // The base heading is the unit vector to the target, times a random 80–100 per axis,
        // scaled by 0.25 in bootcamp sessions.
        float kX = UnityEngine.Random.Range(80f, 100f);
        float kY = UnityEngine.Random.Range(80f, 100f);

        float n = SESSION.isBootcamp? 0.25f: 1f;

        currentDirection = new Vector2(normDirection.x*kX*n, normDirection.y*n*kY);

        Item en = getClosestBigEnemy(rd);


        if (en != null) {
            float edist = Vector3.Distance(this.transformObject.position, en.transformObject.position);
            // Within 2.4 radii of a big enemy the bot abandons gate capture and may defend. A flee
            // vector of length 120 is added whenever any such enemy is on radar.
            if (edist < this.GetRadius() * 2.4f) {
                resetGateCapturing();
                botDefence();
            }

            Vector3 addDir = this.transformObject.position - en.transformObject.position;
            addDir = addDir.normalized;
            Vector2 addDir2 = new Vector2(addDir.x, addDir.y) * 120f;
            currentDirection += addDir2;
        }

        Wall w = getClosestWall(rd);

        if (w != null) {
            Vector2 wallPoint = Geometry.GetClosestPoint(this, w.GetComponent<Collider2D>());

            Vector2 pos = new Vector2(transformObject.position.x, transformObject.position.y);

            // wdist is the gap between the wall and the bot's edge. Below 2 units the push grows
            // linearly: a gap of 0.5 gives 1.5 × 120 = 180.
            float wdist = Vector2.Distance(wallPoint, pos) - GetRadius();

            if (wdist < 2) {
                Vector2 neg = pos - wallPoint;

                neg = neg.normalized * (2 - wdist) * 120f;

                currentDirection += neg;
            }
        }

    }

    private void resetGateCapturing() {
        isGateCapturing = false;
        resetActiveGate();
    }

    /// <summary>
    /// Sets a random starting heading, used before any target is found.
    /// </summary>
    void randomDirection() {
        currentDirection = new Vector3(UnityEngine.Random.Range(-100f, 100f), UnityEngine.Random.Range(-100f, 100f));
    }

    Wall getClosestWall(RadarData rd) {
        if (rd == null || rd.walls.Count == 0) return null;

        Wall closestWall = null;
        float dist = float.PositiveInfinity;
        float lastDist = 0f;
        foreach (Wall w in rd.walls) {
            Vector2 wallPoint = Geometry.GetClosestPoint(this, w.GetComponent<Collider2D>());

            Vector2 pos = new Vector2(transformObject.position.x, transformObject.position.y);
            lastDist = Vector2.Distance(wallPoint, pos);


            if (closestWall == null) {
                closestWall = w;
                dist = lastDist;
            } else {
                if (lastDist < dist) {
                    closestWall = w;
                    dist = lastDist;
                }
            }
        }


        return closestWall;
    }

    /// <summary>
    /// Finds the nearest radar enemy for which this bot's IsEatanbleBy(oa) is true. It skips
    /// brothers and enemies with a different cover id.
    /// </summary>
    Item getClosestBigEnemy(RadarData rd) {
        if (rd == null || rd.anemies.Count == 0) return null;

        Item closestAmeba = null;
        float dist = 0;
        float lastDist = 0;
        foreach (Item oa in rd.anemies) {
            if (!IsEatanbleBy(oa)) continue;

            if (oa is SupremeAmeba && IsBrotherWith((SupremeAmeba)oa)) continue;

            if (GetCoverId() != oa.GetCoverId()) continue;

            lastDist = distanceToItem(oa);

            if (closestAmeba == null) {
                closestAmeba = oa;
                dist = lastDist;
            } else {
                if (lastDist < dist) {
                    closestAmeba = oa;
                    dist = lastDist;
                }
            }
        }
        return closestAmeba;
    }

    /// <summary>
    /// The first Gift in the list wins at once, whatever its distance. Other prey is ranked by edge
    /// gap divided by its radius, so bigger prey counts as nearer: a gap of 4 at radius 2 scores 2
    /// and beats a gap of 3 at radius 1, which scores 3. The search skips null, protected,
    /// other-cover, same-team and brother entries.
    /// </summary>
    Item getClosestEatableAmeba(RadarData rd) {
        if (rd == null || rd.eatable.Count == 0) return null;

        Item closestAmeba = null;
        float dist = 0;
        float lastDist = 0;
        foreach (Item oa in rd.eatable) {
            if (oa == null) continue;

            if (oa.IsProtected) continue;
            if (GetCoverId() != oa.GetCoverId()) continue;
            if (GetTeamId()>-1 && GetTeamId() == oa.GetTeamId()) continue;

            if (oa is SupremeAmeba && IsBrotherWith((SupremeAmeba)oa)) continue;



            if (oa is Gift) {
                closestAmeba = oa;
                break;
            } else if (oa.IsEatanbleBy(this)) {
                lastDist = distanceToItem(oa);
                lastDist /= oa.GetRadius();

                if (closestAmeba == null) {
                    closestAmeba = oa;
                    dist = lastDist;
                } else {
                    if (lastDist < dist) {
                        closestAmeba = oa;
                        dist = lastDist;
                    }
                }

            }
        }
        return closestAmeba;
    }

    /// <summary>
    /// Returns the gap between edges: centre distance minus both radii, which is negative when the
    /// two overlap.
    /// </summary>
    private float distanceToItem(NetworkObject oa) {
        return Vector3.Distance(transformObject.position, oa.transformObject.position) - GetRadius() - oa.GetRadius();
        
    }



}
