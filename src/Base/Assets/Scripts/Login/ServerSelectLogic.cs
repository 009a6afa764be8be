/*
 * Drives zone selection after login as one static state machine. The zone list cached in _zones is
 * drawn as code-built buttons, and a button press runs the async enter sequence. Every attempt
 * ends in OnZoneEnter, OnZoneEnterFailed or, on logout, OnZoneCancel. The flags _entering and
 * _refreshing allow one enter attempt at a time and stop a refresh during entry; each is cleared
 * in a finally block, so an exception cannot leave the screen stuck. _title points at the Text
 * made by the latest RenderList, so SetTitle shows progress on screen and falls back to the log
 * once HideList drops it.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using TorsaVia;

/// <summary>
/// 选服逻辑：登录后由 LoginPanel 交来区服列表（NotifyZonesReady）或直接选定的区（SelectZone）。
/// - 列表渲染在 LoginPanel.ServerSelectRoot 下的 ZoneList 里：每区一个按钮，另有「刷新」「退出登录」。
/// - 进区：连区服（NetManager.ConnectToZoneAsync）→ EnterZone(op 6, EnterZoneReq{token}) →
///   写 NetSession（区服、恢复令牌、UDP 端口）、登记服务端能力开关、开 UDP 实时通道 → OnZoneEnter。
/// - 失败：OnZoneEnterFailed(原因, 是否需要重新登录)；退出登录：回到登录框并 OnZoneCancel。
/// </summary>
public static class ServerSelectLogic
{
    /// <summary>
    /// Raised with the server id stored in NetSession (the reply's id, or the selected zone's id)
    /// and the display name.
    /// </summary>
    public static event Action<int, string> OnZoneEnter;
    /// <summary>
    /// The bool is true when the user must log in again; by then the list is hidden and the login
    /// form shown.
    /// </summary>
    public static event Action<string, bool> OnZoneEnterFailed;
    public static event Action OnZoneCancel;

    private const string ListName = "ZoneList";
    /// <summary>
    /// Op 6 is sent on the zone connection. Op 5 fetches the list and is only sent by
    /// RequestRefresh after EnsureConnectedAsync succeeds.
    /// </summary>
    private const int EnterZoneOp = 6;
    private const int ServerListOp = 5;

    /// <summary>
    /// Never null: it starts empty, NotifyZonesReady turns null into an empty array, RequestRefresh
    /// only assigns a non-null array, and Cancel empties it.
    /// </summary>
    private static ZoneInfo[] _zones = new ZoneInfo[0];
    private static bool _entering;
    private static bool _refreshing;
    private static Text _title;

    /// <summary>区服列表到了：记下并渲染到选服界面。</summary>
    public static void NotifyZonesReady(ZoneInfo[] zones)
    {
        _zones = zones ?? new ZoneInfo[0];
        RenderList("请选择区服");
    }

    /// <summary>进入指定区服。</summary>
    public static async void SelectZone(ZoneInfo zone)
    {
        // A second click while an attempt is in flight is ignored outright and raises no failure
        // event.
        if (_entering) return;
        if (zone == null) { Fail("没有选择区服", false); return; }
        NetManager mgr = NetManager.Instance;
        if (mgr == null) { Fail("网络服务未初始化", false); return; }
        // A missing login token fails with relogin=true, so the user goes back to the login form
        // instead of seeing the list redrawn.
        if (string.IsNullOrEmpty(NetSession.Token)) { Fail("登录已失效，请重新登录", true); return; }

        // An unnamed zone is shown as its server id plus the zone suffix, so serverId 3 gives
        // "3区"; RenderList uses the same rule.
        string zoneName = string.IsNullOrEmpty(zone.name) ? zone.serverId + "区" : zone.name;
        // Set before the first await, so clicks that arrive during the connect are rejected by the
        // check above.
        _entering = true;
        SetTitle("正在进入 " + zoneName + "…");
        try
        {
            // 区服地址缺省时就用账号服的地址
            string host = string.IsNullOrEmpty(zone.host) ? (mgr.ConnectedHost ?? mgr.ServerHost) : zone.host;
            // The port falls back the same way: a zone port of 0 or less reuses the account
            // server's port.
            int port = zone.port > 0 ? zone.port : mgr.ServerPort;
            bool connected = await mgr.ConnectToZoneAsync(host, port);
            if (!connected) { Fail("连接「" + zoneName + "」失败，请稍后再试", false); return; }

            // Uses an 8000 ms timeout; a null reply is treated as no response.
            NetMsg msg = await mgr.RequestAsync(EnterZoneOp, new EnterZoneReq { token = NetSession.Token }, 8000);
            if (msg == null) { Fail("进入区服无响应", false); return; }
            if (msg.code != 0)
            {
                // Only the token-invalid, not-logged-in and banned codes force a relogin; any
                // other non-zero code keeps the user on the list. Server text, when present,
                // replaces the generic message that shows the code.
                bool relogin = msg.code == NetErr.TokenInvalid || msg.code == NetErr.NotLogin || msg.code == NetErr.Banned;
                Fail(string.IsNullOrEmpty(msg.msg) ? "进入区服失败（" + msg.code + "）" : msg.msg, relogin);
                return;
            }
            EnterZoneResult result = null;
            // Parse errors are swallowed, so malformed data ends in the same failure as a null
            // result.
            try { result = JsonUtility.FromJson<EnterZoneResult>(msg.data); } catch { }
            if (result == null) { Fail("服务器返回数据异常", false); return; }

            // Account id and username are only overwritten when the reply carries them; otherwise
            // the values from login stay.
            if (result.accountId > 0) NetSession.AccountId = result.accountId;
            if (!string.IsNullOrEmpty(result.username)) NetSession.Username = result.username;
            // A reply serverId of 0 or less falls back to the selected zone's id.
            NetSession.ServerId = result.serverId > 0 ? result.serverId : zone.serverId;
            NetSession.ServerName = zoneName;
            // A null resume token is stored as an empty string, so RealtimeUdpClient.Start below
            // gets a non-null value.
            NetSession.ResumeToken = result.resumeToken ?? "";
            // The host the manager reports as connected is preferred; the host chosen above is the
            // fallback.
            NetSession.ZoneHost = mgr.ConnectedHost ?? host;
            NetSession.ZonePort = port;
            NetSession.UdpPort = result.udpPort;

            // 服务端声明支持的能力：装备发放、战利品凭据
            EquipmentGrantClient.SetSupported(result.equipmentGrantSupported);
            ServerBattleDropClient.SetServerDropSupported(result.dropTokenSupported);
            // Starts from the session values written just above, so the channel uses the same
            // host, port and token that the session records.
            RealtimeUdpClient.Start(NetSession.ZoneHost, NetSession.UdpPort, NetSession.ResumeToken);

            Debug.Log("[ServerSelect] 已进入 " + zoneName + "（serverId=" + NetSession.ServerId + " udp=" + NetSession.UdpPort
                + " 装备发放=" + result.equipmentGrantSupported + " 掉落凭据=" + result.dropTokenSupported + "）");
            // Cleared before the event, so a listener can start another SelectZone; the finally
            // block clears it again on every path.
            _entering = false;
            HideList();
            OnZoneEnter?.Invoke(NetSession.ServerId, zoneName);
        }
        catch (Exception e)
        {
            // Exceptions from the connect, the request or the session setup become a non-relogin
            // failure that carries the exception message.
            Fail("进入区服异常：" + e.Message, false);
        }
        finally
        {
            _entering = false;
        }
    }

    /// <summary>重新拉一次区服列表（进区失败后刷新状态）；拉不到时按已有列表重画。</summary>
    public static async void RequestRefresh()
    {
        // Skipped while a refresh is running or a zone entry is in progress, so the list is not
        // redrawn during an active attempt.
        if (_refreshing || _entering) return;
        _refreshing = true;
        SetTitle("正在刷新区服…");
        try
        {
            NetManager mgr = NetManager.Instance;
            // 区服连接上不查列表：回到账号服再查
            if (mgr != null && await mgr.EnsureConnectedAsync())
            {
                // Sent with no payload and a 6000 ms timeout.
                NetMsg msg = await mgr.RequestAsync(ServerListOp, null, 6000);
                if (msg != null && msg.code == 0 && !string.IsNullOrEmpty(msg.data))
                {
                    ServerListResult list = JsonUtility.FromJson<ServerListResult>(msg.data);
                    // A reply without a zones array keeps the previous list.
                    if (list != null && list.zones != null) _zones = list.zones;
                }
                else Debug.LogWarning("[ServerSelect] 刷新区服失败：" + (msg == null ? "无响应" : msg.msg));
            }
        }
        catch (Exception e)
        {
            Debug.LogWarning("[ServerSelect] 刷新区服异常：" + e.Message);
        }
        finally
        {
            _refreshing = false;
        }
        // Runs after the finally on every path, failure included, so the buttons come back with
        // whatever _zones holds; an empty list shows a retry hint instead.
        RenderList(_zones.Length == 0 ? "暂无可用区服，请稍后刷新" : "请选择区服");
    }

    /// <summary>
    /// Wired to the logout button and ignored during an entry attempt. It forgets the cached zones,
    /// so a later login must supply a new list.
    /// </summary>
    private static void Cancel()
    {
        if (_entering) return;
        LoginPanel panel = UnityEngine.Object.FindObjectOfType<LoginPanel>();
        HideList();
        if (panel != null)
        {
            if (panel.ServerSelectRoot != null) panel.ServerSelectRoot.SetActive(false);
            if (panel.loginRoot != null) panel.loginRoot.SetActive(true);
        }
        _zones = new ZoneInfo[0];
        OnZoneCancel?.Invoke();
    }

    /// <summary>
    /// Shared failure path: it clears _entering, switches the screen, and raises OnZoneEnterFailed
    /// last.
    /// </summary>
    private static void Fail(string message, bool needRelogin)
    {
        _entering = false;
        Debug.LogWarning("[ServerSelect] 进入区服失败：" + message + (needRelogin ? "（需重新登录）" : ""));
        // The relogin case hides the list and swaps the select root for the login form, like
        // Cancel, but it neither clears _zones nor raises OnZoneCancel.
        if (needRelogin)
        {
            LoginPanel panel = UnityEngine.Object.FindObjectOfType<LoginPanel>();
            HideList();
            if (panel != null)
            {
                if (panel.ServerSelectRoot != null) panel.ServerSelectRoot.SetActive(false);
                if (panel.loginRoot != null) panel.loginRoot.SetActive(true);
            }
        }
        else if (_zones.Length > 0)
        {
            // Otherwise the list is redrawn to replace the progress title, but only when zones
            // exist; with none, the screen is left as it is.
            RenderList("请选择区服");
        }
        OnZoneEnterFailed?.Invoke(message, needRelogin);
    }

    // ===================== 列表界面 =====================

    private static Transform ListRoot(bool create)
    {
        // Looks up the panel on each call; with no panel or no select root there is nowhere to
        // draw, and null is returned.
        LoginPanel panel = UnityEngine.Object.FindObjectOfType<LoginPanel>();
        if (panel == null || panel.ServerSelectRoot == null) return null;
        Transform root = panel.ServerSelectRoot.transform;
        Transform list = root.Find(ListName);
        // The container is only created when asked for, by RenderList; HideList passes false, so
        // hiding never builds one.
        if (list == null && create)
        {
            var go = new GameObject(ListName, typeof(RectTransform));
            go.transform.SetParent(root, false);
            RectTransform rt = go.GetComponent<RectTransform>();
            rt.anchorMin = rt.anchorMax = new Vector2(0.5f, 0.5f);
            rt.pivot = new Vector2(0.5f, 0.5f);
            rt.anchoredPosition = Vector2.zero;
            // A centered 720 x 640 box, the same width as the rows RenderList draws.
            rt.sizeDelta = new Vector2(720f, 640f);
            list = go.transform;
        }
        return list;
    }

    private static void RenderList(string title)
    {
        Transform list = ListRoot(true);
        if (list == null)
        {
            Debug.LogWarning("[ServerSelect] 找不到选服界面（LoginPanel.ServerSelectRoot），区服数 " + _zones.Length);
            return;
        }
        list.gameObject.SetActive(true);
        // Old children are deactivated at once because Destroy only takes effect at the end of the
        // frame; without this, old and new buttons would both show for that frame.
        for (int i = list.childCount - 1; i >= 0; i--)
        {
            GameObject child = list.GetChild(i).gameObject;
            child.SetActive(false);
            UnityEngine.Object.Destroy(child);
        }
        _title = Label(list, "Title", title, 0f, 0f, 720f, 60f, 30);
        // Rows stack down from the title with a 64-high button every 74 units. With two zones the
        // rows sit at y=-70 and y=-144, and the action row at -218-10 = -228.
        float y = -70f;
        foreach (ZoneInfo zone in _zones)
        {
            if (zone == null) continue;
            // Local copy captured by the click closure, so each button passes its own zone to
            // SelectZone.
            ZoneInfo picked = zone;
            string name = string.IsNullOrEmpty(zone.name) ? zone.serverId + "区" : zone.name;
            // Status 0 shows the online count, and any other status shows maintenance; the button
            // stays clickable either way.
            string state = zone.status == 0 ? "在线 " + zone.onlineCount : "维护中";
            MakeButton(list, "Zone_" + zone.serverId, name + "    " + state, 0f, y, 720f, 64f, () => SelectZone(picked));
            y -= 74f;
        }
        MakeButton(list, "Refresh", "刷新", 0f, y - 10f, 350f, 60f, RequestRefresh);
        // Refresh and logout share one row: 350-wide buttons at x=0 and x=370 leave a 20 gap and
        // fill the 720 width.
        MakeButton(list, "Logout", "退出登录", 370f, y - 10f, 350f, 60f, Cancel);
    }

    private static void HideList()
    {
        Transform list = ListRoot(false);
        if (list != null) list.gameObject.SetActive(false);
        // Dropped so that SetTitle logs instead of writing to a hidden or destroyed label.
        _title = null;
    }

    private static void SetTitle(string text)
    {
        // With no drawn list, for example when SelectZone is called without a rendered list,
        // progress goes to the log.
        if (_title != null) _title.text = text;
        else Debug.Log("[ServerSelect] " + text);
    }

    private static void Place(RectTransform rect, float x, float y, float w, float h)
    {
        // Anchor and pivot sit at the parent's top-left, so x grows to the right and y must be
        // zero or negative to move down.
        rect.anchorMin = rect.anchorMax = new Vector2(0f, 1f);
        rect.pivot = new Vector2(0f, 1f);
        rect.anchoredPosition = new Vector2(x, y);
        rect.sizeDelta = new Vector2(w, h);
    }

    private static Text Label(Transform parent, string objName, string value, float x, float y, float w, float h, int size)
    {
        var go = new GameObject(objName, typeof(RectTransform), typeof(Text));
        go.transform.SetParent(parent, false);
        Place(go.GetComponent<RectTransform>(), x, y, w, h);
        Text text = go.GetComponent<Text>();
        text.font = Resources.Load<Font>("Fonts/FMM1_VonwaonBitmap-Regular");
        text.fontSize = size;
        text.color = Color.white;
        text.alignment = TextAnchor.MiddleCenter;
        text.text = value;
        // Labels take no raycasts, so a click on a button's text reaches the button beneath it.
        text.raycastTarget = false;
        return text;
    }

    private static Button MakeButton(Transform parent, string objName, string title, float x, float y, float w, float h, UnityEngine.Events.UnityAction click)
    {
        var go = new GameObject(objName, typeof(RectTransform), typeof(Image), typeof(Button));
        go.transform.SetParent(parent, false);
        Place(go.GetComponent<RectTransform>(), x, y, w, h);
        go.GetComponent<Image>().color = new Color(0.15f, 0.2f, 0.3f, 0.95f);
        Button button = go.GetComponent<Button>();
        button.onClick.AddListener(click);
        // The caption covers the whole button, placed at its top-left.
        Label(go.transform, "Text", title, 0f, 0f, w, h, 26);
        return button;
    }
}
