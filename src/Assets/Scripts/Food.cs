/*
 * An Ameba that turns to a random z angle on Start and whose updateMass coroutine yields once and
 * does nothing else.
 */
using UnityEngine;
using System.Collections;

public class Food : Ameba {
    protected override void Start() {
        base.Start();

        transformObject.eulerAngles = new Vector3(0f, 0f, UnityEngine.Random.Range(0f, 360f));
    }

    protected override IEnumerator updateMass() {
        yield return null;
    }

    protected override void Awake() {
        base.Awake();
    }

    
}
