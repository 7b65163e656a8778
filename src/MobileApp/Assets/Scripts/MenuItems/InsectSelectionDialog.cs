/*
 * Details view for one insect type, passed in as a boxed int. It hides every InsectBody under
 * metaRoot and finds the InsectMeta whose insectType matches. It then activates that meta's
 * walking preview and fills in the name and the maximum mass and acid from InsectLimits. A locked
 * type gets the lock panel and text and an unticked, hidden toggle. toggleChanged then sets Go or
 * Back from the toggle, overriding the buttons chosen just before it. selectButtonPressed stores
 * the type in SESSION.sm only when the toggle is on.
 */
using UnityEngine;
using UnityEngine.UI;

public class InsectSelectionDialog : MenuBase {

    [SerializeField]
    private GameObject metaRoot;

    [SerializeField]
    private Text type;
    [SerializeField]
    private Text mass;
    [SerializeField]
    private Text acid;

    [SerializeField]
    private Text lockText;

    public GameObject GoButton;
    public GameObject BackButton;
    public GameObject toggleGO;
    public GameObject lockPanel;

    private Toggle toggle;
    private InsectType insectType;
    private InsectMeta insectMeta;

    public override void showMenu(object data = null) {
        toggle = toggleGO.GetComponent<Toggle>();
        
        // Null data throws when unboxed, and so does any type other than a boxed int.
        insectType = (InsectType)(int)data;
        insectMeta = null;

        //hide all monsters
        InsectBody[] monsters = metaRoot.GetComponentsInChildren<InsectBody>();        
        // Every preview is hidden first, so only the selected type's walker stays visible.
        foreach (InsectBody mon in monsters) {
            mon.gameObject.SetActive(false);
        }
        //find meta for selected type
        InsectMeta[] metas = metaRoot.GetComponentsInChildren<InsectMeta>();
        foreach(InsectMeta meta in metas) {
            if (meta.insectType == insectType) {
                insectMeta = meta;
                break;
            }
        }
        //initialize all components
        if (insectMeta != null) {
            insectMeta.walkedSpider.SetActive(true);
            type.text = App.text(insectMeta.typeBundle);
            mass.text = InsectLimits.limits[insectType].maxMass.ToString();
            acid.text = InsectLimits.limits[insectType].maxAcid.ToString();
            bool isSelectable = insectMeta.isSelectable();
            GoButton.SetActive(isSelectable);
            BackButton.SetActive(!isSelectable);
            
            toggleGO.SetActive(isSelectable);
            lockPanel.SetActive(!isSelectable);
            if (!isSelectable) {
                lockText.text = insectMeta.GetLockText();
                toggle.isOn = false;
            } else {
                toggle.isOn = true;
            }

        } else {
            // With no matching meta, the labels keep their old text and only Back is shown.
            toggle.isOn = false;
        }

        toggleChanged(toggle);
    }

    public void selectButtonPressed(Toggle toggle) {
        if (toggle.isOn) {
            SESSION.sm.SetInsectType(insectType);
        }        
    }

    public void toggleChanged(Toggle toggle) {
        GoButton.SetActive(toggle.isOn);
        BackButton.SetActive(!toggle.isOn);

    }

    public void backButtonPressed() {
        SESSION.menuManager.GoBack();
    }

}
