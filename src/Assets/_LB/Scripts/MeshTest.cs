using UnityEngine;

public class MeshTest : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {

		    // Each frame nudges the vertices by up to deltaTime/8. Offsets accumulate because the
		    // start positions are never kept.
		    Mesh mesh = GetComponent<MeshFilter>().mesh;
			Vector3[] vertices = mesh.vertices;
		for (int i = 0; i < vertices.Length; i ++) {
			vertices[i] += Vector3.left * Random.Range(-Time.deltaTime / 8, Time.deltaTime / 8);
		}
		mesh.vertices = vertices;
		mesh.RecalculateBounds();
	
	}
}
