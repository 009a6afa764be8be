/*
 * Singleton vertical choice menu. Awake takes the first child as the box, finds the child named
 * "Button" inside it and hides it as a template. Open merges the list through
 * WorldBossPreludeScene, destroys the buttons from the previous menu, clones one button per
 * ChoiceItem, marks the cursor row and sizes the box from the widest label. Update wraps the
 * cursor with up and down, runs the selected item's action on A and the last item's action on B,
 * and disables input after either until the next Open. Clicking a button only moves the cursor.
 * ChoiceItem pairs a label with its action.
 */
using System.Collections.Generic;
using TorsaVia.WorldBoss;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// 选项
/// </summary>
public class ChoicePanel : MonoBehaviour
{
    /// <summary>
    /// 实例
    /// </summary>
    private static ChoicePanel instance;

    /// <summary>
    /// Cleared on every Open and Close; invoked by RefreshCursor with the new index, but not for
    /// the initial index set by Open.
    /// </summary>
    public UnityAction<int> onCursorChanged;

    /// <summary>
    /// 对象
    /// </summary>
    private GameObject buttonObj;

    /// <summary>
    /// 选项框
    /// </summary>
    private Transform choicePanel;

    /// <summary>
    /// 当前索引
    /// </summary>
    private int curCursorIndex;

    /// <summary>
    /// 选项数量
    /// </summary>
    private int choiceCount;

    /// <summary>
    /// 可用
    /// </summary>
    private bool enable = true;

    /// <summary>
    /// Holds the list passed to the actions; it keeps the previous menu if Open returns early.
    /// </summary>
    private List<ChoiceItem> choiceList;

    /// <summary>
    /// 调用
    /// </summary>
    public static ChoicePanel GetInstance()
    {
        return instance;
    }

    /// <summary>
    /// awake
    /// </summary>
    private void Awake()
    {
        instance = this;
        gameObject.SetActive(false);

        // The box holding the template and every generated button.
        choicePanel = transform.GetChild(0);
        /* 初始化button模板 */
        foreach (Transform child in choicePanel)
        {
            if (child.name.Equals("Button"))
            {
                // The template stays inactive, which keeps it out of ClearOld's deletions and
                // RefreshCursor's row count.
                buttonObj = child.gameObject;
                buttonObj.SetActive(false);
            }
        }
    }

    /// <summary>
    /// 打开选项框
    /// </summary>
    public void Open(List<ChoiceItem> list, int cursorIndex = 0)
    {
        onCursorChanged = null;
        list = WorldBossPreludeScene.MergeNativeChoices(list);
        // A null or empty merged list leaves the panel in its previous state without showing it.
        if (list == null || list.Count == 0) return;
        choiceList = list;
        ClearOld();

        choiceCount = list.Count;
        curCursorIndex = cursorIndex;

        /* 一开始无法获取文本宽度，所以用余量 */
        float width_base = 190;
        // For example 3 items give 80 + 240 + 20 = 340 in height; the width starts at 190 and
        // later adds the widest label.
        float height_base = 80 + list.Count * 80 + 20;
        float width_text = 0;

        int index = 0;
        foreach (ChoiceItem item in list)
        {
            GameObject buttonItem = Instantiate(buttonObj);
            buttonItem.SetActive(true);
            buttonItem.transform.SetParent(choicePanel);
            buttonItem.transform.localScale = Vector3.one;

            // Child 0 is the cursor marker and child 1 the label.
            buttonItem.transform.GetChild(0).gameObject.SetActive(index == curCursorIndex);

            Text buttonItemName = buttonItem.transform.GetChild(1).GetComponent<Text>();
            buttonItemName.text = item.text;

            // A per-iteration copy, so each click handler keeps its own index rather than the
            // final value of index.
            int selected = index;
            Button buttonComp = buttonItem.GetComponent<Button>();
            if (buttonComp != null)
            {
                buttonComp.enabled = true;
                buttonComp.onClick.RemoveAllListeners();
                buttonComp.onClick.AddListener(() =>
                {
                    // A click only moves the cursor and is ignored while input is disabled;
                    // selecting still needs A.
                    if (!enable) return;
                    curCursorIndex = selected;
                    RefreshCursor();
                });
            }

            float buttonWidth =
                TransformUtil.GetTextWidth(buttonItemName);

            if (buttonWidth > width_text) width_text = buttonWidth;

            index++;
        }

        // For example a widest label of 120 gives a 310-wide box and 240-wide cells, since 70 is
        // subtracted.
        width_base += width_text;

        transform.GetChild(0).GetComponent<RectTransform>().
            sizeDelta =
        new Vector2(width_base, height_base);

        transform.GetChild(0).GetComponent<GridLayoutGroup>().
            cellSize =
        new Vector2(width_base - 70, 80);

        enable = true;
        gameObject.SetActive(true);
    }

