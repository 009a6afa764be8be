/*
 * Runs the login screen. Typed account and password go to the server as register or login requests
 * through NetManager. A successful login fills NetSession, binds the save system and fetches the
 * zone list, then either enters a zone directly or hands the list to ServerSelectLogic.
 * ServerSelectLogic's static events call back into the enter, fail and cancel handlers here.
 * Entering passes a hotfix gate and a cloud-save pull, then either loads the game scene or opens
 * naming with a server-side duplicate check. A shared _busy flag blocks overlapping clicks, and
 * one stored coroutine handle keeps only the newest tip's auto-hide timer alive.
 */
using System.Collections;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using TorsaVia;

/// <summary>
/// 登录界面逻辑（真网络版）：
/// - 连接中心服务器登录，获取账号级 token
/// - 成功后进入「选服」（区服 + 角色）
/// - 记住账号名（PlayerPrefs，不保存密码）
/// </summary>
public class LoginPanel : MonoBehaviour
{
    /// <summary>
    /// Inspector references. Any input, button or tip left null is looked up by child name in
    /// FindControls during Awake.
    /// </summary>
    public GameObject tipRoot;
    public GameObject loginRoot;
    /// <summary>
    /// ServerSelectRoot is neither searched for nor null-checked before use in Awake and
    /// OnLoginClick, so it must be assigned in the Inspector.
    /// </summary>
    public GameObject ServerSelectRoot;
    public Text tip;
    public InputField accountInput;
    public InputField passwordInput;
    public InputField inviteInput;

    public GameObject inviteRoot;
    public GameObject ServerSelectPanel;

    public Button register1Btn;
    public Button register2Btn;
    public Button loginBtn;
    public Button backBtn;

    /// <summary>
    /// Set before the first await of a register or login and cleared in finally, so clicks on
    /// register, back or login are ignored while a request is in flight.
    /// </summary>
    private bool _busy;
    /// <summary>
    /// Handle of the pending HideTipLater coroutine; ShowTip stops it first so an older 4-second
    /// timer cannot hide a newer tip early.
    /// </summary>
    private Coroutine _tipCo;

    // 记住账号持久化键（兜底用 PlayerPrefs，不依赖存档系统初始化时机）
    private const string PPKeyUsername = "login_username";
    /// <summary>
    /// Only read by PurgeLegacyPlaintextPassword; nothing in this class writes this key.
    /// </summary>
    private const string PPKeyPassword = "login_password";

    // 一次性清理历史版本写入的明文密码：旧键 login_password。
    // （当前版本已不再写任何密码，账号密码完全不落本地 PlayerPrefs。）
    private static bool _legacyPurgeChecked;

    // 上次进入的区服 serverId（PlayerPrefs）：有则登录后直接进该区，省去在登录界面再点一次「选服」→「进入游戏」
    private const string ZONE_KEY = "last_zone_id";

    /// <summary>
    /// Raised once per successful login, after the session fields and save binding are set, so
    /// subscribers see a filled NetSession; being static, subscribers do not depend on this panel
    /// instance.
    /// </summary>
    public static event System.Action<LoginResult> OnLoggedIn;

    private void Awake()
    {
        // Must run before the listeners below, because buttons left empty in the Inspector only
        // become non-null here.
        FindControls();

        if (register1Btn != null) register1Btn.onClick.AddListener(OnRegister1Click);
        if (loginBtn != null) loginBtn.onClick.AddListener(OnLoginClick);
        if (register2Btn != null) register2Btn.onClick.AddListener(OnRegister2Click);
        if (backBtn != null) backBtn.onClick.AddListener(OnBackClick);

        // 订阅区服选择
        ServerSelectLogic.OnZoneEnter += HandleZoneEnter;
        // These are static events and would keep this instance referenced after destruction, hence
        // the matching removals in OnDestroy.
        ServerSelectLogic.OnZoneEnterFailed += HandleZoneEnterFailed;
        ServerSelectLogic.OnZoneCancel += HandleZoneCancel;
        ServerSelectRoot.SetActive(false);
    }

    private void OnDestroy()
    {
        ServerSelectLogic.OnZoneEnter -= HandleZoneEnter;
        ServerSelectLogic.OnZoneEnterFailed -= HandleZoneEnterFailed;
        ServerSelectLogic.OnZoneCancel -= HandleZoneCancel;
    }

