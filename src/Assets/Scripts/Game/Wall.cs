/*
 * Unity MonoBehaviour named Wall whose Start and Update callbacks contain no statements.
 */
using UnityEngine;

public class Wall : MonoBehaviour {
    void Start() {
    }

    void Update() {

    }

}
