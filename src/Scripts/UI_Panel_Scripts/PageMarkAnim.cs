/*
 * Gives a UI element a brief nudge. Active moves it by offsetPos from the position captured in
 * Start, and Update puts it back once 0.1 s have passed.
 */
using UnityEngine;
using UnityEngine.UI;

public class PageMarkAnim : MonoBehaviour
{
    public Vector3 offsetPos;

    private Vector3 startPos;
    private bool active;
    private float timer;

    void Start()
    {
        startPos = GetComponent<RectTransform>().localPosition;
    }

    /// <summary>
    /// Calling Active again restarts the 0.1 s wait. The offset is measured from startPos, so
    /// repeated calls never stack.
    /// </summary>
    public void Active()
    {
        active = true;
        timer = 0;
        GetComponent<RectTransform>().localPosition = startPos + offsetPos;
    }

    private void Update()
    {
        if (!gameObject.activeInHierarchy) return;

        if (this.active)
        {
            timer += Time.deltaTime;
            if (timer >= 0.1f)
            {
                timer = 0;
                active = false;
                GetComponent<RectTransform>().localPosition = startPos;
            }
        }
    }

}
