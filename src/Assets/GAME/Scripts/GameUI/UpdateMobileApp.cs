/*
 * Menu prompting an app update: showMenu keeps an optional store URL, and the next button opens it
 * only when the toggle is on, then goes back.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UpdateMobileApp : MenuBase {
	private string storeURL;

	public UpdateMobileApp() {
	}

	public override void showMenu(object data = null) {
		if(data != null) {
			Dictionary<string,object> dic = data as Dictionary<string,object>;
			if(dic.ContainsKey("app_store_url")) {
				storeURL = dic["app_store_url"].ToString();
			}
		}
	}

	public void nextButtonClicked(Toggle toggle) {
		if(toggle.isOn && storeURL != null) { 
			Application.OpenURL(storeURL);
		}
		SESSION.menuManager.GoBack();
	}
}