    private void Start()
    {
        // Hides the invite field, second register button and back button so the panel opens in
        // plain login mode.
        SetRegViewActive(false);
        if (tipRoot != null) tipRoot.SetActive(false);

        // 清理历史明文密码 + 回填记住的账号
        PurgeLegacyPlaintextPassword();
        RestoreSavedLogin();

        EnsureRecoveryButton();
    }

    /// <summary>
    /// 「存档恢复」按钮：登录界面必须可操作。
    /// Prefab 没接线就运行时克隆登录按钮兜底，失败也绝不影响登录本身。
    /// </summary>
    private void EnsureRecoveryButton()
    {
        var root = loginRoot;
        if (root == null || loginBtn == null) return;
        // Transform.Find searches by path below loginRoot; if a child with this name already
        // exists there, no clone is made.
        if (root.transform.Find("SaveRecoveryBtn") != null) return; // Prefab 自带了

        try
        {
            // The clone copies the login button's look and size; its click handlers are replaced
            // further down.
            GameObject btnClone = Instantiate(loginBtn.gameObject, loginBtn.transform.parent);
            btnClone.name = "SaveRecoveryBtn";
            RectTransform brt = loginBtn.GetComponent<RectTransform>();
            RectTransform crt = btnClone.GetComponent<RectTransform>();
            if (brt != null && crt != null)
            {
                // 居中锚点、右侧为轴心，尺寸与登录按钮一致
                crt.anchorMin = crt.anchorMax = new Vector2(0.5f, 0.5f);
                // A pivot with x = 1 makes the position the button's right edge, so placing it at
                // the margin keeps the whole button inside the canvas.
                crt.pivot = new Vector2(1f, 0.5f);
                crt.sizeDelta = brt.sizeDelta;

                Canvas cv = root.GetComponentInParent<Canvas>();
                RectTransform canvasRt = cv != null ? cv.transform as RectTransform : null;
                if (canvasRt != null)
                {
                    // 贴近画布右沿（留 40 边距），与登录按钮同一高度
                    Vector3 rightEdge = canvasRt.TransformPoint(
                        new Vector3(canvasRt.rect.width / 2f - 40f, 0f, 0f));
                    Vector3 rowY = loginBtn.transform.position;
                    crt.position = new Vector3(rightEdge.x, rowY.y, crt.position.z);
                }
                else
                {
                    // Without a canvas the clone is simply placed 320 units to the right of the
                    // login button's anchored position.
                    crt.anchoredPosition = brt.anchoredPosition + new Vector2(320f, 0f);
                }
            }

            Text btnText = btnClone.GetComponentInChildren<Text>(true);
            if (btnText != null)
            {
                btnText.text = "存档恢复";
                // Fixed size 38 with best-fit off, horizontal wrapping and vertical overflow, so
                // the label does not inherit the login button's auto-sizing and is not clipped.
                btnText.resizeTextForBestFit = false;
                btnText.fontSize = 38;
                btnText.horizontalOverflow = HorizontalWrapMode.Wrap;
                btnText.verticalOverflow = VerticalWrapMode.Overflow;
            }

            Button btn = btnClone.GetComponent<Button>();
            if (btn != null)
            {
                // Drops runtime listeners so a click on the clone cannot start a login; the lambda
                // reads loginRoot and loginBtn at click time.
                btn.onClick.RemoveAllListeners();
                btn.onClick.AddListener(() => SaveRecoveryPanel.Open(loginRoot.transform, loginBtn));
            }
        }
        catch (System.Exception e)
        {
            // Any failure is only logged; Start continues and the login controls stay usable.
            Debug.LogWarning("[Login] 创建存档恢复按钮失败：" + e.Message);
        }
    }

    /// <summary>一次性清理历史残留的明文密码 PlayerPrefs。</summary>
    private static void PurgeLegacyPlaintextPassword()
    {
        // The static flag is set before the try, so the check runs at most once per process, even
        // if it fails or the panel is recreated.
        if (_legacyPurgeChecked) return;
        _legacyPurgeChecked = true;
        try
        {
            if (!PlayerPrefs.HasKey(PPKeyPassword)) return;
            PlayerPrefs.DeleteKey(PPKeyPassword);   // 旧版明文；只删它，绝不动当前存档系统的内容
            PlayerPrefs.Save();
            Debug.Log("[Login] 已清理历史明文密码（" + PPKeyPassword + "）");
        }
        catch (System.Exception e)
        {
            Debug.LogWarning("[Login] 清理历史明文密码失败（已忽略）：" + e.Message);
        }
    }

