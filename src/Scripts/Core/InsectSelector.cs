/*
 * Ticks its toggle when this selector's insectType matches the stored choice, and opens the insect
 * selection dialog for that type when clicked.
 */
using UnityEngine;
using UnityEngine.UI;

public class InsectSelector : MonoBehaviour {
  public InsectType insectType;
  [SerializeField] Toggle toggle;
  
  public void updateStatus() {
    toggle.isOn = (SESSION.sm.GetInsectType() == insectType);
  }
  
  public void buttonCliked() {
    SESSION.menuManager.GoToMenuByName("insectSelectionDialog", insectType );
  }
  
}
