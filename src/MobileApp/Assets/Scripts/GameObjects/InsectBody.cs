/*
 * Drives the sprite rig of one insect. It tints the color parts and sets the sorting order on the
 * level parts and every leg sprite. Each frame it swings the back segment behind turns and moves
 * the shadow with the heading. A coroutine, started on enable, polls the linked SupremeAmeba every
 * half second and shows its acid amount and excess mass through the acid mark and the mass-over
 * circle. Until SetSpider is called, the coroutine only keeps waiting.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class InsectBody : MonoBehaviour {


    public SpriteRenderer[] levelParts;
    public SpriteRenderer[] colorParts;
    public Transform shadow;

    private Transform myTransform;

    public Transform backBody;
    public InsectType insectType;
    public Animator legs;

    public SpriteRenderer acidMark;
    public GameObject massOverCircle;

    protected SupremeAmeba spider;

    private float prevAngle;
    private float backAngleMoment;


	private void OnEnable () {
        // Stopping first keeps a re-enabled object from running two watchers at once.
        StopAllCoroutines();
        StartCoroutine(markWatcher());
        myTransform = transform;
    }

    public virtual void SetBodyColor(string c) {
        foreach (SpriteRenderer sr in colorParts) {
            sr.color = getColorByString(c);
        }
    }

    public void SetSortingOrder(int level) {
        foreach (SpriteRenderer sr in levelParts) {
            sr.sortingOrder = level; 
        }
        SpriteRenderer[] grs = legs.gameObject.GetComponentsInChildren<SpriteRenderer>();
        foreach (SpriteRenderer sr in grs) {
            sr.sortingOrder = level;
        }
    }

    public virtual void SetSpider(SupremeAmeba suprime) {
        spider = suprime;
    }

    public virtual void SetLegsSpeed(float speed) {
        legs.speed = speed;
    }

    /// <summary>
    /// A named color from App.param.colors wins; any other string is parsed as hex by
    /// GameUtils.HexToColor.
    /// </summary>
    public Color getColorByString(string c) {
        if (App.param.colors.ContainsKey(c)) {
            return App.param.colors[c];
        }
        return GameUtils.HexToColor(c);
    } 

    /// <summary>
    /// Both start at -1, so the first poll counts a real value of zero as a change and still sets
    /// the visuals.
    /// </summary>
    private float currentAcidAmount = -1;
    private float currentMassOverAmount = -1;

    protected virtual void Update () {
        Vector3 v3 = myTransform.eulerAngles;
        float roughAngle = Mathf.Round(v3.z);
        // Angles are rounded to whole degrees, so sub-degree jitter does nothing.
        if (roughAngle != prevAngle) {
            float angleSpan = prevAngle - roughAngle;
            float clampedAngleSpan = Mathf.Clamp(angleSpan, -20, 20);
            // Only turns of up to 20 degrees per step add to the swing. For example, going from 10
            // to 5 adds 5. A wrap from 0 to 359 gives a span of -359 and is dropped, and only
            // prevAngle moves.
            if (angleSpan == clampedAngleSpan) {
                backAngleMoment += angleSpan; 
            }
            prevAngle = roughAngle;

            float mod = Mathf.Deg2Rad * prevAngle;
            // The shadow sits 0.1 units opposite the heading, offset by an extra degree. At
            // heading 0 this gives about (-0.0017, -0.1), just below the body.
            float shad_x = -Mathf.Sin(mod + Mathf.Deg2Rad) * .1f;
            float shad_y = -Mathf.Cos(mod + Mathf.Deg2Rad) * .1f;
            shadow.localPosition = new Vector3(shad_x, shad_y, 3.0f);

        }
        if (!backAngleMoment.AlmostEquals(0f, 0.5f)) {
            // The moment loses a fifth each frame (10, 8, 6.4, ...). Once AlmostEquals with
            // tolerance 0.5 reports it near zero, the back body keeps its last written angle.
            backAngleMoment = backAngleMoment - backAngleMoment / 5.0f;
            backBody.localEulerAngles = new Vector3(0, 0, backAngleMoment);
        }

        
	}

    private IEnumerator markWatcher() {
        while(true) {
            yield return new WaitForSeconds(0.5f);
            // Nothing is shown while no spider is linked or while the spider has a HostAmeba.
            if (spider == null) {
                continue;
            }
            if (spider.HostAmeba != null) {
                continue;
            }
            if (currentAcidAmount != spider.getAcidAmount(false)) {
                currentAcidAmount = spider.getAcidAmount(false);
                float opacity = spider.getAcidAmount(false);
                Color c = acidMark.color;
                // The acid amount is treated as a percentage of full opacity; 40 gives alpha 0.4.
                c.a = opacity / 100;
                acidMark.color = c;
            }
            if (currentMassOverAmount != spider.massOver) {
                currentMassOverAmount = spider.massOver;
                if (currentMassOverAmount == 0) {
                    massOverCircle.SetActive(false);
                } else {
                    massOverCircle.SetActive(true);
                    // The scale is massOver over the type's maxMass, plus 0.5, clamped to 0.5–1.5.
                    // For example, 50 over a max of 100 gives 1.0, and 150 gives 2.0, which is
                    // clamped to 1.5. The same factor is also used as the alpha.
                    float factor = Mathf.Clamp(currentMassOverAmount / InsectLimits.limits[spider.insectType].maxMass + 0.5f, 0.5f, 1.5f);
                    massOverCircle.transform.localScale = new Vector3(factor, factor, 1);
                    SpriteRenderer[] srs = massOverCircle.GetComponentsInChildren<SpriteRenderer>();
                    foreach (SpriteRenderer sr in srs) {
                        Color c = sr.color;
                        c.a = factor;
                        sr.color = c;
                    }
                }
            }
        }
    }

}
