/*
 * Tints the head and back images with the same colour.
 */
using UnityEngine;
using UnityEngine.UI;

public class SpiderSign : MonoBehaviour {
  public Image head;
  public Image back;
  
  public void colorSpider(Color color) {
    head.color = color;
    back.color = color;
  }
}