    /// <summary>读回记住的账号——只回填账号名，不回填密码。</summary>
    private void RestoreSavedLogin()
    {
        // A missing key yields the empty default and returns without touching the input field.
        string username = PlayerPrefs.GetString(PPKeyUsername, "");
        if (string.IsNullOrEmpty(username)) return;

        if (accountInput != null) accountInput.text = username;
        // 密码不保存，也就不回填。
    }

    /// <summary>登录成功后记住账号（密码完全不落本地）。</summary>
    private void SaveRememberedLogin(string username)
    {
        // An empty name is not written, so a previously remembered name stays.
        if (string.IsNullOrEmpty(username)) return;
        try
        {
            PlayerPrefs.SetString(PPKeyUsername, username);
            PlayerPrefs.Save();
        }
        catch (System.Exception e)
        {
            Debug.LogWarning("[Login] 记住账号失败（已忽略）：" + e.Message);
        }
    }

    private void SetRegViewActive(bool active)
    {
        if (inviteRoot != null) inviteRoot.SetActive(active);
        if (register2Btn != null) register2Btn.gameObject.SetActive(active);
        if (backBtn != null) backBtn.gameObject.SetActive(active);
    }

    /// <summary>注册页：点「注册」后再显示邀请码输入。</summary>
    public void OnRegister1Click()
    {
        if (_busy) return;
        // 邀请码为【选填项】：进注册页时清空上次内容并明确提示「可不填」
        if (inviteInput != null) inviteInput.text = "";
        SetRegViewActive(true);
        ShowTip("邀请码选填：没有就留空，直接点【注册】", false);
    }

    public void OnBackClick()
    {
        if (_busy) return;
        HideTip();
        SetRegViewActive(false);
    }

    /// <summary>注册提交——邀请码可留空。</summary>
    public async void OnRegister2Click()
    {
        if (_busy) return;

        // The account is trimmed but the password is not, so spaces in a password count toward its
        // 6-character minimum.
        string user = accountInput != null ? accountInput.text.Trim() : "";
        string pwd = passwordInput != null ? passwordInput.text : "";
        string code = inviteInput != null ? inviteInput.text.Trim() : "";

        // Only lengths are checked locally, counted in UTF-16 chars: "ab" is rejected and "abc"
        // passes; any other rule is left to the server's reply.
        if (user.Length < 3) { ShowTip("请输入账号（3 位以上）", true); return; }
        if (pwd.Length < 6) { ShowTip("请输入密码（6 位以上，含字母和数字）", true); return; }

        // Every return inside the try below still passes through finally, which clears _busy
        // again.
        _busy = true;
        ShowTip("注册中...", false);

        try
        {
            NetManager mgr = NetManager.Instance;
            if (mgr == null) { ShowTip("网络服务未初始化", true); return; }

            bool ok = await mgr.EnsureConnectedAsync();
            if (!ok) { ShowTip("连接服务器失败：请确认服务器已启动", true); return; }

            // Sends request id 1 with the trimmed account, password, invite code (may be empty), a
            // hard-coded version and SystemInfo's device identifier.
            NetMsg msg = await mgr.RequestAsync(
                1, // 注册
                new RegisterReq { username = user, password = pwd, inviteCode = code, version = "0.1", deviceId = SystemInfo.deviceUniqueIdentifier },
                8000);

            if (msg.code == 0)
            {
                // 清空邀请码输入框（避免下次无意带入）
                if (inviteInput != null) inviteInput.text = "";
                // Account and password fields are left filled so the user can press login straight
                // away.
                SetRegViewActive(false);
                ShowTip("注册成功！账号密码已保留，直接点【登录】进入", false);
            }
            else if (msg.code == 1004) // 邀请码无效
            {
                ShowTip("邀请码无效（可留空不填），请重新输入或清空", true);
                if (inviteInput != null) inviteInput.text = "";
            }
            else
            {
                // Any other nonzero code shows the server's own text unchanged.
                ShowTip(msg.msg, true);
            }
        }
        catch (System.Exception e)
        {
            ShowTip("注册异常：" + e.Message, true);
        }
        finally
        {
            _busy = false;
        }
    }

