/*
 * Entering its trigger makes the linked BedControl start checking bed occupancy.
 */
using UnityEngine;

public class BedExit : MonoBehaviour {
    public BedControl bedControl;

    public void OnTriggerEnter2D() {
        bedControl.needCheckFlag = true;
    }

    public void OnTriggerExit2D() {
    }
}
