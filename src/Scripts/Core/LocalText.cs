/*
 * At Start, sets the sibling Text's content to App.text for the bundle key, and logs a notice
 * instead when the object has no Text.
 */
using UnityEngine;
using UnityEngine.UI;

public class LocalText : MonoBehaviour {
  public string bundle;
  
  void Start () {
    if (GetComponent<Text>() == null ) {
      Debug.Log ("Using LocalText component on wrong game object " + gameObject.name);
    } else {
      GetComponent<Text>().text = App.text( bundle  );
    }
  }
}
