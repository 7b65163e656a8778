using UnityEngine;

// one part of a help page: a child of HelpDialog's metadata named as in HelpList.screens
public class HelpItem : MonoBehaviour {
	public Sprite pic;
	public Sprite pic_mobile;
	public string textBundle;
}
