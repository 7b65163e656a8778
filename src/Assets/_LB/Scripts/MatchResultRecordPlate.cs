/*
 * Represents one leaderboard row. SetUpData fills in the alias and score, decides whether the add
 * and like buttons show, and scales the row to the screen width. Its buttons open a profile page
 * or send a like back through the panel.
 */
using UnityEngine;
using UnityEngine.UI;

public class MatchResultRecordPlate : MonoBehaviour {

	public Text alias;
	public Text score;
	public Button plusButton;
	public Button likeButton;
	public Image likeImage;


	private MatchOverPanelManager overPanelManager;
	private MassMatchResultRecord recData;

	public void SetUpData (MatchOverPanelManager overPanelManager, MassMatchResultRecord data) {
		this.overPanelManager = overPanelManager;
		this.recData = data;
		// Changes the shared record itself: rows for the local user, for uid "0" and in mobile
		// sessions never get the add button.
		if (recData.uid == SESSION.uid || recData.uid == "0") {
			recData.isAddMe = false;
		}
		if (SESSION.isMobile) {
			recData.isAddMe = false;
		}
		alias.text = data.alias;
		score.text = data.score.ToString("n0");
		// Scales relative to an 800-pixel-wide screen, so a screen 1600 pixels wide gives a scale
		// of 2.
		GetComponent<RectTransform>().localScale = new Vector3(Screen.width / 800f,
		                                                       Screen.width / 800f, 1);
		plusButton.gameObject.SetActive(recData.isAddMe);
		// Players cannot like their own row.
		if (data.tid == SESSION.sm.GetTempId()) {
			hideLikeButton();
		}
	}

	public void addMePressed() {
		SESSION.NetworkService.OpenUserProfilePage(recData.uid);
	}

	public void hideLikeButton() {
		likeButton.gameObject.SetActive(false);
	}

	/// <summary>
	/// Marks the like locally and reports it with the local alias, so it counts toward the panel's
	/// three-like limit.
	/// </summary>
	public void likePressed() {
		likeImage.gameObject.SetActive(true);
		likeButton.gameObject.SetActive(false);
		overPanelManager.playerLikedPlayer(recData, SESSION.alias);
	}
}
