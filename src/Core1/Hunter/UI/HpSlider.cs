/*
 * Shows hp on the front image as a fill ratio capped at 1, and as a plain number.
 */
using UnityEngine;
using UnityEngine.UI;

public class HpSlider : MonoBehaviour
{
    public void Refresh(int hp, int hpMax)
    {
        float hpValue = Mathf.Min(((float)hp / (float)hpMax), 1);
        transform.Find("sliderFront").GetComponent<Image>().fillAmount = hpValue;
        transform.Find("Value").GetComponent<Text>().text = hp.ToString();
    }
}
