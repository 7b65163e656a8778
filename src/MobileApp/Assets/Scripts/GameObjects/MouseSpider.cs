/*
 * An insect body whose body color also tints every sprite under the legs object, before the base
 * color parts.
 */
using UnityEngine;
using UnityEngine.UI;



public class MouseSpider : InsectBody {


    public override void SetBodyColor(string c) {
        Color bodyColor = getColorByString(c);
        SpriteRenderer[] grs = legs.gameObject.GetComponentsInChildren<SpriteRenderer>();
        foreach (SpriteRenderer sr in grs) {
            sr.color = bodyColor;
        }

        base.SetBodyColor(c);
    }

}
