/*
 * Shows a battle message box with the three newest lines and plays a 0.2-second intro. After the
 * intro it either runs the caller's callback at once or, for needTip messages, shows the Tip node
 * and waits for a confirm press. Open raises a generation counter, and the intro coroutine, the
 * auto-close coroutine and any press buffered during the intro each remember the generation they
 * began under. They give up if Close or a newer Open has changed it. _tipCallbackDone lets the
 * needTip callback run at most once per opening, whether through PressEnter or
 * ForceDeliverPending.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class BattleMsgPanel : MonoBehaviour
{
    /// <summary>
    /// Set in Awake to the panel that woke; GetInstance returns null before then.
    /// </summary>
    static BattleMsgPanel instance = null;

    public static BattleMsgPanel GetInstance()
    {
        return instance;
    }

    /// <summary>
    /// 上一次发出的 UI 文本。
    /// </summary>
    public static string LastMsg = "";

    /// <summary>
    /// True only during the 0.2-second wait in HandleTextAnim; while set, PressEnter buffers the
    /// press instead of confirming.
    /// </summary>
    private bool isAniming;

    /// <summary>
    /// Copied from Open's needTip argument; when true the callback waits for a confirm press and
    /// CloseAutoAfter never closes the panel.
    /// </summary>
    private bool needTip;

    private UnityAction onfinish;

    private bool _finishConsumed = true;
    // true：回调已交付，不得重复交付。
    private bool _tipCallbackDone = true;
    // 演出期按下确认键的待决世代号：
    // 演出末 HandleTextAnim 解析时若世代已变则丢弃，杜绝新窗口误消费旧按键。
    private int _pendingPressGen = -1;

    private void Awake()
    {
        instance = this;
        // The panel starts hidden, and Open is what shows it.
        gameObject.SetActive(false);
    }

    public bool NeedTipNow => needTip;

    public bool IsAnimatingNow => isAniming;

    // Start is called before the first frame update
    void Start()
    {
    }


    /// <summary>
    /// Generation of the current opening, raised by every Open and Close; coroutines and buffered
    /// presses compare against it to tell that their opening is gone.
    /// </summary>
    int _openGen;
    bool _pendingPress;

    // Update is called once per frame
    public void Update()
    {
        if (gameObject.activeSelf)
        {
            // 用确认键确认关闭战斗消息。
            if (InputManager.GetInstance().myJoystickController.aBtn.IsClick()
                || InputManager.GetInstance().myJoystickController.bBtn.IsClick()
                || InputManager.GetInstance().myJoystickController.arrowDownBtn.IsClick())
            {
                PressEnter();
            }
        }
    }

    public void PressEnter()
    {
        // A press during the intro only records the current generation; HandleTextAnim replays it
        // after the wait if the same opening is still showing.
        if (isAniming)
        {
            // 演出期不关闭，记下待决按键，演出结束后在 HandleTextAnim 补做
            _pendingPress = true;
            _pendingPressGen = _openGen;
            return;
        }
        // Messages without needTip deliver their callback from HandleTextAnim, so a press has
        // nothing to deliver.
        if (!needTip)
        {
            return;
        }
        // 回调已交付则不重复交付
        if (_tipCallbackDone)
        {
            return;
        }
        // Marked before invoking, so a press re-entering from inside the callback is ignored; the
        // next Open resets the flag for its own message.
        _tipCallbackDone = true; // 状态判据：防重复交付
        _finishConsumed = true;
        onfinish?.Invoke();
    }

    /// <summary>
    /// 强制交付尚未交付的确认回调；交付成功返回 true。
    /// </summary>
    public bool ForceDeliverPending()
    {
        if (!needTip)
        {
            return false;
        }
        if (_tipCallbackDone)
        {
            return false;
        }
        _tipCallbackDone = true;
        _finishConsumed = true;
        // Also leaves the intro state, so delivery does not wait for HandleTextAnim.
        isAniming = false;
        // An exception from the callback is logged and swallowed, and the method returns false
        // although the callback stays marked as delivered.
        try
        {
            onfinish?.Invoke();
            return true;
        }
        catch (System.Exception e)
        {
            Debug.LogWarning("[BattleMsgPanel] 逃生阀交付回调失败（已忽略）：" + e.Message);
            return false;
        }
    }

    /// <summary>
    /// 打开战斗消息，并在指定秒数后自动关闭。
    /// </summary>
    /// <param name="autoCloseSec">到时关闭（needTip 的消息等待确认，不自动关闭）。</param>
    public void OpenAuto(string content, bool clear, UnityAction onfinish, float autoCloseSec,
        bool needTip = false)
    {
        Open(content, clear, onfinish, needTip);
        // CloseAuto must follow Open, because it does nothing while the panel is inactive and it
        // captures the generation Open just set.
        CloseAuto(autoCloseSec);
    }

    public void Close()
    {
        // 关闭前使自动关闭倒计时与演出中的待决确认失效。
        _openGen++;
        gameObject.SetActive(false);
    }

    public void Open(string content, bool clear, UnityAction onfinish, bool needTip = false)
    {
        // A new generation voids every coroutine and buffered press from earlier openings.
        _openGen++;
        _pendingPress = false;
        _pendingPressGen = _openGen;
        LastMsg = content ?? "";
        this.onfinish = onfinish;
        this.needTip = needTip;
        // needTip=false 时无需等待确认，视为已交付。
        _tipCallbackDone = !needTip;
        _finishConsumed = onfinish == null; // 无回调时无需消费
        // Lines build up across openings unless clear is set, and only the newest three remain:
        // with a, b and c shown, opening d drops a and shows b, c and d on three lines.
        if (clear)
        {
            msgList.Clear();
        }
        msgList.Add(content);
        if (msgList.Count > 3)
        {
            msgList.RemoveAt(0);
        }
        var t = transform.GetChild(0).GetComponent<Text>();
        t.text = msgList[0];
        for (int i = 1; i < msgList.Count; i++)
        {
            t.text = t.text + "\n" + msgList[i];
        }
        gameObject.SetActive(true);
        // The coroutine keeps its own gen, onfinish and needTip, so a later Open cannot change
        // what this run delivers.
        StartCoroutine(HandleTextAnim(transform.GetChild(0).GetComponent<Text>(), content, _openGen, onfinish, needTip));
    }
    private List<string> msgList = new List<string>();

    IEnumerator HandleTextAnim(Text text, string content, int gen, UnityAction finish, bool tip)
    {
        isAniming = true;
        EnableTip(false); // 停止提示动画
        yield return new WaitForSeconds(0.2f);
        isAniming = false;

        if (gen != _openGen)
        {
            yield break; // 已关闭或重新打开
        }

        _finishConsumed = true;

        // Messages without needTip get their callback right after the intro; needTip messages
        // leave it for PressEnter.
        if (!tip)
        {
            finish?.Invoke();
        }

        EnableTip(tip);

        // 演出期按下的待决确认键在此补做；世代已变则丢弃。
        if (tip && _pendingPress && _pendingPressGen == gen)
        {
            _pendingPress = false;
            _pendingPressGen = -1;
            PressEnter();
        }
    }

    /// <summary>按钮动画</summary>
    void EnableTip(bool v)
    {
        // Tip is shown only when both the panel's current needTip and the argument are true; in
        // every other case it is hidden.
        if (needTip)
        {
            transform.Find("Tip").gameObject.SetActive(v);
        }
        else
        {
            transform.Find("Tip").gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// 在 sec 秒（至少 0.1 秒）后自动关闭；needTip 的消息等待确认，不自动关闭。
    /// </summary>
    public void CloseAuto(float sec)
    {
        if (!gameObject.activeSelf)
        {
            return; // 未打开时无需关闭
        }
        // The delay is clamped to at least 0.1 seconds, so zero or negative values still wait that
        // long.
        StartCoroutine(CloseAutoAfter(_openGen, Mathf.Max(0.1f, sec)));
    }

    IEnumerator CloseAutoAfter(int gen, float sec)
    {
        yield return new WaitForSeconds(sec);
        if (gen != _openGen)
        {
            yield break; // 已关闭或重新打开
        }
        if (needTip)
        {
            yield break; // 需确认的消息由按键关闭
        }
        Close();
    }
}
