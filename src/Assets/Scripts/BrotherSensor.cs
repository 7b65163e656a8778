/*
 * Forwards contact with another BrotherSensor to self.processBrotherSensorSignal. On non-master
 * clients, Start disables the sensor's GameObject. Each OnTriggerStay2D forwards the other
 * collider's owner. Update also forwards every entry of inContact and rebuilds the list when it
 * finds destroyed entries.
 */
using UnityEngine;
using System.Collections.Generic;

public class BrotherSensor : MonoBehaviour {
    public SupremeAmeba self;


    List<SupremeAmeba> inContact = new List<SupremeAmeba>();


    void Start() {
        if (!self.IsMaster()) gameObject.SetActive(false);
    }


    void OnTriggerEnter2D__(Collider2D other) {
        if (self != null) {
            SupremeAmeba bbot = other.gameObject.GetComponent<BrotherSensor>().self;
            if (self.IsBrotherWith(bbot)) {
                if (!inContact.Contains(bbot)) {
                    inContact.Add(bbot);
                }
            }
        }
    }

    void OnTriggerExit2D__(Collider2D other) {
        if (self != null) {
            SupremeAmeba bbot = other.gameObject.GetComponent<BrotherSensor>().self;
            if (self.IsBrotherWith(bbot)) {
                inContact.Remove(bbot);
            }
        }
    }

    void OnTriggerStay2D(Collider2D other) {
        if (self != null) {
            SupremeAmeba bbot = other.gameObject.GetComponent<BrotherSensor>().self;
            self.processBrotherSensorSignal(bbot);
        }
    }


    // Update is called once per frame
    void Update() {
        bool cleanUp = false;

        // Destroyed entries are only flagged here. Removing them during the foreach would throw
        // while enumerating.
        foreach (SupremeAmeba ss in inContact) {

            if (ss != null) {
                self.processBrotherSensorSignal(ss);
            } else {
                cleanUp = true;
            }
        }



        if (cleanUp) {
            cleanUpInContact();
        }
    }

    /// <summary>
    /// Builds a fresh list of the live entries and swaps it in, instead of removing from the list
    /// in place.
    /// </summary>
    void cleanUpInContact() {
        List<SupremeAmeba> need = new List<SupremeAmeba>();
        foreach (SupremeAmeba ss in inContact) {
            if (ss != null) {
                need.Add(ss);
            }

        }
        inContact = need;
    }


}
