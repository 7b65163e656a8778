/*
 * Fills four key-help labels with localized text at start, then hides this panel once the stored
 * game count exceeds the configured key-help threshold.
 */
using UnityEngine;
using UnityEngine.UI;

public class BrowserControlHelp : MonoBehaviour {
	public Text moveCursorLabel;
	public Text feedLabel;
	public Text defenseLabel;
	public Text splitLabel;

	void Start () {
		moveCursorLabel.text = App.text ("browser_mouse_move");
		feedLabel.text = App.text ("browser_feed");
		defenseLabel.text = App.text ("browser_defense");
		splitLabel.text = App.text ("browser_split");
		if (SESSION.sm.GetGameNum () > App.param.gameNumToShowKeyHelp) {
			gameObject.SetActive(false);
		}
	}

}
