/*
 * Lists the sub-items of one task, six per page, with a finished mark on each row and a full
 * description of the row under the cursor. Open stores the task, cursor and page, makes this panel
 * MenuPanel's active UI and calls RefreshAll. RefreshAll fetches the current page from the save,
 * fills the six rows, clamps the cursor and redraws it. Update moves the cursor up and down within
 * the page and flips pages left and right, both with wrap-around. The B button closes the panel
 * and reopens TaskPanel.
 */
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine;
using UnityEngine.UI;

public class TaskDetailPanel : MonoBehaviour
{
    static private TaskDetailPanel instance;

    /// <summary>
    /// These button animations play when paging left and right.
    /// </summary>
    public BtnAnim pageleft;
    public BtnAnim pageright;
    /// <summary>
    /// cursorIndex is a row within the current page and pageIndex is zero-based. curPageMaxCount is
    /// the number of rows on that page, and pageMax is the page count reported by the save.
    /// </summary>
    private int cursorIndex;
    private int pageIndex;
    private int curPageMaxCount;
    private int pageMax;

    /// <summary>
    /// This holds only the current page's items, which RefreshCursor indexes with cursorIndex.
    /// </summary>
    private List<TaskItemInstance> list = new List<TaskItemInstance>();
    private TaskInstance taskInstance;
    private TaskConfig taskConfig;

    static public TaskDetailPanel GetInstance()
    {
        return instance;
    }

    void Awake()
    {
        instance = this;
        gameObject.SetActive(false);
    }

    public void Open(TaskInstance taskInstance,int cursorIndex = 0,int pageIndex = 0)
    {
        this.taskInstance = taskInstance;
        this.cursorIndex = cursorIndex;
        this.pageIndex = pageIndex;
        MenuPanel.GetInstance().activeUI = gameObject;
        gameObject.SetActive(true);
        taskConfig = PrefabUtil.GetTaskData(taskInstance.id);
        RefreshAll();
    }

    public void Close()
    {
        gameObject.SetActive(false);
    }

    void RefreshAll()
    {
        (List<TaskItemInstance>, int) pageRes =  (null,0);
        // Asks the save for page pageIndex at six items per page. Item1 holds that page's items
        // and Item2 holds the total page count.
        pageRes = SaveManager.GetSavePlayer().GetTaskItemListPage(taskInstance,pageIndex,6);

        list = pageRes.Item1;
        pageMax = pageRes.Item2;
        curPageMaxCount = pageRes.Item1.Count;

        for(int i = 0;i < 6;i++)
        {
            Transform child = transform.Find("Main").Find("List").GetChild(i);
            // Each row's first child is its cursor highlight; it is hidden here and redrawn by
            // RefreshCursor.
            child.GetChild(0).gameObject.SetActive(false);
            if(i < curPageMaxCount)
            {
                child.gameObject.SetActive(true);
                RenderListItem(child,pageRes,i);
            }
            else{
                child.gameObject.SetActive(false);
            }
        }
        transform.Find("Main").Find("Title").GetComponent<Text>().text = taskConfig.taskName;

        // Keeps the cursor on a real row after paging to a shorter page, so cursor 5 on a page of
        // 2 becomes 1. An empty page gives -1, which matches no row.
        if(cursorIndex >= curPageMaxCount)
        {
            cursorIndex = curPageMaxCount - 1;
        } 
        // Page numbers show one-based, so pageIndex 0 of 3 pages reads 1/3.
        transform.Find("Main").Find("Page").Find("Page").GetComponent<Text>().text = StringUtil.GetColorTextGreenNamePage((pageIndex + 1).ToString() + "/"+pageMax);

        RefreshCursor();
    }

    void Update()
    {
        if (!gameObject.activeInHierarchy)
        {
            return;
        }
        if (!MenuPanel.GetInstance().IsUIEnable(gameObject))
        {
            return;
        }
        if (InputManager.GetInstance().myJoystickController.bBtn.IsClick())
        {
            AudioSEManager.GetInstance().OnCursorCancel();
            Close();
            TaskPanel.GetInstance().ReOpen();
            return;
        }
        else if (InputManager.GetInstance().myJoystickController.arrowUpBtn.IsClick())
        {
            AudioSEManager.GetInstance().OnCursorMove();
            cursorIndex--;
            // Moving up from the first row wraps to the last row of the current page, and moving
            // down from the last row wraps to row 0.
            if (cursorIndex < 0)
            {
                cursorIndex = curPageMaxCount - 1;
            }
            RefreshCursor();
            return;
        }
        else if (InputManager.GetInstance().myJoystickController.arrowDownBtn.IsClick())
        {
            AudioSEManager.GetInstance().OnCursorMove();
            cursorIndex++;
            if (cursorIndex >= curPageMaxCount)
            {
                cursorIndex = 0;
            }
            RefreshCursor();
            return;
        }
        else if (InputManager.GetInstance().myJoystickController.arrowLeftBtn.IsClick())
        {
            AudioSEManager.GetInstance().OnCursorMove();
            pageleft.Active();
            pageIndex--;
            // Paging wraps, so left from page 0 of 3 goes to page 2; RefreshAll then reloads the
            // rows and clamps the cursor.
            if (pageIndex < 0)
            {
                pageIndex = pageMax - 1;
            }
            RefreshAll();
        }
        else if (InputManager.GetInstance().myJoystickController.arrowRightBtn.IsClick())
        {
            AudioSEManager.GetInstance().OnCursorMove();
            pageright.Active();
            pageIndex++;
            if (pageIndex >= pageMax)
            {
                pageIndex = 0;
            }
            RefreshAll();
        }
    }

    void RefreshCursor()
    {
        for (int i = 0; i < 6; i++)
        {
            Transform childrenTrans = transform.Find("Main").Find("List").GetChild(i);
            if (cursorIndex == i)
            {
                // The highlight and the description appear only while this panel is the enabled
                // UI.
                if (MenuPanel.GetInstance().IsUIEnable(gameObject))
                {
                    childrenTrans.GetChild(0).gameObject.SetActive(true);

                    TaskItemInstance instance = list[cursorIndex];
                    TaskItemConfig config = taskConfig.GetTaskItemConfig(instance.id);
                    // The selected row's full text comes from config.value2, while the list rows
                    // show a shortened config.value.
                    transform.Find("Main").Find("Description").GetComponent<Text>().text = config.value2;
                }
                else
                {
                    childrenTrans.GetChild(0).gameObject.SetActive(false);
                }
            }
            else
            {
                childrenTrans.GetChild(0).gameObject.SetActive(false);
            }
        }
    }

    void RenderListItem(Transform child,(List<TaskItemInstance>, int) pageRes,int i)
    {
        TaskItemInstance instance = pageRes.Item1[i];
        TaskItemConfig config = taskConfig.GetTaskItemConfig(instance.id);
        child.Find("Yes").gameObject.SetActive(instance.isFinished);
        // GetTaskSimpleText is given config.value and 12 to produce the row's text.
        child.Find("Description").GetComponent<Text>().text = StringUtil.GetTaskSimpleText(config.value,12);
    }
}
