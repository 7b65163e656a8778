/*
 * Base for menu pages. MenuManager calls showMenu with navigation data and hideMenu on leaving,
 * and reads isBlocked to decide whether a page may be covered.
 */
using UnityEngine;

public class MenuBase : MonoBehaviour {

    public virtual void showMenu(object data = null) {
    }

    public virtual void hideMenu() { 
    }    

    public virtual bool isBlocked {
        get {
            return false;
        }
    }

}
