/*
 * Post-match panel showing game count, stars and likes, formatted with thousands separators;
 * ContinuePressed releases the communication hold.
 */
using UnityEngine;
using UnityEngine.UI;

public class PostMatchAd : MenuBase 
{
	public GameObject adPanel;
	public Text totalGames;
	public Text wins;
	public Text likes;
    
    float prevScale = 1.0f;

	// Use this for initialization
	void Start () 
	{
	
	}
	
	public override void showMenu(object data = null)
	{
		adPanel.SetActive(true);
		totalGames.text = SESSION.sm.GetGameNum().ToString("N0");
		wins.text = SESSION.sm.GetStars().ToString("N0");
		likes.text = SESSION.sm.GetLikes().ToString("N0");
	}
    
    void Update()
    {
        // Width is measured against an 800 px reference, and the panel moves only when the scale
        // changes: at 1600 px the scale is 2.0 and x becomes -75.
        float currentScale = Screen.width / 800.0f;
        if (prevScale != currentScale)
        {
            prevScale = currentScale;
            Vector2 newPos = adPanel.GetComponent<RectTransform>().anchoredPosition;
            newPos.x = -150.0f / currentScale;

            adPanel.GetComponent<RectTransform>().anchoredPosition = newPos;
        }
    }
	
	public void ContinuePressed()
	{
		SESSION.isCommunicationOnHold = false;
	}
}
