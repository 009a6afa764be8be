/*
 * Shows the player's tasks one page at a time, using a fixed set of row objects under Main/List
 * that are filled, shown or hidden for each page. Open and ReOpen set the cursor and page and call
 * RefreshAll. RefreshAll asks the save for that page, clamps the cursor and redraws, and then
 * RefreshCursor lights the selected row and shows its description. Update reads joystick input
 * only while MenuPanel reports this panel enabled. Up and down wrap within the page, and left and
 * right wrap across pages.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 任务一览（菜单 → 任务）：进行中在前、失败/完成在后；A 看子环节（TaskDetailPanel），B 回菜单。
/// 子节点：Main/List 下每行（GetChild(0) 光标，Name 任务名 Text，Yes 完成标记），
/// Main/Page/Page 页码 Text，Main/Description 选中任务的概述 Text。
/// </summary>
public class TaskPanel : MonoBehaviour
{
    static private TaskPanel instance;

    /// <summary>
    /// Index within the current page, not within the whole task list.
    /// </summary>
    private int cursorIndex;
    private int pageIndex;
    private int curPageMaxCount;
    /// <summary>
    /// Total page count reported by GetTaskListPage; it feeds the page label and the left/right
    /// wrap.
    /// </summary>
    private int pageMax;

    private List<TaskInstance> list = new List<TaskInstance>();

    static public TaskPanel GetInstance()
    {
        return instance;
    }

    void Awake()
    {
        instance = this;
        gameObject.SetActive(false);
    }

    public void Open(int cursorIndex = 0, int pageIndex = 0)
    {
        this.cursorIndex = cursorIndex;
        this.pageIndex = pageIndex;
        MenuPanel.GetInstance().activeUI = gameObject;
        gameObject.SetActive(true);
        RefreshAll();
    }

    public void ReOpen()
    {
        // Reopens at the last cursor and page, for example after coming back from the detail
        // panel; RefreshAll re-clamps both if the list has shrunk.
        Open(cursorIndex, pageIndex);
    }

    public void Close()
    {
        gameObject.SetActive(false);
    }

    private Transform ListRoot
    {
        get { return transform.Find("Main").Find("List"); }
    }

    void RefreshAll()
    {
        // The number of row children sets the page size passed to the save, so changing how many
        // rows the prefab has changes the paging.
        int pageCount = ListRoot.childCount;
        (List<TaskInstance>, int) pageRes = SaveManager.GetSavePlayer().GetTaskListPage(pageIndex, pageCount);
        if (pageIndex > 0 && pageRes.Item1.Count == 0)
        {
            // 任务数变少后原页码已不存在，回到第一页
            pageIndex = 0;
            // Only one retry is made, so an empty page 0 is shown as it is.
            pageRes = SaveManager.GetSavePlayer().GetTaskListPage(pageIndex, pageCount);
        }
        list = pageRes.Item1;
        pageMax = pageRes.Item2;
        curPageMaxCount = list.Count;

        for (int i = 0; i < pageCount; i++)
        {
            Transform child = ListRoot.GetChild(i);
            // Every row's cursor is hidden first, and RefreshCursor turns the selected one back
            // on.
            child.GetChild(0).gameObject.SetActive(false);
            if (i < curPageMaxCount)
            {
                child.gameObject.SetActive(true);
                RenderListItem(child, list[i]);
            }
            else
            {
                child.gameObject.SetActive(false);
            }
        }

        // Clamped to the last filled row; on an empty page this gives -1, which the next check
        // pulls up to 0, and RefreshCursor then shows nothing because row 0 is not filled.
        if (cursorIndex >= curPageMaxCount)
        {
            cursorIndex = curPageMaxCount - 1;
        }
        if (cursorIndex < 0)
        {
            cursorIndex = 0;
        }
        // Shows the 1-based page over the total; for example, the third of five pages shows "3/5".
        transform.Find("Main").Find("Page").Find("Page").GetComponent<Text>().text = StringUtil.GetColorTextGreenNamePage((pageIndex + 1).ToString() + "/" + pageMax);

        RefreshCursor();
    }

    void RenderListItem(Transform child, TaskInstance taskInstance)
    {
        TaskConfig config = PrefabUtil.GetTaskData(taskInstance.id);
        string name = config != null ? config.taskName : taskInstance.taskName;
        if (taskInstance.taskStat == TaskStat.Failed)
        {
            name += "（失败）";
        }
        child.Find("Name").GetComponent<Text>().text = name;
        child.Find("Yes").gameObject.SetActive(taskInstance.taskStat == TaskStat.Finished);
    }

    void RefreshCursor()
    {
        Text description = transform.Find("Main").Find("Description").GetComponent<Text>();
        description.text = "";
        for (int i = 0; i < ListRoot.childCount; i++)
        {
            // The cursor stays hidden while another UI has focus, so a panel opened over this one
            // leaves no row highlighted.
            bool on = i == cursorIndex && i < curPageMaxCount && MenuPanel.GetInstance().IsUIEnable(gameObject);
            ListRoot.GetChild(i).GetChild(0).gameObject.SetActive(on);
            if (on)
            {
                TaskConfig config = PrefabUtil.GetTaskData(list[i].id);
                description.text = config != null ? config.description : "";
            }
        }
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
        if (InputManager.GetInstance().myJoystickController.aBtn.IsClick())
        {
            // On an empty page the cursor is 0 but no row is filled, so A does nothing.
            if (cursorIndex < 0 || cursorIndex >= curPageMaxCount)
            {
                return;
            }
            AudioSEManager.GetInstance().OnCursorOK();
            // Closes itself before handing the selected TaskInstance to the detail panel;
            // cursorIndex and pageIndex are kept for ReOpen.
            Close();
            TaskDetailPanel.GetInstance().Open(list[cursorIndex]);
            return;
        }
        else if (InputManager.GetInstance().myJoystickController.bBtn.IsClick())
        {
            AudioSEManager.GetInstance().OnCursorCancel();
            Close();
            MenuPanel.GetInstance().ReOpen();
            return;
        }
        // Moving and paging are ignored on an empty page; B is still handled above.
        if (curPageMaxCount == 0)
        {
            return;
        }
        if (InputManager.GetInstance().myJoystickController.arrowUpBtn.IsClick())
        {
            AudioSEManager.GetInstance().OnCursorMove();
            cursorIndex--;
            if (cursorIndex < 0)
            {
                // Moving up from row 0 wraps to the last filled row of this page.
                cursorIndex = curPageMaxCount - 1;
            }
            RefreshCursor();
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
        }
        else if (InputManager.GetInstance().myJoystickController.arrowLeftBtn.IsClick())
        {
            AudioSEManager.GetInstance().OnCursorMove();
            pageIndex--;
            if (pageIndex < 0)
            {
                pageIndex = pageMax - 1;
            }
            // RefreshAll keeps cursorIndex but clamps it to the new page's row count; for example,
            // cursor 7 on a page of 3 rows becomes 2.
            RefreshAll();
        }
        else if (InputManager.GetInstance().myJoystickController.arrowRightBtn.IsClick())
        {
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
