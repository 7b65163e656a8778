/*
 * Sets the sorting order of this object's sprites and its children's sprites to maxMass. It tags
 * an entering ameba with this cover's id while its mass is under maxMass, and clears the tag when
 * it leaves.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class CoverManager : MonoBehaviour {
	public int maxMass;
	public string coverId = "defaultCoverId";

	void Start(){
		SpriteRenderer ds = this.GetComponent<SpriteRenderer> ();
		if (ds != null) {
			ds.sortingOrder = maxMass;
		} 
		SpriteRenderer[] dps = this.gameObject.GetComponentsInChildren<SpriteRenderer> ();
		foreach (SpriteRenderer dp in dps) {
			dp.sortingOrder = maxMass;
		}
	}
	void OnTriggerEnter2D( Collider2D other ){
		SupremeAmeba p = other.GetComponent<SupremeAmeba> ();
		if (p != null ){
			// Mass is rounded up: with maxMass 10, a mass of 9.2 counts as 10 and gets no cover
			// id.
			if(Mathf.CeilToInt(p.GetMass()) < maxMass){
				p.SetCoverId( coverId );
			}
		}
	}

	void OnTriggerExit2D( Collider2D other ){
		SupremeAmeba p = other.GetComponent<SupremeAmeba> ();
		if (p != null ){
			p.SetCoverId( string.Empty );
		}
	}
}
