/*
 * Panel for choosing how many armor pieces (sp) to remove from a tank, editing the number one
 * decimal digit at a time. Open records the tank's current sp as the upper limit, presets the
 * amount to whatever exceeds GetSpMax, and places the cursor on the highest digit. In Update, up
 * and down add or subtract 10 to the power of the cursor digit, clamped to 0..maxsp, and left and
 * right move between digits with wrap. A opens a YesNoPanel with an AsidePanel prompt, and its
 * first choice subtracts the amount from the tank. B, or the second choice, closes the panel and
 * reopens TankEquipPanel. RefreshAll previews the tank's weight as if the pieces were already
 * removed.
 */
using Mirror;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// 拆装甲
/// </summary>
public class ChaiZhuangjiaPanel : MonoBehaviour
{
    /// <summary>
    /// 实例
    /// </summary>
    private static ChaiZhuangjiaPanel instance;

    /// <summary>
    /// 最大
    /// </summary>
    private int maxsp;

    /// <summary>
    /// 目标
    /// </summary>
    private int targetsp;

    /// <summary>
    /// 位数
    /// </summary>
    private int bitsp;

    /// <summary>
    /// 光标索引
    /// </summary>
    private int cursorIndex;

    private TankStat tankStat;

    /// <summary>
    /// 调用
    /// </summary>
    public static ChaiZhuangjiaPanel GetInstance()
    {
        return instance;
    }

    /// <summary>
    /// Awake
    /// </summary>
    private void Awake()
    {
        instance = this;
        gameObject.SetActive(false);
    }

    /// <summary>
    /// 打开
    /// </summary>
    public void Open(TankStat tankStat)
    {
        MenuPanel.GetInstance().activeUI = gameObject;
        this.tankStat = tankStat;
        maxsp = tankStat.sp;
        var spmax = tankStat.GetSpMax();
        // For example sp 130 with spmax 100 presets 30, while sp 80 presets 0.
        targetsp = tankStat.sp > spmax ? tankStat.sp - spmax : 0;
        bitsp = maxsp.ToString().Length;
        // Starts on the highest digit, so with 3 digits the first step size is 100.
        cursorIndex = bitsp - 1;
        gameObject.SetActive(true);
        RefreshAll();
    }

