/*
 * Blinks its object by flipping the enabled flag of every Renderer and UI Graphic beneath it,
 * inactive ones included, once every 0.5 s of fixed-step time.
 */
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
            foreach (Renderer r in GetComponentsInChildren<Renderer>(true)) r.enabled = !r.enabled;
            foreach (UnityEngine.UI.Graphic g in GetComponentsInChildren<UnityEngine.UI.Graphic>(true)) g.enabled = !g.enabled;
        }
    }

}
