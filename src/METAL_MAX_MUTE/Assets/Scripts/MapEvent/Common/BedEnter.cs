/*
 * Tracks whether its trigger is occupied, so BedControl can test all markers together.
 */
using UnityEngine;

public class BedEnter : MonoBehaviour {
    internal bool hasEnter = false;

    public void OnTriggerEnter2D() {
        hasEnter = true;
    }

    public void OnTriggerExit2D() {
        hasEnter = false;
    }
}
