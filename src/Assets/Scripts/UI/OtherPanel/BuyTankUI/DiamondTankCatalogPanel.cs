/*
 * Builds a full-screen overlay at runtime for browsing three diamond tanks and buying one for a
 * diamond price. The panel is a single shared instance. Open creates or reuses it, resets the
 * selection and confirmation state, then refreshes once the purchase-state sync calls back. Buying
 * goes Select, then BeginConfirmation, then Purchase, which invokes a hotfix-domain method. The
 * outcome arrives later through CompletePurchase, matched against pendingId. The confirming and
 * waiting flags gate mouse buttons and joystick input alike. While the panel is active the game
 * stays paused until Close.
 */
using System;
using System.Collections.Generic;
using System.Text;
using TorsaVia;
using UnityEngine;
using UnityEngine.UI;

public sealed class DiamondTankCatalogPanel : MonoBehaviour
{
    /// <summary>
    /// Used in the confirmation text and in the "id|price" payload sent to the purchase call.
    /// </summary>
    public const int Price = 600;
    /// <summary>
    /// Single shared panel. Open creates it on first use, and OnDestroy clears it.
    /// </summary>
    static DiamondTankCatalogPanel instance;

    Text title, stats, status, confirmation;
    Image preview;
    Button buy, confirmBuy;
    GameObject confirmRoot;
    Font font;
    Sprite border;
    readonly Text[] labels = new Text[3];
    readonly Image[] thumbnails = new Image[3];
    /// <summary>
    /// openedFrame is the frame when the panel or the confirmation box was shown. Clicks and
    /// joystick input in that frame and the next are ignored, so the press that opened it does not
    /// act again.
    /// </summary>
    int selected, openedFrame;
    bool confirming, waiting;
    string pendingId;
    /// <summary>
    /// Ids whose purchase came back as pending confirmation. Buying them stays blocked until a
    /// reopen or a successful sync clears the set.
    /// </summary>
    readonly HashSet<string> unconfirmed = new HashSet<string>();

    public static bool IsOpen => instance != null && instance.gameObject.activeInHierarchy;
    string CurrentId => DiamondTankPresentation.Ids[selected];

    public static void Open(string initialId)
    {
        if (instance == null)
        {
            // Layer 5 is Unity's built-in UI layer. The canvas scales by height against 1280x720,
            // since matchWidthOrHeight is 1.
            var go = new GameObject("DiamondTankCatalog", typeof(RectTransform), typeof(Canvas), typeof(CanvasScaler), typeof(GraphicRaycaster));
            go.layer = 5;
            var canvas = go.GetComponent<Canvas>(); canvas.renderMode = RenderMode.ScreenSpaceOverlay; canvas.sortingOrder = 220;
            var scaler = go.GetComponent<CanvasScaler>(); scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(1280, 720); scaler.matchWidthOrHeight = 1;
            instance = go.AddComponent<DiamondTankCatalogPanel>(); instance.Build();
        }
        // IndexOf returns -1 for an unknown id, and Max turns that into the first tank.
        instance.selected = Mathf.Max(0, Array.IndexOf(DiamondTankPresentation.Ids, initialId));
        instance.confirming = false; instance.confirmRoot.SetActive(false);
        instance.openedFrame = Time.frameCount;
        instance.gameObject.SetActive(true);
        instance.unconfirmed.Clear();
        // The callback may run after the panel is destroyed, hence the null check. Unconfirmed ids
        // are forgotten only when the sync actually succeeded.
        DiamondTankPurchaseState.Sync(() =>
        {
            if (instance != null)
            {
                if (DiamondTankPurchaseState.Synced)
                {
                    instance.unconfirmed.Clear();
                }
                instance.Refresh();
            }
        });
    }

    public static bool Ready(string id)
    {
        // A tank is shown and buyable only if it is a diamond id, its config's id matches, and
        // lookChu plus all four direction sprite arrays are present and non-empty.
        if (!DiamondTankPresentation.IsDiamond(id) || !DataUtil.TryGetTankConfig(id, out var data) || data == null || data.id != id ||
            data.lookChu == null || data.spriteArrUp == null || data.spriteArrUp.Length == 0 || data.spriteArrDown == null ||
            data.spriteArrDown.Length == 0 || data.spriteArrLeft == null || data.spriteArrLeft.Length == 0 || data.spriteArrRight == null ||
            data.spriteArrRight.Length == 0) return false;
        return true;
    }

