/*
 * Waits for a BedExit to raise needCheckFlag, then checks each frame whether every listed BedEnter
 * trigger is occupied. When all are, the flag is cleared before OnEnterBed runs, so it fires once
 * per raised flag; a null or empty list never fires.
 */
using System.Collections.Generic;
using UnityEngine;

public class BedControl : MonoBehaviour {

    public List<BedEnter> bedEnters;

    internal bool needCheckFlag = false;

    public void Update() {
        if(CheckBedEnter()) {
            needCheckFlag = false;
            OnEnterBed();
        }
    }

    private bool CheckBedEnter() {
        if(!needCheckFlag) {
            return false;
        }
        if (bedEnters != null && bedEnters.Count > 0) {
            foreach (BedEnter bedEnter in bedEnters) {
                if (!bedEnter.hasEnter) {
                    return false;
                }
            }
        } else {
            return false;
        }
        return true;
    }

    public void OnEnterBed() {
    }

    private void OnEnterSleep() {
        OnExitBed();
    }

    public void OnExitBed() {
    }
}
