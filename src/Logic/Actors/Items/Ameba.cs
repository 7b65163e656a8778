using UnityEngine;
using System.Collections;

// a living item (food, insects): known to the game manager's list of active items
public class Ameba : Item {

		protected override void Start () {
			base.Start ();
			SESSION.gameManager.AddActiveItem (this);
		}
}