    public static void CompletePurchase(string id, bool success, string message)
    {
        // Results for an id other than the one in flight, or arriving when nothing is pending, are
        // ignored.
        if (instance == null || instance.pendingId != id) return;
        instance.waiting = false;
        instance.pendingId = null;
        // A failure whose message starts with the pending-confirmation prefix marks the id as
        // unconfirmed, so it cannot be bought again blindly.
        if (!success && message != null && message.StartsWith("购买结果待确认")) instance.unconfirmed.Add(id);
        // If the panel is hidden, the pending state is still cleared but no UI is touched.
        if (!instance.gameObject.activeSelf) return;
        instance.confirming = false; instance.confirmRoot.SetActive(false);
        // The status is written after Refresh so a failure message replaces the text Refresh
        // chose.
        instance.Refresh(); instance.status.text = success ? "" : message;
    }

    RectTransform Rect(string name, Transform parent, Vector2 position, Vector2 size)
    {
        var go = new GameObject(name, typeof(RectTransform)); go.layer = 5;
        var rect = (RectTransform)go.transform;
        // Pivot and anchors at the centre make position an offset from the parent's centre.
        rect.SetParent(parent, false); rect.pivot = rect.anchorMin = rect.anchorMax = new Vector2(.5f, .5f);
        rect.anchoredPosition = position; rect.sizeDelta = size;
        return rect;
    }

    Image Box(string name, Transform parent, Vector2 position, Vector2 size, Color color, bool frame = false)
    {
        var image = Rect(name, parent, position, size).gameObject.AddComponent<Image>();
        image.color = color;
        // The borrowed border sprite is used, sliced, only when one was found; otherwise the box
        // is a flat colour.
        if (frame && border != null) { image.sprite = border; image.type = Image.Type.Sliced; }
        return image;
    }

    Text Label(string name, Transform parent, Vector2 position, Vector2 size, string text, int fontSize = 26, TextAnchor align = TextAnchor.MiddleLeft)
    {
        var t = Rect(name, parent, position, size).gameObject.AddComponent<Text>();
        // Labels do not take raycasts, so text laid over a button does not swallow its clicks.
        t.font = font; t.fontSize = fontSize; t.color = new Color32(249, 234, 182, 255); t.text = text; t.alignment = align; t.raycastTarget = false;
        t.horizontalOverflow = HorizontalWrapMode.Wrap; t.verticalOverflow = VerticalWrapMode.Truncate;
        return t;
    }

    Button Button(string name, Transform parent, Vector2 position, Vector2 size, string text, Action action)
    {
        var image = Box(name, parent, position, size, new Color32(84, 84, 80, 255), true);
        var button = image.gameObject.AddComponent<Button>(); button.targetGraphic = image;
        var colors = button.colors; colors.highlightedColor = new Color(.92f, .90f, .77f); colors.pressedColor = new Color(.58f, .58f, .53f);
        colors.fadeDuration = .05f; button.colors = colors;
        Label("Text", image.transform, Vector2.zero, size - new Vector2(16, 6), text, 25, TextAnchor.MiddleCenter);
        button.onClick.AddListener(() =>
        {
            // Same open-frame guard as Update, so a click in the opening frames does nothing.
            if (Time.frameCount <= openedFrame + 1) return;
            AudioSEManager.GetInstance()?.OnCursorOK(); action();
        });
        return button;
    }

