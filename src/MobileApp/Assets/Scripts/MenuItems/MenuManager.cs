/*
 * Stack-based navigation for the menu pages under m_menuRoot, plus a message queue.
 * m_navigationHistory holds the open pages, with the visible one last. Going to a page hides the
 * current top and pushes the target; GoBack pops the top and reshows the page below it. With one
 * page or none, GoBack hides everything. When the top page reports isBlocked, a new target is
 * inserted just below it, so it appears once the blocking page closes. Animate activates the
 * object, calls showMenu or hideMenu, sets the canvas sorting order to the stack depth and sets
 * the animator bool named by m_animationPropertyName. A coroutine checks the message queue each
 * second. With no page open it shows the side message box; otherwise it opens messageBoxMenu
 * unless the top page is blocked.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MenuManager : MonoBehaviour
{
	[SerializeField]
	private Transform m_menuRoot;

	[SerializeField]
	private string m_animationPropertyName;

    public SideMessageBox SideMessage;

    [SerializeField]
    private List<GameObject> m_navigationHistory;

    private Queue messagePool = new Queue();
    private string prevMessageIdInQueue;


    public void GoBack() {
        if (m_navigationHistory.Count > 1) {
            int targetPosition = m_navigationHistory.Count - 1;
            // For example, with history [A, B, C], B is shown again and C is removed and hidden. B
            // is animated while the count is still 3.
            Animate(m_navigationHistory[targetPosition - 1], true);
            GameObject sourcePage = m_navigationHistory[targetPosition];
            m_navigationHistory.RemoveAt(targetPosition);
            Animate(sourcePage, false);
        } else {
            // With a single page, or none, going back closes the whole menu.
            HideMenu();
        }
    }

	public void HideMenu() {
		if (m_navigationHistory.Count > 0) {
			Animate(m_navigationHistory[m_navigationHistory.Count - 1], false);
			m_navigationHistory.Clear();
		}
		// Deactivates every active MenuBase under the root, including pages that were never in the
		// history.
		MenuBase[] menuBases = m_menuRoot.GetComponentsInChildren<MenuBase>();
		foreach (MenuBase menuBase in menuBases) {
			menuBase.gameObject.SetActive(false);
		}
	}

    public void GoToMenuByName(string name, object data = null) {        
        GameObject target = null;
        // Inactive pages are included because hidden pages are inactive. The first object whose
        // name matches wins; an unknown name does nothing.
        MenuBase[] menues = m_menuRoot.gameObject.GetComponentsInChildren<MenuBase>(true);
        foreach (MenuBase mb in menues) {
            if (mb.gameObject.name == name) {
                target = mb.gameObject;
                break;
            }
        }
        if (target != null) {
            GoToMenuWithData(target, data); 
        }
    }

    public void showMessage(MessageData md) {
        // Duplicates are only caught against the most recent id queued with noDuplicates. A
        // message without the flag clears that id, and so does an empty queue in the watcher.
        if (md.noDuplicates && prevMessageIdInQueue == md.id) {
            return;
        }
        messagePool.Enqueue(md);
        prevMessageIdInQueue = md.noDuplicates ? md.id : null;
    }

    public void GoToMenu(GameObject target) {
        GoToMenuWithData(target, null);
    }

    public void GoToMenuWithData(GameObject target, object data = null) {
        if (target == null) {
            return;
        }
        if (m_navigationHistory.Count > 0) {
            GameObject currentMenu = m_navigationHistory[m_navigationHistory.Count - 1];
            if (currentMenu.GetComponent<MenuBase>().isBlocked) {
                // For example, history [A, P] with P blocked becomes [A, T, P]. T is not animated
                // now; it is shown when GoBack pops P.
                m_navigationHistory.Insert(m_navigationHistory.Count - 1, target);                
                return;
            } else {
                // Data is passed along, but a hide calls hideMenu, which takes none.
                Animate(m_navigationHistory[m_navigationHistory.Count - 1], false, data);
            }
            
        }
        m_navigationHistory.Add(target);
        Animate(target, true, data);
    }

    private void Animate(GameObject target, bool direction, object data = null) {
        if (target == null) {
            return;
        }

        Vector3 targetPos = target.transform.position;
        target.SetActive(true); // by default
        MenuBase mb = target.GetComponent<MenuBase>();
        if (mb != null) {
            if (direction) {
                mb.showMenu(data);
            } else {
                mb.hideMenu();
            }        
        }

        Canvas c = target.GetComponent<Canvas>();
        if (c != null) {
            c.overrideSorting = true;
            // The depth comes from the count at call time. A newly pushed third page gets 3,
            // because it is animated after Add.
            c.sortingOrder = m_navigationHistory.Count;
        }

        Animator at = target.GetComponent<Animator>();
        if (at != null) {
            at.SetBool(m_animationPropertyName, direction);
        }
    }


   
    void Awake() {
        // Replaces any serialized history with an empty list and registers this manager in
        // SESSION.
        m_navigationHistory = new List<GameObject>();
        SESSION.menuManager = this;
        SideMessage.gameObject.SetActive(true);
    }

    void Start() {        
        StartCoroutine("watchForMessages");
    }

    public MessageData GetMessageFromPool() {
        if (messagePool.Count == 0) {
            return null;
        }
        return (MessageData)messagePool.Dequeue(); 
    }

    public MessageData PeekMessageFromPool() {
        if (messagePool.Count == 0) {
            return null;
        }
        return (MessageData)messagePool.Peek();
    }

    private IEnumerator watchForMessages() {
        // Waits two seconds before the first check.
        yield return new WaitForSeconds(2.0f);
        while (true) {
            if (messagePool.Count > 0) {
                int len = m_navigationHistory.Count;
                if (len == 0) { // activeMenu is NULL
                    // Only peeks: the message stays in the pool while the side box is shown for
                    // its secToWait seconds.
                    MessageData messData = PeekMessageFromPool();
                    SideMessage.showMenu();
                    yield return new WaitForSeconds(messData.secToWait);
                    SideMessage.hideMenu();
                } else {
                    GameObject menuObj = m_navigationHistory[len - 1];
                    if (!menuObj.GetComponent<MenuBase>().isBlocked) {
                        // Checked again every second while messages remain queued.
                        GoToMenuByName("messageBoxMenu");                   
                    }
                }
            } else {
                // An empty queue forgets the last id, so a later message with the same id is
                // accepted again.
                prevMessageIdInQueue = null;
            }
            yield return new WaitForSeconds(1f);
        }
    }
}