    /// <summary>登录提交：连接 -> 请求登录 -> 进入「选服」</summary>
    public async void OnLoginClick()
    {
        if (_busy) return;

        string user = accountInput != null ? accountInput.text.Trim() : "";
        string pwd = passwordInput != null ? passwordInput.text : "";

        // Same length limits as registration: at least 3 chars for the account, 6 for the
        // password.
        if (user.Length < 3) { ShowTip("请输入账号", true); return; }
        if (pwd.Length < 6) { ShowTip("请输入密码", true); return; }

        _busy = true;
        ShowTip("登录中...", false);

        try
        {
            NetManager mgr = NetManager.Instance;
            if (mgr == null) { ShowTip("网络服务未初始化", true); return; }

            bool ok = await mgr.EnsureConnectedAsync();
            if (!ok) { ShowTip("连接服务器失败：请确认服务器已启动", true); return; }

            NetMsg msg = await mgr.RequestAsync(
                2, // 登录
                new LoginReq { username = user, password = pwd, version = "0.1" },
                8000);

            // A nonzero code returns before any session, save or PlayerPrefs state is changed.
            if (msg.code != 0)
            {
                ShowTip(msg.msg, true);
                return;
            }

            // msg.data is parsed with JsonUtility; a null result or empty token counts as failure
            // and nothing is written.
            LoginResult result = JsonUtility.FromJson<LoginResult>(msg.data);
            if (result == null || string.IsNullOrEmpty(result.token))
            {
                ShowTip("服务器返回数据异常", true);
                return;
            }
            mgr.ClearKicked();   // 新的登录：上次被顶号的标记作废，之后断线照常重连

            // 写入会话，绑定本地存档
            NetSession.AccountId = result.accountId;
            NetSession.Username = result.username;
            NetSession.Token = result.token;
            // 我的邀请码/邀请数：登录返回，写入会话供「邀请码页面」直接显示
            NetSession.InviteCode = result.inviteCode;
            NetSession.InviteeCount = result.inviteeCount;
            SaveManager.BindOnlineAccount(result.accountId);

            // 记住账号（仅账号名，不保存密码）
            SaveRememberedLogin(user);

            // 新账号会话：清理上个账号残留的云同步状态
            CloudSaveManager.ResetSessionState();
            SaveManager.OnlineMode = true;

            ShowTip("登录成功！" + result.username + "，正在查询区服...", false);
            // Invoked inside the try, so an exception thrown by a subscriber ends up in the catch
            // below as a login error.
            OnLoggedIn?.Invoke(result);

            loginRoot.SetActive(false);
            ServerSelectRoot.SetActive(true);

            // 登录成功后【先自动拉一次区服列表】，不让玩家手动点刷新
            await StartServerSelectFlowAsync();
        }
        catch (System.Exception e)
        {
            ShowTip("登录异常：" + e.Message, true);
        }
        finally
        {
            _busy = false;
        }
    }

