/*
 * Drives an on-screen gamepad. Start finds the ten ButtonExtension controls under fixed child
 * paths, makes sure the layout settings exist in PlayerPrefs, and applies them. Six integer
 * settings are addressed by index 0–5 through GetValue. Refresh turns those settings into scale,
 * transparency and positions for the child groups, and other scripts poll the button fields for
 * input.
 */
using UnityEngine;
using UnityEngine.UI;

public class MyJoystickController : MonoBehaviour
{
    /// <summary>
    /// These fields are assigned in Start, so they are null before Start has run.
    /// </summary>
    internal ButtonExtension arrowUpBtn;
    internal ButtonExtension arrowDownBtn;
    internal ButtonExtension arrowLeftBtn;
    internal ButtonExtension arrowRightBtn;

    internal ButtonExtension xBtn;
    internal ButtonExtension yBtn;
    internal ButtonExtension aBtn;
    internal ButtonExtension bBtn;
    internal ButtonExtension lBtn;
    internal ButtonExtension rBtn;

    void Start()
    {
        arrowUpBtn = transform.Find("Dire").Find("Up").GetComponent<ButtonExtension>();
        arrowDownBtn = transform.Find("Dire").Find("Down").GetComponent<ButtonExtension>();
        arrowLeftBtn = transform.Find("Dire").Find("Left").GetComponent<ButtonExtension>();
        arrowRightBtn = transform.Find("Dire").Find("Right").GetComponent<ButtonExtension>();
        xBtn = transform.Find("Btn").Find("X").GetComponent<ButtonExtension>();
        yBtn = transform.Find("Btn").Find("Y").GetComponent<ButtonExtension>();
        aBtn = transform.Find("Btn").Find("A").GetComponent<ButtonExtension>();
        bBtn = transform.Find("Btn").Find("B").GetComponent<ButtonExtension>();
        lBtn = transform.Find("L").GetComponent<ButtonExtension>();
        rBtn = transform.Find("R").GetComponent<ButtonExtension>();
        // CheckDefault runs before Refresh, so the values that Refresh reads already exist.
        CheckDefault();
        Refresh();
    }

    /// <summary>
    /// Releases only the four arrows and leaves the face and shoulder buttons as they are.
    /// </summary>
    public void Release()
    {
        arrowUpBtn.Release();
        arrowDownBtn.Release();
        arrowLeftBtn.Release();
        arrowRightBtn.Release();
    }

    const int LegacyAlphaDefault = 5;

    private void CheckDefault()
    {
        // Defaults are written when no alpha is stored or the stored alpha is 0. An alpha of 0
        // would make every control fully transparent in Refresh.
        bool needReset = false;
        if (PlayerPrefs.HasKey("joy_alpha"))
        {
            if (PlayerPrefs.GetInt("joy_alpha") == 0)
                needReset = true;
        }
        else
        {
            needReset = true;
        }

        if (needReset)
        {
            MyJoystickController.ResetValue();
        }
        else
        {
            // 一次性修正旧默认透明度（5% 几乎看不见）。
            // 只改"值仍然等于旧默认值 5"的玩家，已调过的玩家不受影响；只做一次。
            if (!PlayerPrefs.HasKey("joy_alpha_fix1"))
            {
                if (PlayerPrefs.GetInt("joy_alpha") == LegacyAlphaDefault)
                {
                    SaveManager.SetPPValue("joy_alpha", normalValueArr[0]);
                    Debug.Log("[Joystick] 摇杆透明度默认值从 " + LegacyAlphaDefault + "% 修正为 " + normalValueArr[0] + "%（老默认值手机上几乎不可见）");
                }
                PlayerPrefs.SetInt("joy_alpha_fix1", 1);
                PlayerPrefs.Save();
            }
        }
    }

    /// <summary>
    /// Defaults in GetValue index order: alpha 80 (0.8 opacity), scale 10 (1.0), then 200 each for
    /// arrow x, arrow y, button x and button y.
    /// </summary>
    static int[] normalValueArr = new int[] { 80, 10, 200, 200, 200, 200 };
    internal static void ResetValue()
    {
        SaveManager.SetPPValue("joy_alpha", normalValueArr[0]);
        SaveManager.SetPPValue("joy_scale", normalValueArr[1]);
        SaveManager.SetPPValue("joy_arrowX", normalValueArr[2]);
        SaveManager.SetPPValue("joy_arrowY", normalValueArr[3]);
        SaveManager.SetPPValue("joy_btnX", normalValueArr[4]);
        SaveManager.SetPPValue("joy_btnY", normalValueArr[5]);
    }




    /// <summary>
    /// Maps an index to its PlayerPrefs key. Any other index returns 0.
    /// </summary>
    public static int GetValue(int i)
    {
        int ret = 0;
        switch (i)
        {
            case 0:
                ret = SaveManager.GetPPValue("joy_alpha");
                break;
            case 1:
                ret = SaveManager.GetPPValue("joy_scale");
                break;
            case 2:
                ret = SaveManager.GetPPValue("joy_arrowX");
                break;
            case 3:
                ret = SaveManager.GetPPValue("joy_arrowY");
                break;
            case 4:
                ret = SaveManager.GetPPValue("joy_btnX");
                break;
            case 5:
                ret = SaveManager.GetPPValue("joy_btnY");
                break;
            default:
                break;
        }
        return ret;
    }

    public void Refresh()
    {
        // Stored values are integers, with scale in tenths and alpha in percent, so the defaults
        // 10 and 80 give a scale of 1.0 and an alpha of 0.8.
        float scale = GetValue(1) / 10f;
        float alpha = GetValue(0) / 100f;
        float arrowX = GetValue(2);
        float arrowY = GetValue(3);
        float btnX = GetValue(4);
        float btnY = GetValue(5);

        foreach (Transform child in transform)
        {
            // Every direct child is scaled, including children that no name check below matches.
            child.GetComponent<RectTransform>().localScale = new Vector3(scale, scale, scale);

            // A white colour with the stored alpha replaces each Image's colour, so any tint set
            // in the scene is lost.
            Color color = new Color(1, 1, 1, alpha);
            if (child.gameObject.name.Equals("Dire"))
            {
                child.GetComponent<RectTransform>().anchoredPosition = new Vector3(arrowX, arrowY, 0);
                // Only Images on direct children of the group are recoloured. Deeper descendants
                // keep their colour.
                foreach (Transform child1 in child.transform)
                {
                    Image img = child1.GetComponent<Image>();
                    if (img != null)
                    {
                        img.color = color;
                    }
                }
            }
            else if (child.gameObject.name.Equals("Btn"))
            {
                // The button group's x is negated, so btnX 200 places it at x = -200 from its
                // anchor, while Dire sits at +200.
                child.GetComponent<RectTransform>().anchoredPosition = new Vector3(-btnX, btnY, 0);
                foreach (Transform child1 in child.transform)
                {
                    Image img = child1.GetComponent<Image>();
                    if (img != null)
                    {
                        img.color = color;
                    }
                }
            }
            else if (child.gameObject.name.Equals("L"))
            {
                Image img = child.GetComponent<Image>();
                if (img != null)
                {
                    img.color = color;
                }
            }
            else if (child.gameObject.name.Equals("R"))
            {
                Image img = child.GetComponent<Image>();
                if (img != null)
                {
                    img.color = color;
                }
            }

        }
    }
}
