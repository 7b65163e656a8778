using UnityEngine;

public class Geometry {

	// the point of the collider's bounding box closest to the item
	public static Vector2 GetClosestPoint(Item item, Collider2D collider) {
		Vector3 p = item.transformObject.position;
		Vector3 c = collider.bounds.center;
		Vector3 half = collider.bounds.size / 2;
		// A point inside the box comes back unchanged; z is dropped.
		return new Vector2(Mathf.Clamp(p.x, c.x - half.x, c.x + half.x), Mathf.Clamp(p.y, c.y - half.y, c.y + half.y));
	}
}
