using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Slides right by up to 10 units and back at 0.02 per frame, so one sweep takes about 500 frames.
/// </summary>
public class ArrowAnim : MonoBehaviour
{
    private bool flag = true;
    private float deltaX;
    private Vector2 pos1;
    private RectTransform rectTransform;

    // Start is called before the first frame update
    void Start()
    {
        rectTransform = GetComponent<RectTransform>();
        pos1 = rectTransform.anchoredPosition;
    }

    // Update is called once per frame
    void Update()
    {
        if(flag){
            deltaX += 0.02f;
        } else {
            deltaX -= 0.02f;
        }
        if(deltaX >= 10){
            flag = false;
        } else if(deltaX <= 0){
            flag = true;
        }
        rectTransform.anchoredPosition = new Vector2(pos1.x + deltaX, pos1.y);
    }
}