    void Build()
    {
        var menu = MenuPanel.GetInstance();
        // Takes the font of the first menu Text that has one; falls back to Unity's built-in
        // legacy font.
        foreach (var sample in menu != null ? menu.GetComponentsInChildren<Text>(true) : Array.Empty<Text>())
        {
            if (sample.font != null) { font = sample.font; break; }
        }
        if (font == null) font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
        var item = ItemDetailPanel.GetInstance();
        // The frame sprite is borrowed from the item panel's "TankDipan" image; the
        // null-conditionals leave it null if any link is missing.
        border = item?.transform.Find("TankDipan")?.GetComponent<Image>()?.sprite;
        // The oversized, nearly opaque backdrop covers any screen and catches clicks meant for the
        // game behind.
        Box("Backdrop", transform, Vector2.zero, new Vector2(16000, 16000), new Color(0, 0, 0, .96f));
        Box("Window", transform, Vector2.zero, new Vector2(1220, 670), new Color32(170, 170, 164, 255), true);
        Transform inside = Box("Inside", transform, Vector2.zero, new Vector2(1180, 630), Color.black).transform;
        title = Label("TankTitle", inside, new Vector2(132, 282), new Vector2(830, 52), "", 40, TextAnchor.MiddleCenter);

        for (int i = 0; i < 3; i++)
        {
            // Rows sit at y = 163, 21 and -121. index is a per-iteration copy so each button's
            // lambda selects its own row.
            int index = i; float y = 163 - i * 142;
            Button("Select_" + DiamondTankPresentation.Ids[i], inside, new Vector2(-447, y), new Vector2(236, 132), "", () => Select(index));
            var thumb = Box("Thumb_" + i, inside, new Vector2(-447, y + 17), new Vector2(210, 78), Color.white);
            thumb.preserveAspect = true; thumb.raycastTarget = false; thumbnails[i] = thumb;
            labels[i] = Label("Name_" + i, inside, new Vector2(-447, y - 42), new Vector2(224, 38), "", 23, TextAnchor.MiddleCenter);
        }

        preview = Box("FullTankPreview", inside, new Vector2(132, 105), new Vector2(690, 250), Color.white);
        preview.preserveAspect = true; preview.raycastTarget = false;
        stats = Label("Configuration", inside, new Vector2(132, -97), new Vector2(830, 130), "", 24, TextAnchor.MiddleCenter);
        status = Label("PurchaseStatus", inside, new Vector2(132, -207), new Vector2(850, 65), "", 23, TextAnchor.MiddleCenter);
        buy = Button("Buy", inside, new Vector2(90, -276), new Vector2(380, 58), "600钻石购买", BeginConfirmation);
        Button("Back", inside, new Vector2(452, -276), new Vector2(180, 58), "返回", Close);

        // Adding 2 mod 3 steps backwards with wrap-around: 0 goes to 2, 2 goes to 1.
        Button("Previous", inside, new Vector2(-247, 105), new Vector2(62, 62), "<", () => Select((selected + 2) % 3));
        Button("Next", inside, new Vector2(511, 105), new Vector2(62, 62), ">", () => Select((selected + 1) % 3));
        // The confirmation box is parented to the root, not to the inside area. Being created
        // last, it draws above the catalog.
        confirmRoot = Box("Confirmation", transform, Vector2.zero, new Vector2(850, 290), new Color32(26, 26, 24, 255), true).gameObject;
        confirmation = Label("ConfirmText", confirmRoot.transform, new Vector2(0, 55), new Vector2(760, 110), "", 29, TextAnchor.MiddleCenter);
        confirmBuy = Button("ConfirmPurchase", confirmRoot.transform, new Vector2(-155, -76), new Vector2(280, 62), "确定购买", Purchase);
        Button("CancelPurchase", confirmRoot.transform, new Vector2(155, -76), new Vector2(280, 62), "返回图鉴", CancelConfirmation);
        confirmRoot.SetActive(false);
    }

    void Select(int index)
    {
        // The selection is frozen while a confirmation is showing or a purchase is in flight.
        if (waiting || confirming) return;
        selected = index; Refresh(); AudioSEManager.GetInstance()?.OnCursorMove();
    }

    static string Name(string id)
    {
        var name = TorsaVia.HotfixBridge.GetTankDisplayName(id);
        // Uses the hotfix display name unless it is empty or just echoes the id; otherwise a fixed
        // table for the three ids, and finally the id itself.
        return !string.IsNullOrEmpty(name) && name != id ? name : id switch { "tank_smzz" => "沙漠之舟", "tank_xslm" => "血色浪漫", "tank_ltcj" => "雷霆裁决", _ => id };
    }

    void Refresh()
    {
        for (int i = 0; i < 3; i++)
        {
            string id = DiamondTankPresentation.Ids[i]; DataUtil.TryGetTankConfig(id, out var data);
            // Thumbnails hide when the config is missing or mismatched, rather than showing an
            // empty white box.
            thumbnails[i].sprite = data != null && data.id == id ? DiamondTankPresentation.Portrait(data) : null;
            thumbnails[i].enabled = thumbnails[i].sprite != null;
            // A tank counts as bought if either the hotfix side reports it owned or the local
            // purchase state does.
            labels[i].text = (selected == i ? "▶ " : "") + Name(id) + (TorsaVia.HotfixBridge.HasTank(id) || DiamondTankPurchaseState.Purchased(id) ? "·已购买" : "");
        }
        bool ready = Ready(CurrentId);
        bool owned = TorsaVia.HotfixBridge.HasTank(CurrentId) || DiamondTankPurchaseState.Purchased(CurrentId);
        title.text = Name(CurrentId);
        DataUtil.TryGetTankConfig(CurrentId, out var current);
        preview.sprite = ready ? DiamondTankPresentation.Portrait(current) : null; preview.enabled = ready;
        if (ready)
        {
            StringBuilder holes = new StringBuilder();
            // Lists the names of non-empty initial weapon slots, joined by a separator.
            foreach (string id in current.holes) if (!string.IsNullOrEmpty(id))
            {
                if (holes.Length > 0) holes.Append("、");
                holes.Append(StringUtil.GetNameById(id));
            }
            stats.text = "底盘防御 " + current.def + "   自重 " + current.weight.ToString("0.##") + "t   武器孔 " + current.tankHoleMax
                + "   弹仓 " + current.initAmmoMax + "\nC装置 1个   引擎 1个   道具容量 " + current.initItemMax + "\n初始武器：" + holes;
        }
        else stats.text = "战车资源尚未加载，请稍后重试。";
        // Status priority: unconfirmed, then in progress, then owned (blank), then the sync
        // message while not yet synced, then the default note.
        status.text = unconfirmed.Contains(CurrentId) ? "购买结果待确认，请先检查余额和战车列表。"
            : waiting ? "正在处理购买，请稍候……"
            : owned ? "" : !DiamondTankPurchaseState.Synced ? DiamondTankPurchaseState.Message : "三款战车属性与初始配置相同，外观各有特色。";
        // Buying needs purchase-state permission, loaded resources, not owned, nothing in flight,
        // and no unconfirmed result for this tank.
        buy.interactable = DiamondTankPurchaseState.CanBuy(CurrentId) && ready && !owned && !waiting && !unconfirmed.Contains(CurrentId);
        buy.GetComponentInChildren<Text>().text = owned ? "已购买" : "600钻石购买";
    }

