/*
 * On scene start, shows the trouble NPCs, main3 and honglang while event nvzhanshiruduidajia is at
 * stage 0, and hides all of them at any other stage.
 */
using System.Collections.Generic;
using UnityEngine;

public class SC_奥多女战士 : MonoBehaviour
{   
    public List<GameObject> troubles = new List<GameObject>();
    public GameObject main3;
    public GameObject honglang;
    // Start is called before the first frame update
    void Start() {
        if(SaveManager.GetSavePlayer().GetEventStat("nvzhanshiruduidajia") == 0) {
            SetTroubleEnable(true);
            main3.SetActive(true);
            honglang.SetActive(true);
        } else {
            SetTroubleEnable(false);
            main3.SetActive(false);
            honglang.SetActive(false);
        }
    }

    public void SetTroubleDirectionRight() {
        foreach (GameObject go in troubles) {
            // Each object in troubles must carry an NpcControl component for this call.
            go.GetComponent<NpcControl>().SetDirection(Direction.Right);
        }
    }

    public void SetTroubleEnable(bool v) {
        foreach (GameObject go in troubles) {
            go.SetActive(v);
        }
    }
}
