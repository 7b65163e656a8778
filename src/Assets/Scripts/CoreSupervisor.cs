/*
 * Keeps about one child core per 100 mass of the ameba. After a 5 second delay it checks every 0.5
 * seconds and acts only when mass has moved by 50 or more since its last change. It then destroys
 * the oldest surplus children or adds corePrefab copies at the local origin. OnEnable restarts the
 * watcher.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CoreSupervisor : MonoBehaviour {
    public Ameba ameba;

    public GameObject corePrefab;
    List<GameObject> cores = new List<GameObject>();

    float currentMass = -1;

    void OnEnable() {
        StopAllCoroutines();
        StartCoroutine(coreWatcher());
    }

    IEnumerator coreWatcher() {
        yield return new WaitForSeconds(5);
        while (true) {
            yield return new WaitForSeconds(0.5f);
            float mass = ameba.GetMass();

            if (Mathf.Abs(currentMass - mass) < 50) continue;

            currentMass = mass;
            // For example, mass 250 gives ceil(2.5) = 3 cores. Below 100, cores are only removed,
            // never added.
            int count = Mathf.CeilToInt(mass / (100));
            if (mass < 100 && transform.childCount <= count) continue; // no new core below 100, but the surplus goes


            cores.Clear();
            foreach (Transform t in transform) {
                cores.Add(t.gameObject);
            }

            int cnum = cores.Count;

            if (cnum > count) {
                while (cores.Count > count) {
                    Destroy(cores[0]);
                    cores.RemoveAt(0);
                }
            } else {

                for (int i = cnum; i < count; i++) {
                    GameObject go = Instantiate(corePrefab);
                    go.transform.SetParent(transform);
                    go.transform.localScale = new Vector3(1, 1, 1);
                    go.transform.localPosition = Vector3.zero;
                }
            }
        }
    }
}