    /// <summary>
    /// 登录后的「选服」自动流程：拉区服列表 → 只有 1 个可用区、或上次进过的区仍可用时直接进；
    /// 否则把列表交给选服界面。
    ///
    /// 【注意】列表里的区不代表一定能进：能否进入要等 EnterServer 的结果。
    /// </summary>
    private async Task StartServerSelectFlowAsync()
    {
        // Declared outside the try so only the request is guarded there; parsing errors propagate
        // to OnLoginClick's catch.
        NetMsg msg;
        try
        {
            NetManager mgr = NetManager.Instance;
            // Only checks Connected and does not try to reconnect, unlike the login path.
            if (mgr == null || !mgr.Connected)
            {
                ShowTip("网络已断开，无法查询区服", true);
                return;
            }

            // Request id 5 with no body.
            msg = await mgr.RequestAsync(5, null, 6000); // 区服列表
        }
        catch (System.Exception e)
        {
            ShowTip("查询区服异常：" + e.Message, true);
            return;
        }

        // A nonzero code and an empty payload give the same message.
        if (msg.code != 0 || string.IsNullOrEmpty(msg.data))
        {
            ShowTip("获取区服列表失败，请重新登录重试", true);
            return;
        }

        ServerListResult listResult = JsonUtility.FromJson<ServerListResult>(msg.data);
        if (listResult == null || listResult.zones == null || listResult.zones.Length == 0)
        {
            ShowTip("暂无可用区服，请稍后刷新重试", true);
            return;
        }

        // 一个区 + 是正常服(status=0) → 直接进
        // 多个区 → 读上次进入的 serverId，找到对应区直接进（免去再点一次「选服」）
        int lastZone = 0;
        // If the read fails, lastZone stays 0, and 0 never matches because the search below only
        // runs for positive ids.
        try { lastZone = PlayerPrefs.GetInt(ZONE_KEY, 0); } catch { }

        ZoneInfo autoZone = null;
        // Example: one zone {id 3, status 0} is entered regardless of lastZone; zones
        // {1,0},{2,1},{3,0} with lastZone 3 enter 3, with lastZone 2 show the list, because zone
        // 2's status is not 0.
        if (listResult.zones.Length == 1 && listResult.zones[0].status == 0)
        {
            autoZone = listResult.zones[0];
        }
        else if (lastZone > 0)
        {
            for (int i = 0; i < listResult.zones.Length; i++)
            {
                if (listResult.zones[i].serverId == lastZone && listResult.zones[i].status == 0)
                { autoZone = listResult.zones[i]; break; }
            }
        }

        if (autoZone != null)
        {
            // Falls back to the id plus "区" when the name is empty, e.g. id 7 shows "7区".
            ShowTip("登录成功，正在进入 " + (string.IsNullOrEmpty(autoZone.name) ? autoZone.serverId + "区" : autoZone.name) + "…", false);
            // Entering is not confirmed here; per the summary above, whether the zone can be
            // entered depends on the later enter result.
            ServerSelectLogic.SelectZone(autoZone);
        }
        else
        {
            ShowTip("登录成功，请选择区服", false);
            // 推送给选服界面，由 ServerSelectLogic 自己渲染列表
            ServerSelectLogic.NotifyZonesReady(listResult.zones);
        }
    }

    // ================================================================
    // 区服交互：选服 → 进游戏
    // ================================================================

    private void HandleZoneEnter(int serverId, string serverName)
    {
        // Runs as a coroutine so the tip stays visible for half a second before the game flow
        // starts.
        StartCoroutine(EnterGameAfterDelay(serverId, serverName));
    }

    private static void RememberZone(int serverId)
    {
        // Failures to store are ignored; the next login then simply shows the list.
        try { PlayerPrefs.SetInt(ZONE_KEY, serverId); PlayerPrefs.Save(); } catch { }
    }

    /// <summary>
    /// 进区失败：**需要重登时清会话；一般失败只亮 Tip、面板仍可交互**。
    /// </summary>
    private async void HandleZoneEnterFailed(string msg, bool needRelogin)
    {
        if (needRelogin)
        {
            ShowTip("进入区服失败：" + msg, true);

            // 重置会话，让玩家重新登录（避免 token/账号状态脏读）
            NetSession.Reset();
            SaveManager.OnlineMode = false;
            // 保持连接可用
            NetManager retryMgr = NetManager.Instance;
            // Reconnects only if the link dropped; the result is not checked and the method
            // returns either way.
            if (retryMgr != null && !retryMgr.Connected)
                await retryMgr.EnsureConnectedAsync();
            return;
        }

        // 一般失败：保留登录态与面板可交互性，顺手按最新快照刷新一下区服状态
        ShowTip("进入区服失败：" + msg + "\n可直接选择其他区服，无需重新登录", true);
        NetManager mgr = NetManager.Instance;
        if (mgr != null)
        {
            if (!mgr.Connected) await mgr.EnsureConnectedAsync();
            // Called whether or not EnsureConnectedAsync succeeded.
            ServerSelectLogic.RequestRefresh();
        }
    }

    /// <summary>
    /// 退出登录（选服页内）：通知服务端下线 + 清会话。
    /// </summary>
    private void HandleZoneCancel()
    {
        NetManager mgr = NetManager.Instance;
        if (mgr != null && mgr.Connected)
            mgr.Client.Send(4, null, null); // 通知服务端下线

        NetSession.Reset();
        SaveManager.OnlineMode = false;

        ShowTip("已退出登录，可重新登录其他账号", false);
    }

