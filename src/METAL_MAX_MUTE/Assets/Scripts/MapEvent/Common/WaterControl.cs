/*
 * Every two seconds, shows one GameObject from waterList chosen at random and hides all the
 * others.
 */
using System.Collections.Generic;
using UnityEngine;

public class WaterControl : MonoBehaviour {

    public List<GameObject> waterList;

    private float timer;
    private int index = 0;

    // Update is called once per frame
    void Update() {
        timer += Time.deltaTime;
        if (timer >= 2) {
            timer = 0;
            // Integer Random.Range excludes its maximum, so the index is 0..Count-1, and the same
            // item can be picked twice in a row.
            index = UnityEngine.Random.Range(0, waterList.Count);
            for(int i = 0; i < waterList.Count; i++) {
                if(i == index) {
                    waterList[i].SetActive(true);
                } else {
                    waterList[i].SetActive(false);
                }
            }
        }
    }
}