    /// <summary>
    /// 更新
    /// </summary>
    private void Update()
    {
        if (!gameObject.activeInHierarchy) return;
        if (!MenuPanel.GetInstance().IsUIEnable(gameObject)) return;

        if (
            InputManager.
            GetInstance().
            myJoystickController.
            aBtn.
            IsClick()
            )
        {
            AudioSEManager.GetInstance().OnCursorOK();
            // MenuPanel's active UI is cleared before the confirmation dialog opens.
            MenuPanel.GetInstance().activeUI = null;

            string say =
                string.Format(
                    "拆除 {0} 枚装甲片。\n可以吗？",
                    targetsp
                    );

            List<ChoiceItem> choiceList =
                new List<ChoiceItem>();

            choiceList.Add(
                new ChoiceItem(
                    "是",
                    new UnityAction(() =>
                    {
                        // targetsp never exceeds the sp recorded at Open, and the result is still
                        // floored at 0.
                        tankStat.sp -= targetsp;
                        if (tankStat.sp < 0) tankStat.sp = 0;

                        string say2 = string.Format(
                            "对 {0} 拆除了 {1} 枚装甲片！",
                            StringUtil.GetTankName(tankStat.id), targetsp);

                        // The result message's second callback closes this panel and both dialogs,
                        // then returns to TankEquipPanel.
                        AsidePanel.GetInstance().Open(
                            say2,
                            new UnityAction(() => { }),
                            new UnityAction(() =>
                            {
                                Close();
                                AsidePanel.GetInstance().Close();
                                YesNoPanel.GetInstance().Close();
                                TankEquipPanel.GetInstance().ReOpen();
                            }),
                            true);
                    })
                )
            );

            choiceList.Add(
                new ChoiceItem(
                    "不是",
                    new UnityAction(() =>
                    {
                        // Declining discards targetsp and leaves tankStat.sp unchanged.
                        Close();
                        AsidePanel.GetInstance().Close();
                        YesNoPanel.GetInstance().Close();
                        TankEquipPanel.GetInstance().ReOpen();
                    })
                )
            );

            YesNoPanel.GetInstance().Open(choiceList, 1, -160);
            // The prompt shown alongside the choices has no-op callbacks; the choices handle
            // closing.
            AsidePanel.GetInstance().Open(say,
                new UnityAction(() => { }),
                new UnityAction(() => { }),
                false);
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
            Close();
            TankEquipPanel.GetInstance().ReOpen();
            return;
        }

        if (
            InputManager.
            GetInstance().
            myJoystickController.
            arrowUpBtn.
            IsClick()
            )
        {
            AudioSEManager.GetInstance().OnCursorMove();
            // Step is 10^cursorIndex; e.g. cursor 1 adds 10, and 95 with maxsp 100 is clamped to
            // 100.
            int num = (int)Math.Pow(10, cursorIndex);
            targetsp += num;
            if (targetsp > maxsp) targetsp = maxsp;
            RefreshAll();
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
            AudioSEManager.GetInstance().OnCursorMove();
            int num = (int)Math.Pow(10, cursorIndex);
            // For example 5 minus 10 is clamped to 0.
            targetsp -= num;
            if (targetsp < 0) targetsp = 0;
            RefreshAll();
            return;
        }

        if (
            InputManager.
            GetInstance().
            myJoystickController.
            arrowLeftBtn.
            IsClick()
            )
        {
            AudioSEManager.GetInstance().OnCursorMove();
            // Left moves toward higher digits and wraps to the ones digit; right moves the other
            // way and wraps to the highest digit.
            cursorIndex++;
            if (cursorIndex >= bitsp) cursorIndex = 0;
            RefreshCursor();
            return;
        }

        if (
            InputManager.
            GetInstance().
            myJoystickController.
            arrowRightBtn.
            IsClick()
            )
        {
            AudioSEManager.GetInstance().OnCursorMove();
            cursorIndex--;
            if (cursorIndex < 0) cursorIndex = bitsp - 1;
            RefreshCursor();
            return;
        }
    }

    /// <summary>
    /// 刷新
    /// </summary>
    private void RefreshAll()
    {
        // Each removed piece counts as 0.01 t, so removing 30 pieces previews a weight 0.30 t
        // lower.
        float weightNow = tankStat.GetWeightNow(true);

        if (targetsp > 0)
        {
            weightNow -= ((float)targetsp) / 100f;
        }

        float weightMax = tankStat.GetWeightMax();
        float weightLeft = weightMax - weightNow;

        // The four rows under Main/TankStat show the amount, the projected weight, the max weight
        // and the remaining capacity, the weights formatted to two decimals with a "t" suffix.
        for (int i = 0; i < 4; i++)
        {
            Transform item = transform.Find("Main").Find("TankStat").GetChild(i);

            Text valText = item.GetChild(1).GetComponent<Text>();
            if (i == 0) valText.text = string.Format("{0}", targetsp);
            else if (i == 1) valText.text =
            string.Format("{0}t", weightNow.ToString("0.00"));
            else if (i == 2) valText.text =
            string.Format("{0}t", weightMax.ToString("0.00"));
            else if (i == 3) valText.text =
            string.Format("{0}t", weightLeft.ToString("0.00"));
        }

        RefreshCursor();
    }

    /// <summary>
    /// 刷新光标
    /// </summary>
    private void RefreshCursor()
    {
        Transform arrowList = transform.Find("Main").Find("Arrow");
        // Five arrow children exist; only the one matching cursorIndex is shown.
        for (int i = 0; i < 5; i++)
        {
            if (cursorIndex == i)
        arrowList.
        GetChild(i).
        gameObject.
        SetActive(true);
            else
        arrowList.
        GetChild(i).
        gameObject.
        SetActive(false);
        }
    }

    /// <summary>
    /// 关闭
    /// </summary>
    public void Close()
    {
        gameObject.SetActive(false);
    }
}
