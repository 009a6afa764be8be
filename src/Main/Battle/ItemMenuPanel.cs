/*
 * A singleton vertical menu of option buttons that reports the chosen index to a callback. Open
 * takes the button labels, defaulting to three, and clones the first button until there are
 * enough. Each clone is spaced by the gap between the first two buttons, and the panel height
 * grows by one gap per option beyond three. Update moves a wrapping cursor with the arrow buttons.
 * The b button reopens the panel recorded in openType and closes this menu. The a button passes
 * the cursor index to the callback and then closes.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class ItemMenuPanel : MonoBehaviour
{
    private static ItemMenuPanel instance;

    public static ItemMenuPanel GetInstance() { return instance; }

    private int cursorIndex;

    /// <summary>
    /// Set by each Open and called with the cursor index when the a button is pressed.
    /// </summary>
    private UnityAction<int> onClickAction;

    /// <summary>
    /// The number of active options. Open resets it to the label count, and the cursor wraps within
    /// it.
    /// </summary>
    private int maxCount = 3;
    private string[] btnstrArr;

    /// <summary>
    /// The panel's size before any growth, recorded once by the first Open so that later growth is
    /// always measured from the base size.
    /// </summary>
    private Vector2 originalSize;
    private bool measured;

    private ItemMenuPanelOpenType openType;


    void Awake()
    {
        instance = this;

        gameObject.SetActive(false);
    }


    public void Open(ItemMenuPanelOpenType openType, UnityAction<int> onClickAction, string[] btnstrArr = null)
    {
        this.openType = openType;
        this.btnstrArr = btnstrArr;

        if (this.btnstrArr == null)
        {
            this.btnstrArr = new string[]{"使用","置顶","丢弃"};
        }
        RectTransform rect = GetComponent<RectTransform>();
        if (!measured)
        {
            // Runs only on the first Open. Measuring after clones had enlarged the panel would
            // make the growth add up over calls.
            originalSize = rect.sizeDelta;
            measured = true;
        }
        this.maxCount = this.btnstrArr.Length;

        RectTransform btn0 = transform.GetChild(0).GetComponent<RectTransform>();
        // The spacing is the offset from button 0 to button 1, so the prefab must contain at least
        // two buttons.
        Vector2 delta = transform.GetChild(1).GetComponent<RectTransform>().anchoredPosition - btn0.anchoredPosition;
        while (transform.childCount < maxCount)
        {
            GameObject newBtn = GameObject.Instantiate(transform.GetChild(0).gameObject, transform);
            // After instantiation the clone's index is childCount - 1, so it lands at btn0 plus
            // delta times its index. For example, the fourth button sits at btn0 + 3 * delta.
            newBtn.GetComponent<RectTransform>().anchoredPosition = btn0.anchoredPosition + delta * (transform.childCount - 1);
        }
        // Adds one gap's height per option beyond three. Five options with delta.y = -60 add 120.
        // Three or fewer options keep the original size.
        rect.sizeDelta = originalSize + new Vector2(0, Mathf.Abs(delta.y) * Mathf.Max(0, maxCount - 3));

        for (int i = 0; i < transform.childCount; i++)
        {
            // Clones are never destroyed, so buttons beyond maxCount are hidden instead.
            transform.GetChild(i).gameObject.SetActive(i < maxCount);
        }
        for (int i = 0; i < this.btnstrArr.Length; i++)
        {
            transform.GetChild(i).Find("Name").GetComponent<Text>().text = this.btnstrArr[i];
        }

        this.onClickAction = onClickAction;

		this.cursorIndex = 0;
        RefreshCursor();

        gameObject.SetActive(true);
    }

    private void RefreshCursor()
    {
        for (int i = 0; i < maxCount; i++)
        {
            // Each button's first child is its cursor marker, shown only on the selected button.
            this.transform.GetChild(i).GetChild(0).gameObject.SetActive(cursorIndex == i);
        }
    }

    public void Close()
    {
        gameObject.SetActive(false);
    }

    void Update()
    {
        if (!gameObject.activeInHierarchy) return;

        if (InputManager.GetInstance().myJoystickController.arrowUpBtn.IsClick())
        {
            AudioSEManager.GetInstance().OnCursorMove();
            cursorIndex--;
            if (cursorIndex < 0)
                cursorIndex = maxCount - 1;
            RefreshCursor();
        }
        else if (InputManager.GetInstance().myJoystickController.arrowDownBtn.IsClick())
        {
            AudioSEManager.GetInstance().OnCursorMove();
            cursorIndex++;
            if (cursorIndex >= maxCount)
                cursorIndex = 0;
            RefreshCursor();
        }
        else if (InputManager.GetInstance().myJoystickController.bBtn.IsClick())
        {
            AudioSEManager.GetInstance().OnCursorCancel();

            // Only the three listed origins are reopened. Any other openType just closes the menu.
            if (openType == ItemMenuPanelOpenType.HumanItemList)
            {
                HumanItemListPanel.GetInstance().ReOpen();
            }
            else if (openType == ItemMenuPanelOpenType.TankItemList)
            {
                TankItemListPanel.GetInstance().ReOpen();
            }
            else if (openType == ItemMenuPanelOpenType.TankEquipPanel)
            {
                TankEquipPanel.GetInstance().ReOpen();
            }

            Close();
        }
        else if (InputManager.GetInstance().myJoystickController.aBtn.IsClick())
        {
            AudioSEManager.GetInstance().OnCursorOK();
            // The callback runs while the menu is still active, and the menu closes after it
            // returns.
            onClickAction(cursorIndex);
            Close();
        }
    }
}
