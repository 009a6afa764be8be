/*
 * Singleton panel for naming a new character. Start hides the panel and builds a one-row cursor
 * grid over the name field and the Yes button. The cursor's move callback focuses the input field
 * on the first cell and unfocuses it on the second, and pressing enter on the second cell calls
 * OnClickYes. The typed name is mirrored into inputName, and the Yes label is dimmed while the
 * name is empty. Open shows the panel, activates the cursor controller and focuses the field.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 创建游戏内角色选择面板
/// </summary>
public class CreateActorPanel : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake, so GetInstance returns null until this component has woken.
    /// </summary>
    private static CreateActorPanel instance;
    private GameObject cursor;
    /// <summary>
    /// Jagged grid indexed as [x][y]; it has one row whose cells are [Name, Yes], which is why the
    /// callbacks test (0,0) and (0,1).
    /// </summary>
    private Transform[][] cursorMap;
    private string inputName;

    public static CreateActorPanel GetInstance()
    {
        return instance;
    }


    private void Awake()
    {
        instance = this;
    }

    private void OnClickYes()
    {

    }

    /// <summary>
    /// 开始
    /// </summary>
    private void Start()
    {
        // The panel stays hidden until Open; InitCursor still runs in this same Start call.
        gameObject.SetActive(false);

        /* 初始化光标 */
        InitCursor();
    }

    /// <summary>
    /// 初始化光标
    /// </summary>
    private void InitCursor()
    {
        cursorMap = new Transform[1][];

        cursorMap[0] = new Transform[2];

        cursorMap[0][0] = transform.Find("Name");
        cursorMap[0][1] = transform.Find("Yes");

        /* 生成光标object */
        cursor = TransformUtil.CreateCursorObj(transform.parent);
        // Init receives the grid, then an enter callback, then a move callback; Vector2Int.x
        // selects the row and y the cell.
        cursor.GetComponent<CursorContorl>().Init(
        cursorMap,
        (Vector2Int cursorPos) =>
        {
            /* 按回车时调用的 */
            if (cursorPos.x == 0 && cursorPos.y == 0)
            {

            }
            else if (cursorPos.x == 0 && cursorPos.y == 1)
            {
                OnClickYes();
            }
        },
        (Vector2Int cursorPos) =>
        {
            /* 移动时调用的 */
            if (cursorPos.x == 0 && cursorPos.y == 0)
            {
                // Landing on the name cell starts text entry; moving to Yes ends it, so later key
                // presses are not typed into the name.
                transform.Find("Name").
                Find("InputField").
                GetComponent<InputField>().
                ActivateInputField();
            }
            else if (cursorPos.x == 0 && cursorPos.y == 1)
            {
                transform.Find("Name").
                Find("InputField").
                GetComponent<InputField>().
                DeactivateInputField();
            }
        });

        // The default name is written to the field before the onValueChanged listener is added, so
        // this assignment does not reach the listener; RefreshYesBtn is called directly instead.
        inputName = "雷";

        transform.Find("Name").
        Find("InputField").
        GetComponent<InputField>().
        text = inputName;

        RefreshYesBtn();

        transform.Find("Name").
        Find("InputField").
        GetComponent<InputField>().
        onValueChanged.
        AddListener((string text) =>
        {
            // Keeps inputName equal to the field text so RefreshYesBtn reads the current value.
            inputName = text;
            RefreshYesBtn();
        });

        RefreshYesBtn();
        // The cursor object is created hidden; Open later calls Active on its controller.
        cursor.gameObject.SetActive(false);
    }

    /// <summary>
    /// 刷新按钮状态
    /// </summary>
    private void RefreshYesBtn()
    {
        // The label is opaque white when a name is present and half-transparent when inputName is
        // null or empty, for example after the field is cleared.
        float alpha = 1;

        if (string.IsNullOrEmpty(inputName))
        {
            alpha = 0.5f;
        }

        transform.
        Find("Yes").
        Find("Text").
        GetComponent<Text>().
        color = new Color(1f, 1f, 1f, alpha);
    }


    /// <summary>
    /// 打开
    /// </summary>
    public void Open()
    {
        // Uses the cursor created in InitCursor, so Start must already have run.
        gameObject.SetActive(true);

        /* 激活光标控制器 */
        cursor.GetComponent<CursorContorl>().Active();
        transform.Find("Name").
        Find("InputField").
        GetComponent<InputField>().
        ActivateInputField();
    }
}