    private IEnumerator EnterGameAfterDelay(int serverId, string serverName)
    {
        // 写入会话（本地已选服；服务器将在 EnterGame 时校验）
        NetSession.ServerId = serverId;
        NetSession.ServerName = serverName;
        RememberZone(serverId);

        ShowTip("已选择「" + serverName + "」，正在进入游戏...", false);

        // 让用户看到提示，然后进入游戏
        yield return new WaitForSeconds(0.5f);

        EnterGameFlow();
    }

    /// <summary>重试更新成功、更新面板收起后接着进游戏。</summary>
    private IEnumerator EnterGameAfterUpdate()
    {
        // WaitUntil polls every frame until both the hotfix is ready and the update panel is
        // closed.
        yield return new WaitUntil(() => HotfixBootstrap.ReadyForOnlineGame && HotfixUpdatePanel.IsClosed);
        EnterGameFlow();
    }

    // ================================================================
    // 角色创建流程
    // ================================================================

    private async void EnterGameFlow()
    {
        // 【热更门禁】
        if (!HotfixBootstrap.ReadyForOnlineGame)
        {
            ShowTip("更新尚未完成，请重试更新后进入游戏", true);
            HotfixUpdatePanel.ShowGate();
            StartCoroutine(EnterGameAfterUpdate());
            return;
        }

        Debug.Log("[Login] EnterGameFlow 开始（进入游戏流程）");

        ShowTip("正在同步云存档...", false);
        CloudSaveManager.PullResult pull = await CloudSaveManager.PullAsync();
        Debug.Log("[Login] Pull 结束 Ok=" + pull.Ok + " Exists=" + pull.Exists + " Msg=" + pull.Message);
        if (!pull.Ok)
        {
            // 网络/服务器失败：不要静默新建（会覆盖云端）→ 提示重试
            ShowTip("云存档同步失败：" + pull.Message, true);
            return;
        }

        HideTip();
        if (pull.Exists)
        {
            // 已有角色 → 读档进游戏
            SaveManager.EnterOnlineCloud(pull.SavePlayer);
            // The cloud save is loaded into SaveManager before the scene loads.
            SceneManager.LoadScene(SceneID.Game);
        }
        else
        {
            // 新账号 → 取名 → 进游戏
            Debug.Log("[Login] 无云存档分支：查找 GetnamePanel...");
            GetnamePanel np = GetnamePanel.GetInstance();
            Debug.Log("[Login] GetnamePanel 实例=" + (np != null));
            if (np != null)
            {
                // The name panel's callback feeds CheckNameThenStart, which may reopen the panel
                // in a loop until a name is accepted.
                np.Open("main1", inputName => CheckNameThenStart(inputName));
            }
            else
            {
                ShowTip("创建角色界面未找到，请重新登录", true);
            }
        }
    }

    /// <summary>走开场流程：隐藏登录界面 → TitleManager.OnStartGame。</summary>
    private void StartGameWithName(string name)
    {
        // Each step is guarded on its own so a failure while hiding does not stop OnStartGame.
        try { HideTip(); } catch { }
        // Deactivating this object also stops its running coroutines, including a pending tip
        // auto-hide.
        try { gameObject.SetActive(false); } catch { }
        TitleManager.GetInstance().OnStartGame(name, 0);
    }

    /// <summary>
    /// 取名后先向服务端判重：重名则重开取名界面；无法判重时放行建号，不拦正常玩家。
    /// </summary>
    private bool _nameTakenConfirmed;   // 判重明确拿到「重名」后就置位：此后任何中间环节异常都【绝不】放行建号

