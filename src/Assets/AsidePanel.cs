/*
 * Runs a single dialog box that types a message one character per physics step into the first Text
 * under Main/Content, then sizes the content area to the line count and shows the Tip. A and B
 * both go to PressEnter. During typing, a press stops the animation and runs onFinishAnim;
 * afterwards it runs onFinishTalk; when the callback is missing, the panel closes instead.
 * OpenCompact builds on Open with a taller panel, a chosen font size and an optional attribution
 * line. RestoreTypography undoes those changes on the next Open, OpenImmediate or Close.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class AsidePanel : MonoBehaviour
{
    private static AsidePanel instance;    
    /// <summary>
    /// True while HandleTextAnim is still adding characters; both PressEnter and the typing loop
    /// read it.
    /// </summary>
    private bool isAniming = false;
    private Text textAniming;
    private string contetnAniming;
    /// <summary>
    /// onFinishTalk runs on a press after typing has ended.
    /// </summary>
    private UnityAction onFinishTalk;
    /// <summary>
    /// onFinishAnim runs once, either when typing ends or when it is skipped.
    /// </summary>
    private UnityAction onFinishAnim;
    /// <summary>
    /// When false, EnableTip keeps the Tip hidden.
    /// </summary>
    private bool needtip;

    /// 精简排版（OpenCompact）时 Content 的高度，大约 4 行。
    public const float CompactHeight = 480f;
    private Text compactText;          // 当前这次 OpenCompact 动过的那个 Text 组件
    private GameObject compactAttribution;  // 署名独立成一行（见 OpenCompact）
    /// <summary>
    /// Saved by OpenCompact so that RestoreTypography can put them back; they only matter while
    /// compactText is set.
    /// </summary>
    private int originalFontSize;
    private float originalLineSpacing;
    private Vector2 originalPanelSize;

    public static AsidePanel GetInstance()
    {
        return instance;
    }

    void Awake()
    {
        instance = this;
        gameObject.SetActive(false);
    }

    public void Update(){
        if(gameObject.activeSelf){
            // A and B are handled the same way, since both advance the dialog.
            if(InputManager.GetInstance().myJoystickController.aBtn.IsClick()){
                PressEnter();
                return;
            }
            if(InputManager.GetInstance().myJoystickController.bBtn.IsClick()){
                PressEnter();
                return;
            }
        }
    }

    public void PressEnter(){
        if(isAniming){
            // Clearing isAniming makes the typing loop break at its next step and write the full
            // content. It also skips the loop's own onFinishAnim call, so the callback runs only
            // once.
            isAniming = false;
            if(onFinishAnim != null){
                onFinishAnim();
            } else {
                SelfCloseNoCallback("动画收尾回调为空");
            }
        } else {
            if(onFinishTalk != null){
                onFinishTalk();
            } else {
                SelfCloseNoCallback("对话收尾回调为空");
            }
        }
    }

    /// <summary>
    /// 回调为空时不能只是打个 LogWarning 就完事 —— 玩家摁完 A/B 面板会一直挂着，
    /// 看起来就是「凭空弹出一个对话框」。这里打出调用栈方便定位是哪条没传回调的 Open，
    /// 然后把面板收回去（调用方多半已经在别处关过一遍，再关一次是幂等的）。
    /// </summary>
    private void SelfCloseNoCallback(string why){
        UnityEngine.Debug.LogWarning("[AsidePanel] " + why + "（多半是「不带回调地 Open」）⇒ 直接收起面板，免得玩家点不掉" +
            "\n【调用栈·谁开的这个面板】\n" + System.Environment.StackTrace);
        // A failure inside Close is logged as a warning rather than thrown.
        try{
            Close();
        } catch(System.Exception e){
            UnityEngine.Debug.LogWarning("[AsidePanel] 收起失败：" + e.Message);
        }
    }

    /// <summary>
    /// 把 OpenCompact 改过的排版恢复成 Open 默认的样子，免得留到下一次打开。
    /// </summary>
    private void RestoreTypography(){
        // OpenCompact 加的署名行 —— 精简排版才有，关掉、别一直留在 Content 里
        if(compactAttribution != null){
            // Deactivating it first hides it right away, because Unity only carries out Destroy at
            // the end of the frame.
            compactAttribution.SetActive(false);
            Destroy(compactAttribution);
            compactAttribution = null;
        }
        if(compactText != null){
            compactText.fontSize = originalFontSize;
            compactText.lineSpacing = originalLineSpacing;
            // The panel size is restored only for a compact layout, because only OpenCompact saves
            // originalPanelSize.
            transform.Find("Main").GetComponent<RectTransform>().sizeDelta = originalPanelSize;
        }
        compactText = null;
    }

    /// <summary>
    /// 精简排版：加高面板、换用给定字号、把 Content 高度定为 CompactHeight，
    /// 有署名时在正文下方单独加一行，正文动画放完后才显示。
    /// </summary>
    /// <param name="content">正文</param>
    /// <param name="fontSize">正文与署名的字号</param>
    /// <param name="done">按 A 时调用</param>
    /// <param name="attribution">署名，可为空</param>
    public void OpenCompact(string content, int fontSize, UnityAction done, string attribution = null){
        // Open runs first and calls RestoreTypography, so the original values saved below come
        // from the default layout.
        Open(content, () => { }, done, true);  // needtip=true 让提示显示出来

        compactText = transform.Find("Main/Content").GetChild(0).GetComponent<Text>();
        RectTransform panelRect = transform.Find("Main").GetComponent<RectTransform>();
        originalPanelSize = panelRect.sizeDelta;
        // The panel height becomes 550 and the width is kept.
        panelRect.sizeDelta = new Vector2(originalPanelSize.x, 550f);

        originalFontSize = compactText.fontSize;
        originalLineSpacing = compactText.lineSpacing;
        compactText.lineSpacing = 1f;
        compactText.fontSize = fontSize;

        RectTransform contentTextRect = compactText.transform.parent.GetComponent<RectTransform>();
        // StartCoroutine already ran HandleTextAnim up to its first yield inside Open, so its 370
        // height was applied and this 480 replaces it during typing.
        contentTextRect.sizeDelta = new Vector2(contentTextRect.sizeDelta.x, CompactHeight);

        // 改完字号/行距后立即重建布局
        UnityEngine.UI.LayoutRebuilder.ForceRebuildLayoutImmediate(panelRect);
        panelRect.GetComponent<Image>().SetAllDirty();
        Canvas.ForceUpdateCanvases();

        // 署名单独一行，放在正文下方
        if(!string.IsNullOrEmpty(attribution)){
            compactAttribution = new GameObject("CompactAttribution", typeof(RectTransform), typeof(Text));
            Text attr = compactAttribution.GetComponent<Text>();
            attr.transform.SetParent(compactText.transform, false);
            RectTransform attrRect = attr.rectTransform;
            // 锚在 contentText 顶部，再按正文实际高度往下挪
            attrRect.anchorMin = new Vector2(0f, 1f);
            attrRect.anchorMax = new Vector2(1f, 1f);
            attrRect.pivot = new Vector2(0.5f, 1f);
            // 用 TextGenerator 测出正文排版后的实际高度
            var textSettings = compactText.GetGenerationSettings(compactText.rectTransform.rect.size);
            // The preferred height of the full content at the Text's current width is divided by
            // pixelsPerUnit to get layout units. The attribution goes 12 units below it, so a
            // measured 300 puts it at y = -312.
            float contentActualHeight = new TextGenerator().GetPreferredHeight(content, textSettings) / compactText.pixelsPerUnit;
            attrRect.anchoredPosition = new Vector2(0f, -contentActualHeight - 12f);
            attrRect.sizeDelta = new Vector2(0f, 64f);
            attr.font = compactText.font;
            attr.fontSize = fontSize;
            attr.lineSpacing = 1f;
            attr.color = compactText.color;
            attr.alignment = TextAnchor.UpperRight;
            attr.text = attribution;
            attr.raycastTarget = false;
            compactAttribution.SetActive(false); // 文字动画结束时显示
        }
    }

    public void Open(string content, UnityAction onFinishAnim, UnityAction onFinishTalk, bool needtip = true
    ){
        // Stops any earlier typing coroutine so it can't keep writing into the new message.
        StopAllCoroutines();
        RestoreTypography();  // 若上一次这个面板被 OpenCompact 改过字号/位置，这次普通 Open 先恢复
        this.needtip = needtip;
        gameObject.SetActive(true);
        if(!gameObject.activeInHierarchy){
            // 父级当前不可见（例如战斗场景）：面板不会显示，等父级恢复时才会凭空弹出，
            // 所以放弃本次旁白，把面板收回 inactive。
            gameObject.SetActive(false);
            UnityEngine.Debug.Log("[AsidePanel] ★父级当前不可见（战斗场景等）⇒ 本次旁白**放弃**，并把面板收回 inactive（2026-10-05：原来只 SetActive(true) 就 return，面板留在\"半开\"状态 ⇒战斗结束后凭空弹出一个没有回调的对话框）" +
                "\n【内容】" + content);
            return;
        }
        // The callbacks are stored only after the visibility check, so an abandoned Open leaves
        // the previous ones in place.
        this.onFinishTalk = onFinishTalk;
        this.onFinishAnim = onFinishAnim;

        // Null callbacks are still accepted; PressEnter or the end of typing will then close the
        // panel through SelfCloseNoCallback.
        if(onFinishTalk == null || onFinishAnim == null){
            UnityEngine.Debug.LogWarning("[AsidePanel] ★Open 时回调为空（onFinishTalk=" + (onFinishTalk == null ? "null" : "有") + " onFinishAnim=" + (onFinishAnim == null ? "null" : "有") + "）⇒ 这条旁白稍后会被自动收起（玩家侧表现：凭空弹出一个对话框又消失）" +
                "\n【内容】" + content +
                "\n【调用栈·谁开的这个面板】\n" + System.Environment.StackTrace);
        }

        // Each Content under Main has its first child cleared and animated with the content.
        foreach(Transform child in transform){
            if(child.name.Equals("Main")){
                foreach(Transform cchild in child){
                    if(cchild.name.Equals("Content")){
                        cchild.GetChild(0).GetComponent<Text>().text = "";
                        StartCoroutine(HandleTextAnim(cchild.GetChild(0).GetComponent<Text>(), content));
                    }
                }
            }
        }
    }

    /// <summary>
    /// 直接显示整段文字，不走逐字动画，也不显示提示。
    /// </summary>
    public void OpenImmediate(string content){
        StopAllCoroutines();  // 停掉旧动画，免得它再覆盖文字
        RestoreTypography();  // 恢复 OpenCompact 改过的排版
        isAniming = false;
        needtip = false;
        // With empty callbacks, A or B does nothing on this text, and the panel stays until Close
        // or another Open.
        onFinishAnim = () => { };
        onFinishTalk = () => { };
        textAniming = null;
        contetnAniming = null;
        gameObject.SetActive(true);
        RectTransform rectTransform = transform.Find("Main/Content").GetComponent<RectTransform>();
        // The height is fixed at 370 whatever the line count.
        rectTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x, 370f);
        rectTransform.GetChild(0).GetComponent<Text>().text = content;
        EnableTip(false);
    }

    /// <summary>
    /// Adds one character per WaitForFixedUpdate, so speed follows the physics step. At Unity's
    /// default 0.02 s step, a 50-character text takes about one second.
    /// </summary>
    private IEnumerator HandleTextAnim(Text text, string content){
        RectTransform rectTransform = text.transform.parent.GetComponent<RectTransform>();
        rectTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x, 370);
        EnableTip(false);
        isAniming = true;
        textAniming = text;
        contetnAniming = content;
        char[] chars = content.ToCharArray();
        string str = "";
        for(int i = 0; i < chars.Length; i++){
            if(!isAniming){
                break;
            }
            str += chars[i];
            text.text = str;
            yield return new WaitForFixedUpdate();
        }
        // Writes the whole content even after a break, so skipping shows the full message.
        text.text = content;
        if(isAniming){
            isAniming = false;
            if(onFinishAnim != null){
                onFinishAnim();
            } else {
                SelfCloseNoCallback("文字动画结束回调为空");
            }
        }
        textAniming = null;
        contetnAniming = null;
        // The compact layout keeps CompactHeight; otherwise the line count picks the height, so 2
        // lines give 230.
        float h = compactText != null ? CompactHeight : GetHeightByRow(TransformUtil.GetTextLineCount(text));
        rectTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x, h);
        EnableTip(true);
        if(compactAttribution != null){
            compactAttribution.SetActive(true);   // 署名行在正文动画放完才露出（精简排版）
        }
    }

    private float GetHeightByRow(int row){
        // 0 or 1 line gives 150, 2 gives 230, 3 gives 300, and 4 or more give 370.
        switch(row){case 0:case 1:return 150;case 2:return 230;case 3:return 300;default:return 370;}
    }

    private void EnableTip(bool v){
        // The Tip can only appear when the opener asked for it through needtip.
        if(needtip){
            transform.Find("Main").Find("Tip").gameObject.SetActive(v);
        } else {
            transform.Find("Main").Find("Tip").gameObject.SetActive(false);
        }
    }

    public void Close(){
        // Stops the typing coroutine so that it can't run onFinishAnim or resize the content after
        // the panel is closed.
        StopAllCoroutines();
        isAniming = false;
        RestoreTypography();  // 还原 OpenCompact 改过的排版
        gameObject.SetActive(false);
    }
}
