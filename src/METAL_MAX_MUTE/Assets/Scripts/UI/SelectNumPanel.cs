/*
 * Quantity picker: shows a count from 1 up to a cap, edited one digit at a time, with its total
 * price, and reports the outcome through a callback. Open registers the panel as MenuPanel's
 * active UI, and Update acts only while MenuPanel reports it enabled.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class SelectNumPanel : MonoBehaviour
{
    private static SelectNumPanel instance;

    /// <summary>
    /// Unit price; the total shown is gold times the count.
    /// </summary>
    private int gold;
    private int maxNum;

    private UnityAction<bool,int> onfinish;
    private int curNum;
    private int cursorIndex = 0;

    public static SelectNumPanel GetInstance() {
        return instance;
    }

    void Awake() {
        instance = this;
        this.gameObject.SetActive(false);
    }

    public void Open(string titleName, int gold, int maxNum, UnityAction<bool, int> onfinish) {
        MenuPanel.GetInstance().activeUI = this.gameObject;
        transform.GetChild(0).GetChild(0).GetComponent<Text>().text = titleName;
        this.gold = gold;
        // Only two digits are shown, so the cap is at most 99.
        this.maxNum = Math.Min(maxNum, 99);
        this.onfinish = onfinish;
        curNum = 1;
        cursorIndex = 0;
        RenderNum();
        RenderCursor();
        this.gameObject.SetActive(true);
    }

    private void Update() {
        if (!this.gameObject.activeInHierarchy) {
            return;
        }
        if (!MenuPanel.GetInstance().IsUIEnable(this.gameObject)) {
            return;
        }
        if (InputManager.GetInstance().myJoystickController.aBtn.IsClick()) {
            AudioSEManager.GetInstance().OnCursorOK();
            // The panel closes before the callback runs; confirm passes true and the count, cancel
            // passes false and 0.
            Close();
            onfinish(true, curNum);
        }
        if (InputManager.GetInstance().myJoystickController.bBtn.IsClick()) {
            AudioSEManager.GetInstance().OnCursorCancel();
            Close();
            onfinish(false, 0);
            return;
        }
        if (InputManager.GetInstance().myJoystickController.arrowUpBtn.IsClick()) {
            AudioSEManager.GetInstance().OnCursorMove();
            // cursorIndex 0 edits the ones and 1 edits the tens: at 5 with the tens cursor, up
            // gives 15, clamped to maxNum if that is lower.
            int deltaNum = (int) Math.Pow(10, cursorIndex);
            curNum += deltaNum;
            if(curNum > maxNum) {
                curNum = maxNum;
            }
            RenderNum();
            return;
        }
        if (InputManager.GetInstance().myJoystickController.arrowDownBtn.IsClick()) {
            AudioSEManager.GetInstance().OnCursorMove();
            int deltaNum = (int)Math.Pow(10, cursorIndex);
            curNum -= deltaNum;
            // Never below 1: 12 minus 10 gives 2, and 2 minus 10 becomes 1.
            if (curNum < 1) {
                curNum = 1;
            }
            RenderNum();
            return;
        }
        if (InputManager.GetInstance().myJoystickController.arrowLeftBtn.IsClick()) {
            AudioSEManager.GetInstance().OnCursorMove();
            // Left moves to the tens and right to the ones; with two digits, both wrap between 0
            // and 1.
            cursorIndex++;
            if (cursorIndex > 1) {
                cursorIndex = 0;
            }
            RenderCursor();
            return;
        }
        if (InputManager.GetInstance().myJoystickController.arrowRightBtn.IsClick()) {
            AudioSEManager.GetInstance().OnCursorMove();
            cursorIndex--;
            if (cursorIndex < 0) {
                cursorIndex = 1;
            }
            RenderCursor();
            return;
        }
    }

    private void RenderCursor() {
        // The first marker shows for the tens digit, the second for the ones.
        transform.GetChild(2).GetChild(0).gameObject.SetActive(cursorIndex == 1);
        transform.GetChild(2).GetChild(1).gameObject.SetActive(cursorIndex == 0);
    }

    private void RenderNum() {
        // Counts are zero-padded to two digits, e.g. "05/12 个", and the price line shows the
        // product with a G suffix.
        transform.GetChild(2).GetChild(3).GetComponent<Text>().text = string.Format("{0}/{1} 个",curNum.ToString("00"), maxNum.ToString("00"));
        transform.GetChild(1).GetChild(1).GetComponent<Text>().text = (gold * curNum).ToString() + "G";
    }

    public void Close() {
        this.gameObject.SetActive(false);
    }
}