    void BeginConfirmation()
    {
        // Joystick A reaches this method directly, so every condition is rechecked here. Resetting
        // openedFrame stops the same press from also confirming.
        if (!buy.interactable || waiting || !Ready(CurrentId) || TorsaVia.HotfixBridge.HasTank(CurrentId) || DiamondTankPurchaseState.Purchased(CurrentId) || !DiamondTankPurchaseState.Synced) return;
        confirming = true; confirmation.text = "花费" + Price + "钻石购买「" + Name(CurrentId) + "」？";
        confirmBuy.interactable = true; confirmRoot.SetActive(true); openedFrame = Time.frameCount;
    }

    void CancelConfirmation() { if (!waiting) { confirming = false; confirmRoot.SetActive(false); } }

    void Purchase()
    {
        // Conditions are checked again because state can change while the confirmation box is
        // open.
        if (!confirming || waiting || !Ready(CurrentId) || TorsaVia.HotfixBridge.HasTank(CurrentId) || DiamondTankPurchaseState.Purchased(CurrentId) || !DiamondTankPurchaseState.Synced) return;
        if (TorsaVia.HotfixBootstrap.Domain == null) { status.text = "购买功能尚未就绪，请稍后重试。"; CancelConfirmation(); return; }
        // waiting and pendingId are set before the call, so a CompletePurchase arriving during
        // Invoke itself already matches.
        waiting = true; pendingId = CurrentId; confirmBuy.interactable = false; confirmation.text = "正在处理购买，请稍候……";
        // A thrown call is logged and reported as a failed purchase through the normal completion
        // path.
        try { TorsaVia.HotfixBootstrap.Domain.Invoke("GameHotfix.TankShopFeature", "Buy", null, new object[] { CurrentId + "|" + Price }); }
        catch (Exception e) { Debug.LogException(e); CompletePurchase(CurrentId, false, "购买未完成，请稍后检查战车列表。"); }
    }

    void Update()
    {
        if (Time.frameCount <= openedFrame + 1) return;
        var input = InputManager.GetInstance(); if (input == null) return;
        var joystick = input.myJoystickController;
        // B cancels an open confirmation, unless a purchase is in flight, and otherwise closes the
        // panel. Each branch returns, so one input acts per frame.
        if (joystick.bBtn.IsClick()) { if (confirming && !waiting) CancelConfirmation(); else Close(); return; }
        if (!waiting && joystick.aBtn.IsClick()) { if (confirming) Purchase(); else BeginConfirmation(); return; }
        // Left or up steps back and right or down steps forward, both wrapping over the three
        // tanks.
        if (!confirming && !waiting && (joystick.arrowLeftBtn.IsClick() || joystick.arrowUpBtn.IsClick())) Select((selected + 2) % 3);
        else if (!confirming && !waiting && (joystick.arrowRightBtn.IsClick() || joystick.arrowDownBtn.IsClick())) Select((selected + 1) % 3);
    }

    /// <summary>
    /// Pause is reasserted every frame the panel is active, so other code clearing it does not take
    /// effect until Close.
    /// </summary>
    void LateUpdate() { var gm = GameManager.GetInstance(); if (gm != null) gm.isPause = true; }
    /// <summary>
    /// Close can run while a purchase is in flight; CompletePurchase still clears the pending state
    /// when the panel is hidden.
    /// </summary>
    void Close() { AudioSEManager.GetInstance()?.OnCursorCancel(); gameObject.SetActive(false); var gm = GameManager.GetInstance(); if (gm != null) { gm.isPause = false; gm.UpdateTankMoveLimit(); } }
    void OnDestroy() { if (instance == this) instance = null; }
}