    private async void CheckNameThenStart(string inputName)
    {
        // Reset on each call so a duplicate found for an earlier name does not block a new one.
        _nameTakenConfirmed = false;
        try
        {
            string name = (inputName ?? "").Trim();
            // Length is counted after trimming: "" or 17 chars reopens the panel, while "Kai"
            // continues.
            if (name.Length < 1 || name.Length > 16)
            { ReopenNamePanel("名字需要 1~16 个字符，请重新取名", inputName); return; }

            NetManager mgr = NetManager.Instance;
            // Without a connection the name cannot be checked, so the character is created
            // straight away.
            if (mgr == null || !mgr.Connected)
            {
                // 没网 = 判不了，绝不拦人：直接建号
                Debug.LogWarning("[Login] 取名判重：当前未连接区服 → 直接建号（进游戏后热更侧还会体检一次）");
                StartGameWithName(name);
                return;
            }

            ShowTip("正在检查名字是否可用...", false);
            // Request id 11 carrying the trimmed name.
            NetMsg resp = await mgr.RequestAsync(11, new SetDisplayNameReq { name = name }, 5000); // 设置昵称
            HideTip();

            if (resp == null)
            {
                Debug.LogWarning("[Login] 取名判重：服务端无响应 → 直接建号（不拦人）");
                StartGameWithName(name);
                return;
            }
            if (resp.code == 0)
            {
                Debug.Log("[Login] 取名判重通过：" + name);
                StartGameWithName(name);
                return;
            }
            // 1308 is the only code that blocks creation; every other outcome ends in
            // StartGameWithName.
            if (resp.code == 1308) // 名字已被占用
            {
                _nameTakenConfirmed = true;
                Debug.Log("[Login] 取名判重不过：「" + name + "」已被占用 → 要求重新取名");
                try
                {
                    ReopenNamePanel("「" + name + "」已经被别人用了，请重新取一个", name);
                }
                catch (System.Exception uiEx)
                {
                    // 名字已确认重名 → 绝不放行建号；异常完整记进日志并仍给出提示
                    Debug.LogError("[Login] 重名提示弹出失败（但**依然不放行**，请重新取名）：" + uiEx);
                    ShowTip("「" + name + "」已经被别人用了，请重新取一个", true);
                }
                return;
            }

            // 其他返回码：判不了，放行（不拦正常玩家）
            Debug.LogWarning("[Login] 取名判重返回 " + resp.code + "：" + resp.msg + " → 放行建号（不拦人）");
            // E.g. code 500 with any message is logged and the name goes through.
            StartGameWithName(name);
        }
        catch (System.Exception e)
        {
            // 先把异常记【全】，再把控制流接回去——绝不卡死取名。
            Debug.LogError("[Login] 取名判重异常（判重未完成）：" + e);
            try { HideTip(); } catch { }

            // Can only be true here if an exception escaped the 1308 branch, for instance from the
            // ShowTip in its inner catch.
            if (_nameTakenConfirmed)
            {
                // 判重已经【明确拿到重名】：绝不能放行建号——把取名界面重开给他重取。
                Debug.LogError("[Login] 判重已确认重名 → **不放行建号**（提示弹出失败也要玩家重新取名）");
                try { ShowTip("这个名字已经被别人用了，请重新取一个", true); } catch { }
                try { ReopenNamePanel("这个名字已经被别人用了，请重新取一个", (inputName ?? "").Trim()); }
                catch (System.Exception uiEx2)
                {
                    Debug.LogError("[Login] 重开取名界面也失败（玩家可点重新登录）：" + uiEx2);
                }
            }
            else
            {
                // 判不了 / 服务器侧异常 → 放行（不拦正常玩家）
                Debug.LogWarning("[Login] 判重未得出结论 → 按原意图放行建号");
                try { StartGameWithName((inputName ?? "").Trim()); } catch { }
            }
        }
    }

    /// <summary>重名（或名字不合规）就把取名界面重开给他改名，绝不放行。</summary>
    private void ReopenNamePanel(string reason, string lastName)
    {
        // The panel is looked up again on every call rather than cached.
        GetnamePanel np = GetnamePanel.GetInstance();
        if (np == null)
        {
            ShowTip(reason + "（创建角色界面未找到，请重新登录）", true);
            return;
        }
        // Reopens with the same callback, so each new attempt goes through the duplicate check
        // again.
        np.Open("main1", again => CheckNameThenStart(again));
        // 只亮 Tip 不够显眼 → 在取名面板自己的 Text 上直接提示。
        try { np.ShowTipOnPanel(reason, true); }
        catch (System.Exception ex) { Debug.LogWarning("[Login] 取名面板提示显示失败：" + ex.Message); }
        // The tip is shown on the login panel as well as on the name panel.
        try { ShowTip(reason, true); } catch { }
    }
    // ================================================================

