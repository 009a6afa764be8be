using UnityEngine;

public class SC_Bobugongfang : MonoBehaviour
{
    public GameObject main2Obj;
    // Start is called before the first frame update
    void Start() {
        // main2Obj is hidden once actor main2 has joined. Otherwise it is left as placed in the
        // scene.
        if(SaveManager.GetSavePlayer().HasActor("main2")) {
            main2Obj.SetActive(false);
        } else {
            return;
        }
    }
}
