using UnityEngine;

public class MouseSpiderMeta : InsectMeta {
	
	/// <summary>
	/// Selectable only when the player's stars strictly exceed starsToUnlock; the localized lock
	/// text gets that count as "num".
	/// </summary>
	public override bool isSelectable() { // special requests check
		int stars = SESSION.sm.GetStars();
        return stars > starsToUnlock;
	}
	
	public override string GetLockText() {
		return App.text("mouse_type_unlock_text", "num", starsToUnlock.ToString());
	}
}
