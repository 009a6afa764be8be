using UnityEngine;

public class SC_异形 : MonoBehaviour
{
    public GameObject door;
    // Start is called before the first frame update
    void Start()
    {
        // The door exists only while the event stage is 0.
        if(SaveManager.GetSavePlayer().GetEventStat("yixingnpckaimen") == 0) {
            door.SetActive(true);
        } else {
            door.SetActive(false);
        }
    }
}
