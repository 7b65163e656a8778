/*
 * Options screen that mirrors and edits settings stored through SESSION.sm: sound, an add-me
 * option, accelerometer versus joystick movement, and the preferred region. Stored flags are
 * negative (sound off, add-me disabled), so each toggle shows and writes the inverse. Picking a
 * region stores it and disconnects Photon.
 */
using UnityEngine;
using UnityEngine.UI;

public class OptionMenu : MenuBase
{
    public GameObject moveControl;
    public GameObject comboBox;
    public Text selectedRegion;
    public Toggle soundToggle;
    public Toggle addMeToggle;
    public Toggle accelToggle;
    public Toggle joystickToggle;
    public GameObject backButton;
    public GameObject regionSelector;
    public GameObject addMeSelector;

    private bool compboIsActive;

    public override void showMenu(object data = null)
    {
        comboBox.SetActive(false);
        // The movement choice only appears on mobile screens, and the add-me row only on the
        // Facebook canvas when not on a mobile platform.
        moveControl.SetActive(GameUtils.IsMobileScreen());
        string region = SESSION.sm.GetPreferableRegion();
        soundToggle.isOn = SESSION.sm.IsSoundOff() == false;
        bool isOff = SESSION.sm.IsDisableAddMe();
        bool addmeFlag = SESSION.isFBCanvas && !Application.isMobilePlatform;
        addMeSelector.SetActive(addmeFlag);
        addMeToggle.isOn = isOff == false;
        selectedRegion.text = App.text("reg_" + region);
        compboIsActive = false;
        bool preferJoystic =SESSION.sm.IsPreferJoystic();
		accelToggle.isOn = (preferJoystic == false);
		joystickToggle.isOn = (preferJoystic == true);
        regionSelector.SetActive(false);
    }

    public void selectRegionClicked()
    {
        // compboIsActive tracks the region dropdown, so repeated clicks open and close it.
        compboIsActive = !compboIsActive;
        comboBox.SetActive(compboIsActive);
    }

    public void regionSelectorClicked(string regionCode)
    {
        App.log("Selected Region: " + regionCode);
        
        backButton.SetActive(false);
        
        selectedRegion.text = App.text("reg_" + regionCode);
        SESSION.sm.SetPreferableRegion(regionCode);
        compboIsActive = false;
        comboBox.SetActive(compboIsActive);

        // The new region is saved before the Photon disconnect.
        SESSION.photonManager.disconnect(false);
    }

	public void moveControlChanged(bool isJoystickTogle)
    {
        // The two movement toggles are kept opposite: whichever one changed sets the other to its
        // inverse, then the joystick state is saved.
        if (isJoystickTogle)
        {
            accelToggle.isOn = !joystickToggle.isOn;
        }
        else
        {
            joystickToggle.isOn = !accelToggle.isOn;
        }

        SESSION.sm.SetPreferJoystick(joystickToggle.isOn);
    }

    public void soundToggleClicked()
    {
        SESSION.sm.SetSoundOff(soundToggle.isOn == false);
    }

    public void addMeToggleClicked()
    {
        SESSION.sm.SetDisableAddMe(addMeToggle.isOn == false);
    }

    public void backButtonClicked()
    {
        SESSION.menuManager.GoBack();
    }

}
