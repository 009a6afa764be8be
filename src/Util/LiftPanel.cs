/*
 * A selectable list of lifts. Open pauses the game and builds one LiftItem per entry, and after a
 * 0.1 delay it shows the cursor and makes the panel visible. Update moves the cursor with the
 * arrow buttons. Confirming an entry or pressing cancel closes the panel, unpauses the game and
 * teleports to the chosen lift, or to the current lift on cancel.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LiftPanel : MonoBehaviour
{
    private static LiftPanel instance;

    private List<LiftItem> liftItems = new List<LiftItem>();
    private string curId;
    private int cursorIndex;
    /// <summary>
    /// Entries per column, capped at 8. The left and right buttons jump the cursor by this amount.
    /// </summary>
    private int lieMaxCount = 0;

    public static LiftPanel GetInstance()
    {
        return instance;
    }

    private void Awake()
    {
        // The panel stays hidden until Open. The 0.1 delay there activates it after the list is
        // built.
        instance = this;
        this.gameObject.SetActive(false);
    }


    public void Open(string curId, List<LiftData> liftDatas)
    {
        this.curId = curId;
        GameManager.GetInstance().isPause = true;
        MenuPanel.GetInstance().activeUI = this.gameObject;
        RenderList(liftDatas);
        StoryHelper.Wait(0.1F, () =>
        {
            RefreshCursor();
            this.gameObject.SetActive(true);
        });
    }

    /// <summary>
    /// Each entry is cloned from the template that TransformUtil.Clear returns. If no entry matches
    /// curId, cursorIndex keeps its previous value.
    /// </summary>
    private void RenderList(List<LiftData> liftDatas)
    {
        liftItems = new List<LiftItem>();
        Transform content = this.transform.GetChild(0);
        Transform itemProfab = TransformUtil.Clear(content);
        int index = 0;
        foreach (var liftData in liftDatas)
        {
            var item = Instantiate(itemProfab.gameObject);
            item.transform.SetParent(content);
            item.transform.localScale = Vector3.one;
            item.SetActive(true);

            LiftItem liftItem = item.GetComponent<LiftItem>();
            liftItem.Init(liftData, index);
            this.liftItems.Add(liftItem);
            if (liftItem.id.Equals(curId))
            {
                this.cursorIndex = index;
            }
            index++;
        }
        this.lieMaxCount = System.Math.Min(8, this.liftItems.Count);
    }

    private void RefreshCursor()
    {
        for (int i = 0; i < liftItems.Count; i++)
        {
            // Entry i is child i+1 of the content, because the first child is skipped.
            Transform item = this.transform.GetChild(0).GetChild(i + 1);
            if (i == this.cursorIndex)
            {
                item.GetChild(0).gameObject.SetActive(true);
            }
            else
            {
                item.GetChild(0).gameObject.SetActive(false);
            }
        }
    }

    void Update()
    {
        if (!MenuPanel.GetInstance().IsUIEnable(this.gameObject))
            return;
        if (!this.gameObject.activeInHierarchy)
            return;

        if (InputManager.GetInstance().myJoystickController.bBtn.IsClick())
        {
            AudioSEManager.GetInstance().OnCursorCancel();
            OnPressOk(this.curId);
            return;
        }

        if (InputManager.GetInstance().myJoystickController.arrowUpBtn.IsClick())
        {
            AudioSEManager.GetInstance().OnCursorMove();
            this.cursorIndex++;
            if (this.cursorIndex >= liftItems.Count)
            {
                this.cursorIndex = 0;
            }
            RefreshCursor();
            return;
        }

        if (InputManager.GetInstance().myJoystickController.arrowDownBtn.IsClick())
        {
            AudioSEManager.GetInstance().OnCursorMove();
            this.cursorIndex--;
            if (this.cursorIndex < 0)
            {
                this.cursorIndex = liftItems.Count - 1;
            }
            RefreshCursor();
            return;
        }

        if (InputManager.GetInstance().myJoystickController.arrowLeftBtn.IsClick())
        {
            AudioSEManager.GetInstance().OnCursorMove();
            // Jumps one column back and wraps. With 12 items and 8 per column, 10 moves to 2. From
            // 2 it goes to -6, then to 10 after adding 16. From 5 it goes to -3, then 13, which is
            // too large, so it steps back to 5.
            this.cursorIndex -= this.lieMaxCount;
            if (this.cursorIndex < 0)
            {
                this.cursorIndex += this.lieMaxCount * 2;
                if (this.cursorIndex >= liftItems.Count)
                {
                    this.cursorIndex -= this.lieMaxCount;
                }
            }
            RefreshCursor();
            return;
        }
        if (InputManager.GetInstance().myJoystickController.arrowRightBtn.IsClick())
        {
            AudioSEManager.GetInstance().OnCursorMove();
            // Jumps one column forward and wraps. With 12 items, 2 moves to 10. From 5 it goes to
            // 13, then -3 after subtracting 16, then back to 5.
            this.cursorIndex += this.lieMaxCount;
            if (this.cursorIndex >= liftItems.Count)
            {
                this.cursorIndex -= this.lieMaxCount * 2;
                if (this.cursorIndex < 0)
                {
                    this.cursorIndex += this.lieMaxCount;
                }
            }
            RefreshCursor();
            return;
        }

        //确认BUTTON
        if (InputManager.GetInstance().myJoystickController.aBtn.IsClick())
        {
            OnPressOk(liftItems[this.cursorIndex].id);
        }
    }

    /// <summary>
    /// Closes the panel and unpauses the game, then teleports using the first entry whose id
    /// matches.
    /// </summary>
    private void OnPressOk(string id)
    {
        this.gameObject.SetActive(false);
        MenuPanel.GetInstance().activeUI = null;
        GameManager.GetInstance().isPause = false;

        LiftItem liftItem = null;
        foreach (var item in liftItems)
        {
            if (item.id.Equals(id))
            {
                liftItem = item;
                break;
            }
        }
        GameManager.GetInstance().OnTP(liftItem.locId, liftItem.tpId, true);
    }
}