    // ================== 组件查找 / 轻提示 ==================

    private void FindControls()
    {
        // Transform.Find looks up these names as paths below this object; inputs may sit anywhere
        // under the named child.
        if (accountInput == null) accountInput = FindInput("user");
        if (passwordInput == null) passwordInput = FindInput("password");
        // Both the invite input and its root are found under the same child name.
        if (inviteInput == null) inviteInput = FindInput("interview");

        if (inviteRoot == null)
        {
            Transform t = transform.Find("interview");
            inviteRoot = t != null ? t.gameObject : null;
        }

        if (loginBtn == null) loginBtn = FindButton("login");
        if (register1Btn == null) register1Btn = FindButton("newBtn");
        if (register2Btn == null) register2Btn = FindButton("newBtn2");
        if (backBtn == null) backBtn = FindButton("back");

        if (tipRoot == null)
        {
            Transform t = transform.Find("tip");
            tipRoot = t != null ? t.gameObject : null;
        }
        // Uses the first Text under tipRoot, including inactive ones.
        if (tip == null && tipRoot != null) tip = tipRoot.GetComponentInChildren<Text>(true);
    }

    private InputField FindInput(string parentName)
    {
        Transform t = transform.Find(parentName);
        if (t == null) return null;
        // Passing true also finds fields under inactive objects, so hidden registration widgets
        // can be wired up.
        return t.GetComponentInChildren<InputField>(true);
    }

    private Button FindButton(string name)
    {
        Transform t = transform.Find(name);
        if (t == null) return null;
        // Looks on the named object itself, not its children.
        return t.GetComponent<Button>();
    }

    private void ShowTip(string text, bool isError)
    {
        // tip 取不到也要把文字记进日志
        if (tipRoot == null || tip == null)
        {
            Debug.Log("[LoginPanel] " + text);
            return;
        }
        tip.text = text;
        // Errors use a light red (1, 0.5, 0.45); normal messages are white.
        tip.color = isError ? new Color(1f, 0.5f, 0.45f) : Color.white;
        tipRoot.SetActive(true);
        // 本物体未激活时 StartCoroutine 会抛错 → 先判断，不起自动隐藏协程
        if (!isActiveAndEnabled)
        {
            Debug.LogWarning("[Login] 提示无法显示（界面已失活，文字仍记进日志）：" + text);
            return;
        }
        // Stopping the old timer gives each new tip its full 4 seconds.
        if (_tipCo != null) StopCoroutine(_tipCo);
        try { _tipCo = StartCoroutine(HideTipLater()); }
        catch (System.Exception e)
        {
            Debug.LogWarning("[Login] 提示自动隐藏协程起不来（提示仍已显示）：" + e.Message);
            _tipCo = null;
        }
    }

    private IEnumerator HideTipLater()
    {
        yield return new WaitForSeconds(4f);
        if (tipRoot != null) tipRoot.SetActive(false);
        // Clears the handle so a later ShowTip or HideTip does not stop a finished coroutine.
        _tipCo = null;
    }

    private void HideTip()
    {
        // Cancels the pending timer as well, so a later ShowTip starts from a clean state.
        if (_tipCo != null) StopCoroutine(_tipCo);
        _tipCo = null;
        if (tipRoot != null) tipRoot.SetActive(false);
    }
}

// 旧版登录数据结构
[System.Serializable]
public class LoginRequest
{
    /// <summary>
    /// Public fields on a Serializable class are what JsonUtility reads and writes.
    /// </summary>
    public string username;
    public string password;
    public string version;
    /// <summary>
    /// Copies the three arguments into the fields.
    /// </summary>
    public LoginRequest(string username, string password, string version)
    {
        this.username = username;
        this.password = password;
        this.version = version;
    }
}

[System.Serializable]
public class LoginResponse
{
    /// <summary>
    /// success and message carry the outcome; token is filled only when the server sends one.
    /// </summary>
    public bool success;
    public string token;
    public string message;
    /// <summary>
    /// JsonUtility can fill a List of a Serializable class such as SaveInfo.
    /// </summary>
    public System.Collections.Generic.List<SaveInfo> saveInfos;
}

[System.Serializable]
public class SaveInfo
{
    public string name;
    /// <summary>
    /// level is stored as text, not a number.
    /// </summary>
    public string level;
}
