/*
 * Flashes a button image: Active turns it activeColor, and Update turns it white again after 0.1
 * seconds of counted time, with each new press restarting the count.
 */
using UnityEngine;
using UnityEngine.UI;

public class BtnAnim : MonoBehaviour
{
    public Color activeColor = Color.red;
    private Image image;
    private bool active;
    private float timer = 0;

    // Start is called before the first frame update
    void Start()
    {
        image = GetComponent<Image>();
        image.color = Color.white;
    }

    public void Active()
    {
        active = true;
        timer = 0;
        // Active can run before Start, so the Image is fetched here when it is missing.
        if (image == null)
        {
            image = GetComponent<Image>();
        }
        image.color = activeColor;
    }

    // Update is called once per frame
    void Update()
    {
        if (!gameObject.activeInHierarchy)
        {
            return;
        }
        //颜色停住
        if (active)
        {
            timer += Time.deltaTime;
            if (timer >= 0.1f)
            {
                timer = 0;
                active = false;
                image.color = Color.white;
            }
        }
    }
}
