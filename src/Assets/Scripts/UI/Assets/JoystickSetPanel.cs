/*
 * Edits six on-screen joystick settings, stored through SaveManager under the keys joy_alpha,
 * joy_scale, joy_arrowX, joy_arrowY, joy_btnX and joy_btnY. Open takes menu focus and draws the
 * values and cursor. Update moves the cursor, steps the selected value while left or right is
 * held, resets every value with Y, and returns to the settings panel on B. After each change, the
 * controller's Refresh is called so the live joystick picks up the new values, and the page
 * redraws from MyJoystickController.GetValue.
 */
using UnityEngine;

public class JoystickSetPanel : MonoBehaviour
{
    private static JoystickSetPanel instance;

    /// <summary>
    /// Selected row, 0..5, wrapping at both ends in Update.
    /// </summary>
    int cursorIndex = 0;
    /// <summary>
    /// Holding time for the arrow keys. A held arrow applies one step per 0.1 seconds, and leftover
    /// time carries over because the timer is only zeroed after a step.
    /// </summary>
    float timer;
    void Awake()
    {
        instance = this;
        this.gameObject.SetActive(false);
    }

    public static JoystickSetPanel GetInstance()
    {
        return instance;
    }

    // Start is called before the first frame update
    void Start()
    {

    }

    /// <summary>
    /// Open does not reset cursorIndex, so reopening keeps the previously selected row.
    /// </summary>
    public void ReOpen()
    {
        Open();
    }

    public void Open()
    {
        MenuPanel.GetInstance().activeUI = this.gameObject;
        this.gameObject.SetActive(true);
        RefreshPage();
        RefreshCursor();
    }

    public void Close()
    {
        this.gameObject.SetActive(false);
    }

    void RefreshPage()
    {
        for (int tempCount = 0; tempCount < 6; tempCount++)
        {
            // Child 3 of each Main row is its value text, and row i shows GetValue(i).
            this.transform.Find("Main").GetChild(tempCount).GetChild(3).GetComponent<UnityEngine.UI.Text>().text = GetValue(tempCount).ToString();
        }
    }

    /// <summary>
    /// The selected row shows its highlight (child 0) while this panel has focus. Without focus,
    /// the highlight is hidden and the row label turns selectedRed instead.
    /// </summary>
    void RefreshCursor()
    {
        for (int tempCount = 0; tempCount < 6; tempCount++)
        {
            Transform root = this.transform.Find("Main").GetChild(tempCount);
            root.GetChild(1).GetComponent<UnityEngine.UI.Text>().color = Color.white;
            if (cursorIndex == tempCount)
            {
                if (MenuPanel.GetInstance().IsUIEnable(this.gameObject))
                {
                    root.GetChild(0).gameObject.SetActive(true);
                    root.GetChild(1).GetComponent<UnityEngine.UI.Text>().color = Color.white;
                }
                else
                {
                    root.GetChild(0).gameObject.SetActive(false);
                    root.GetChild(1).GetComponent<UnityEngine.UI.Text>().color = ConstantSet.selectedRed;
                }

            }
            else
            {
                root.GetChild(0).gameObject.SetActive(false);
            }

        }
    }

    /// <summary>
    /// Per-setting bounds indexed like the rows: index 0 allows 1..100, index 1 allows 5..20, and
    /// indexes 2 to 5 allow 0..500.
    /// </summary>
    private int[] maxValueArr = new int[6] { 100, 20, 500, 500, 500, 500 };
    private int[] minValueArr = new int[6] { 1, 5, 0, 0, 0, 0 };

    // Update is called once per frame
    void Update()
    {
        if (!this.gameObject.activeInHierarchy)
            return;
        if (!MenuPanel.GetInstance().IsUIEnable(gameObject))
            return;

        if (InputManager.GetInstance().myJoystickController.bBtn.IsClick())
        {
            AudioSEManager.GetInstance().OnCursorCancel();
            Close();
            SettingPanel.GetInstance().ReOpen();
        }
        else if (InputManager.GetInstance().myJoystickController.arrowUpBtn.IsClick())
        {
            AudioSEManager.GetInstance().OnCursorMove();
            cursorIndex--;
            if (cursorIndex < 0)
                cursorIndex = 5;
            RefreshCursor();
        }
        else if (InputManager.GetInstance().myJoystickController.arrowDownBtn.IsClick())
        {
            AudioSEManager.GetInstance().OnCursorMove();
            cursorIndex++;
            if (cursorIndex >= 6)
                cursorIndex = 0;
            RefreshCursor();
        }
        else if (InputManager.GetInstance().myJoystickController.yBtn.IsClick())
        {
            AudioSEManager.GetInstance().OnCursorMove();
            // Y restores defaults through MyJoystickController, then redraws and applies them to
            // the live controller.
            ResetValue();
            RefreshPage();
            InputManager.GetInstance().myJoystickController.Refresh();
        }
        else if (InputManager.GetInstance().myJoystickController.arrowLeftBtn.IsPressing())
        {
            timer += Time.deltaTime;
            // The first step of a hold only fires once 0.1 seconds have accumulated.
            if (timer < 0.1f) return;
            timer = 0;
            AudioSEManager.GetInstance().OnCursorMove();
            int tempStep = GetStep();
            UpdateValue(cursorIndex, -tempStep);
            RefreshPage();
            InputManager.GetInstance().myJoystickController.Refresh();
        }
        else if (InputManager.GetInstance().myJoystickController.arrowRightBtn.IsPressing())
        {
            timer += Time.deltaTime;
            if (timer < 0.1f) return;
            timer = 0;
            AudioSEManager.GetInstance().OnCursorMove();
            int tempStep = GetStep();
            UpdateValue(cursorIndex, tempStep);
            RefreshPage();
            InputManager.GetInstance().myJoystickController.Refresh();
        }

    }

    void ResetValue()
    {
        MyJoystickController.ResetValue();
    }

    /// <summary>
    /// Adds the delta to the current value, clamps it to this row's bounds, and saves it under the
    /// row's key. For example, joy_scale at 18 with a step of +10 gives 28, which is clamped to 20.
    /// The returned number is the delta passed in.
    /// </summary>
    public int UpdateValue(int i, int value)
    {
        int tempValue = GetValue(i) + value;
        if (tempValue < minValueArr[i])
            tempValue = minValueArr[i];
        if (tempValue > maxValueArr[i])
            tempValue = maxValueArr[i];

        switch (i)
        {
            case 0:
                SaveManager.SetPPValue("joy_alpha", tempValue);
                break;
            case 1:
                SaveManager.SetPPValue("joy_scale", tempValue);
                break;
            case 2:
                SaveManager.SetPPValue("joy_arrowX", tempValue);
                break;
            case 3:
                SaveManager.SetPPValue("joy_arrowY", tempValue);
                break;
            case 4:
                SaveManager.SetPPValue("joy_btnX", tempValue);
                break;
            case 5:
                SaveManager.SetPPValue("joy_btnY", tempValue);
                break;
        }
        return value;
    }

    public int GetValue(int i)
    {
        return MyJoystickController.GetValue(i);
    }

    /// <summary>
    /// The step is 1 by default, 10 with L held, and 100 with R held. With both held it is 1000,
    /// because the L multiply runs first and the R multiply by 100 follows.
    /// </summary>
    int GetStep()
    {
        int step = 1;
        if (InputManager.GetInstance().myJoystickController.lBtn.IsPressing())
        {
            step *= 10;
        }
        if (InputManager.GetInstance().myJoystickController.rBtn.IsPressing())
        {
            step = step * 10 * 10;
        }
        return step;
    }
}
