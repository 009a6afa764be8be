using UnityEngine;

public class FindPos : MonoBehaviour
{   
    public string sceneId;
    void Start() {
        // The marker hides itself on start. Its transform and sceneId are still readable while it
        // is inactive.
        this.gameObject.SetActive(false);
    }

    // Update is called once per frame
    void Update() {

    }
}
