/*
 * Template component that writes the given text into its UI Text field.
 */
using UnityEngine;
using UnityEngine.UI;

public class MessageTemplate : MonoBehaviour
{
    [SerializeField]
    private Text textPlace;

	public void SetText(string text) 
    {
        textPlace.text = text;
	}
}
