using System.Collections.Generic;
using UnityEngine;

public class SC_大地图 : MonoBehaviour
{
    public List<GameObject> chaoxiObj;
    // Start is called before the first frame update
    void Start() {
        // chaoxiObj is shown only while the party has fewer than 4 actors.
        int playerNum = SaveManager.GetSavePlayer().actors.Count;
        foreach (GameObject go in chaoxiObj) {
            go.SetActive(playerNum < 4);
        }
    }
}
