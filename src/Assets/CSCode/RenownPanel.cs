/*
 * Shows the player's renown entries six per page as named bars. Open makes the panel the active
 * menu UI and calls RefreshAll, which asks the save for the current page and the page count, fills
 * the first rows, hides the rest and writes the page label. Update handles input only while the
 * panel is active and owns input. B closes the panel and returns to SettingPanel, while left and
 * right change page with wraparound and refresh.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class RenownPanel : MonoBehaviour
{
    private static RenownPanel instance;
    public static RenownPanel GetInstance()
    {
        return instance;
    }
 
    /// <summary>
    /// Registers the singleton and hides the panel at load; it stays hidden until Open.
    /// </summary>
    private void Awake()
    {
        instance = this;
        this.gameObject.SetActive(false);
    }

    List<(RenownConfig, int)> list = new List<(RenownConfig, int)>();
    int pageIndex;
    int curPageMaxCount;
    int pageMax;
    /// <summary>
    /// Bar fill colours (reddish, yellowish, greenish), chosen in RenderListItem by how full the
    /// bar is.
    /// </summary>
    Color[] colorArr =new Color[]
    {
        new Color() { r = 1f, g = 0.4892792f, b = 0.481132f, a = 1f },
        new Color() { r = 1f, g = 0.9880243f, b = 0.5377357f, a = 1f },

        new Color() { r = 0.4794689f, g = 1f, b = 0.4685534f, a = 1f },
    };

    public BtnAnim pageleft;
    public BtnAnim pageright;

    public void Open(int pageIndex = 0)
    {
        gameObject.SetActive(true);
        this.pageIndex = pageIndex;
        MenuPanel.GetInstance().activeUI = this.gameObject;
        gameObject.SetActive(true);
        RefreshAll();
    }
    void RefreshAll()
    {
        (List<(RenownConfig, int)>, int) resPage = (null, 0);
        resPage = SaveManager.GetSavePlayer().GetRenownListPage(pageIndex,6);
        list = resPage.Item1;
        pageMax = resPage.Item2;
        // Six row slots exist under Main/List. Rows past the returned count are hidden, so an
        // empty page shows no rows.
        curPageMaxCount = resPage.Item1.Count;
        for (int k = 0; k < 6; k++)
        {
            Transform item = transform.Find("Main").Find("List").GetChild(k);
            if (k < curPageMaxCount)
            {
                item.gameObject.SetActive(true);
                RenderListItem(item, list[k], k);
            }
            else
            {
                item.gameObject.SetActive(false);
            }
        }
        // The label reads one-based page over total, e.g. "2/3" for pageIndex 1.
        transform.Find("Main").Find("Page").Find("Page").GetComponent<Text>().text = StringUtil.GetColorTextGreenNamePage((pageIndex + 1).ToString() + "/" + pageMax.ToString());
    }

    private void RenderListItem(Transform child,(RenownConfig, int) item, int i)
    {
        child.Find("Name").GetComponent<Text>().text = StringUtil.GetNameById(item.Item1.id);

        // The cast keeps the division fractional and Min caps it at 1. Example: 7 of 10 gives 0.7,
        // a yellow bar; 12 of 10 gives 1, green; anything below 0.5 is red.
        float perc = Mathf.Min(1f,(float)item.Item2 / item.Item1.maxValue);
        child.Find("Slider").GetComponent<Slider>().value = perc;
        Color c = Color.white;
        if(perc < 0.5f)
        {
            c = colorArr[0];
        }else if (perc < 1f)
        {
            c = colorArr[1];
        }
        else
        {
            c = colorArr[2];
        }
        child.Find("Slider").Find("Fill Area").Find("Fill").GetComponent<Image>().color = c;
    }
    public void Close()
    {
        this.gameObject.SetActive(false);
    }
    void Update()
    {
        if (!this.gameObject.activeInHierarchy) return;
        if (!MenuPanel.GetInstance().IsUIEnable(this.gameObject)) return;
        if (InputManager.GetInstance().myJoystickController.bBtn.IsClick())
        {
            AudioSEManager.GetInstance().OnCursorCancel();
            Close();
            SettingPanel.GetInstance().ReOpen();
        }
        else if (InputManager.GetInstance().myJoystickController.arrowLeftBtn.IsClick())
        {
            pageleft.Active();
            AudioSEManager.GetInstance().OnCursorMove();
            pageIndex--;
            // Paging wraps: left from the first page goes to the last, and right from the last
            // goes to the first.
            if (pageIndex < 0)
            {
                pageIndex = pageMax - 1;
            }
            RefreshAll();
        }
        else if (InputManager.GetInstance().myJoystickController.arrowRightBtn.IsClick())
        {
            pageright.Active();
            AudioSEManager.GetInstance().OnCursorMove();
            pageIndex++;
            if (pageIndex >= pageMax)
            {
                pageIndex = 0;
            }
            RefreshAll();
        }
    }

}