    private void RefreshCursor()
    {
        int index = 0;
        // Only active children are counted, so the hidden template and buttons awaiting
        // destruction do not shift the row indices.
        foreach (Transform child in transform.GetChild(0))
        {
            if (child.gameObject.activeInHierarchy)
            {
                child.GetChild(0).gameObject.SetActive(index == curCursorIndex);
                index++;
            }
        }
        onCursorChanged?.Invoke(curCursorIndex);
    }

    /// <summary>
    /// 更新
    /// </summary>
    private void Update()
    {
        // Runs before the enable check; when it returns true, this frame's input is skipped.
        if (WorldBossPreludeScene.ExpireNpcChoices(this, choiceList)) return;
        if (!enable) return;

        if (
            InputManager.
            GetInstance().
            myJoystickController.
            arrowUpBtn.
            IsClick()
            )
        {
            curCursorIndex--;
            // Wraps from the first choice to the last.
            if (curCursorIndex < 0) curCursorIndex = choiceCount - 1;
            RefreshCursor();
            return;
        }

        if (
            InputManager.
            GetInstance().
            myJoystickController.
            arrowDownBtn.
            IsClick()
            )
        {
            curCursorIndex++;
            // Wraps from the last choice to the first.
            if (curCursorIndex >= choiceCount) curCursorIndex = 0;
            RefreshCursor();
            return;
        }

        if (
            InputManager.
            GetInstance().
            myJoystickController.
            aBtn.
            IsClick()
            )
        {
            AudioSEManager.GetInstance().OnCursorOK();
            OnPressEnter();
            return;
        }

        if (
            InputManager.
            GetInstance().
            myJoystickController.
            bBtn.
            IsClick()
            )
        {
            AudioSEManager.GetInstance().OnCursorCancel();
            OnPressCancel();
            return;
        }
    }

    private void OnPressCancel()
    {
        // Cancel always runs the last choice, so callers put their cancel option last; disabling
        // first stops a repeated press from firing again.
        enable = false;
        int index = choiceList.Count - 1;
        choiceList[index].action();
    }

    private void OnPressEnter()
    {
        // Input stays disabled until the next Open, so one choice runs per opening.
        enable = false;
        choiceList[curCursorIndex].action();
    }

    /// <summary>
    /// 清空上一次的选项
    /// </summary>
    private void ClearOld()
    {
        foreach (Transform child in choicePanel)
        {
            if (child.gameObject.activeSelf)
            {
                // Destroy takes effect later, so the child is deactivated first and RefreshCursor
                // and its active-child count skip it immediately.
                child.gameObject.SetActive(false);
                Destroy(child.gameObject);
            }
        }
    }

    /// <summary>
    /// 关闭
    /// </summary>
    public void Close()
    {
        onCursorChanged = null;
        gameObject.SetActive(false);
    }
}

/// <summary>
/// 选项
/// </summary>
public class ChoiceItem
{
    /// <summary>
    /// Label shown on the button and the callback run when it is chosen.
    /// </summary>
    public string text;
    public UnityAction action;

    public ChoiceItem(string text, UnityAction action)
    {
        this.text = text;
        this.action = action;
    }
}
