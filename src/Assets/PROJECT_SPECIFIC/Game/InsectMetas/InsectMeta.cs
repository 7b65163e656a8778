/*
 * Per-insect component holding the type, picture, bundle name and unlock star count; the base type
 * is always selectable and has no lock text.
 */
using UnityEngine;

public class InsectMeta : MonoBehaviour {
    public InsectType insectType;
    public Sprite picture = null;
    public GameObject walkedSpider;
    public string typeBundle;
    public int starsToUnlock = 0;
    
    public virtual bool isSelectable() { // special requests check
        return true;
	}

    public virtual string GetLockText() {
        return string.Empty;
    }
}
