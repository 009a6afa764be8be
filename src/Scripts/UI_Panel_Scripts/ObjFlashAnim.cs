using UnityEngine;

public class ObjFlashAnim : MonoBehaviour
{

    bool enable = true;
    float timer;

    private void FixedUpdate()
    {
        if (!gameObject.activeInHierarchy) return;

        if (!enable) return;
        timer += Time.deltaTime;
        if (timer >= 0.5f)
        {
            timer = 0;
            gameObject.SetActive(!gameObject.activeInHierarchy);
        }
    }

}
