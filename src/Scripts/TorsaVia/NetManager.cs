/*
 * Keeps one network manager alive across scenes. It owns the NetClient, connects to the account
 * server or a zone, sends heartbeats, and recovers after the connection drops. Client disconnects
 * reach HandleOnDisconnected, which either gives up or starts ReconnectLoop; that loop reconnects
 * to the stored zone address and replays the resume token. Server pushes are routed by op code to
 * feature handlers, and kick pushes drive a notice-then-return-to-login sequence. Returning to the
 * foreground triggers a two-try heartbeat probe, a separate 10-second loop ticks autosave and
 * display-name reporting, and NetBoot creates the manager if none exists.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;

namespace TorsaVia
{
    public class NetManager : MonoBehaviour
    {
        /// <summary>
        /// Set by the first Awake. Later copies destroy themselves, and OnDestroy clears this only
        /// while it still points at the instance being destroyed.
        /// </summary>
        public static NetManager Instance { get; private set; }

        public NetClient Client { get; private set; }
        public bool Connected => Client != null && Client.Connected;
        /// <summary>
        /// Host that the last successful connect actually used, which can differ from the requested
        /// host after fallback. It is null while connecting or after a failed connect.
        /// </summary>
        public string ConnectedHost { get; private set; }

        /// <summary>
        /// Starts from ServerConfig. EnsureConnectedAsync reloads both values when the address
        /// config is active, and a successful account-server connect overwrites ServerHost with the
        /// host that worked.
        /// </summary>
        public string ServerHost = ServerConfig.ServerHost;
        public int ServerPort = ServerConfig.ServerPort;
        private const string LabelAuthServer = "账号服";

        /// <summary>
        /// Label of the current link, cleared at the start of every connect and on return to login;
        /// EnsureConnectedAsync reuses the link only when this equals LabelAuthServer.
        /// </summary>
        private string _connectedLabel;

        public event Action<bool> OnConnectionChanged;
        public event Action<string> OnServerPushMsg;
        public event Action<string> OnLog;

        private Coroutine _heartbeat;
        /// <summary>
        /// Last name the server accepted. EnsureDisplayNameReported sends nothing while the current
        /// name equals it.
        /// </summary>
        private string _reportedName = "";

        public event Action<bool> OnReconnecting;
        public event Action OnReconnected;
        public event Action<string> OnReconnectFailed;
        public event Action<string> OnKicked;
        /// <summary>
        /// _kicked blocks auto-reconnect in HandleOnDisconnected, and _kickedHandled limits
        /// HandleKicked's notice flow to one run per kick.
        /// </summary>
        private volatile bool _reconnecting;
        private volatile bool _kicked;
        private bool _kickedHandled;
        public bool IsReconnecting => _reconnecting;
        internal void MarkKicked() { _kicked = true; }

        /// <summary>
        /// Resets every kick flag, including the client's own, so a later disconnect can reconnect
        /// again; without this a past kick keeps blocking reconnects.
        /// </summary>
        internal void ClearKicked()
        {
            _kicked = false;
            _kickedHandled = false;
            if (Client != null) Client.KickedByServer = false;
        }

        private void Awake()
        {
            // A second manager, for example one created by a scene copy, removes itself so the
            // static Instance stays unique.
            if (Instance != null && Instance != this)
            {
                Destroy(gameObject); return;
            }
            Instance = this;
            DontDestroyOnLoad(gameObject);
            // Each feature component is added only when it is missing, so the object never carries
            // duplicates.
            if (gameObject.GetComponent<SameScreenAgent>() == null) gameObject.AddComponent<SameScreenAgent>();
            if (gameObject.GetComponent<HotfixBootstrap>() == null) gameObject.AddComponent<HotfixBootstrap>();
            if (gameObject.GetComponent<AssetBootstrapper>() == null) gameObject.AddComponent<AssetBootstrapper>();
            if (gameObject.GetComponent<HotfixUpdatePanel>() == null) gameObject.AddComponent<HotfixUpdatePanel>();
            if (gameObject.GetComponent<EconomyAuthorityClient>() == null) gameObject.AddComponent<EconomyAuthorityClient>();
            if (gameObject.GetComponent<EquipmentOperationReporter>() == null) gameObject.AddComponent<EquipmentOperationReporter>();
            Client = new NetClient();
            // These handlers are detached in OnDestroy; the client is created once per manager.
            Client.OnServerPush += HandleServerPush;
            Client.OnDisconnected += HandleOnDisconnected;
            if (gameObject.GetComponent<TorsaVia.WorldBoss.WorldBossFeature>() == null) gameObject.AddComponent<TorsaVia.WorldBoss.WorldBossFeature>();
            if (gameObject.GetComponent<BattleSettlementRecovery>() == null) gameObject.AddComponent<BattleSettlementRecovery>();
            StartCoroutine(AutoSaveTickLoop());
        }

        private void OnApplicationPause(bool paused)
        {
            if (paused)
            {
                // The flush runs before anything else so a save is attempted even if the app is
                // killed while in the background; its errors are logged and not rethrown.
                try { AutoSaveController.FlushOnPause(); }
                catch (Exception e) { Debug.LogWarning("[AutoSave] 后台检查点保存失败：" + e.Message); }
                // Stored so HandleResume can report how long the app was away.
                _pausedAtRealtime = Time.realtimeSinceStartup;
                Trace("PAUSE 进入后台");
                Log("App 切到后台（暂停，心跳会停）");
            }
            else
            {
                Trace("RESUME 回到前台");
                HandleResume("OnApplicationPause");
            }
        }

        private static string TracePath
        { get { return System.IO.Path.Combine(Application.persistentDataPath, "hunter_trace.txt"); } }

        /// <summary>
        /// Appends a timestamped line to the trace file. On the first call of a run it logs the
        /// tail of the previous run's file and then deletes it, so each file holds one run. All
        /// file errors are swallowed, so tracing never throws.
        /// </summary>
        internal static void Trace(string msg)
        {
            try
            {
                if (!_traceChecked)
                {
                    _traceChecked = true;
                    try
                    {
                        if (System.IO.File.Exists(TracePath))
                        {
                            string prev = System.IO.File.ReadAllText(TracePath);
                            if (!string.IsNullOrEmpty(prev))
                            {
                                string[] lines = prev.Trim().Split('\n');
                                // Shows at most the last six lines: with 10 lines, from is 4 and
                                // indices 4 to 9 are printed; with 3 lines, Max keeps from at 0.
                                int from = Mathf.Max(0, lines.Length - 6);
                                var sb = new System.Text.StringBuilder();
                                sb.Append("[Trace] 上次运行尾部记录（若最后一行是 PAUSE 且无 RESUME = 后台崩溃）：");
                                for (int i = from; i < lines.Length; i++) sb.Append("\n    ").Append(lines[i].Trim());
                                Debug.Log(sb.ToString());
                            }
                            System.IO.File.Delete(TracePath);
                        }
                    }
                    catch { }
                }
                System.IO.File.AppendAllText(TracePath, DateTime.Now.ToString("MM-dd HH:mm:ss") + "  " + msg + "\n");
            }
            catch { }
        }

        /// <summary>
        /// Static, so the previous-run check happens once per process and not once per manager.
        /// </summary>
        private static bool _traceChecked;

        private void OnApplicationFocus(bool hasFocus)
        {
            // Focus and unpause can both fire on the same return; HandleResume's one-second gate
            // lets only the first through.
            if (hasFocus) HandleResume("OnApplicationFocus");
        }

        private float _pausedAtRealtime;
        private float _lastResumeCheck;
        private bool _resumeChecking;

        private void HandleResume(string from)
        {
            // A destroyed Unity object compares equal to null, so late callbacks on a dead manager
            // stop here.
            if (this == null) return;
            float awayFor = Time.realtimeSinceStartup - _pausedAtRealtime;
            // Calls within one second of realtime of the last check are dropped before logging; a
            // probe that is already running also blocks a new one.
            if (Time.realtimeSinceStartup - _lastResumeCheck < 1f) return;
            _lastResumeCheck = Time.realtimeSinceStartup;
            Log(string.Format("{0}：回到前台（后台待了 {1:F1} 秒）→ 检查连接", from, awayFor));
            if (_resumeChecking) return;
            StartCoroutine(ResumeHealthCheckRoutine());
        }

        /// <summary>
        /// A link that is already down goes straight to HandleOnDisconnected. Otherwise it sends up
        /// to two priority heartbeats with 6 seconds each: a code-0 reply keeps the link and
        /// resumes the economy client, and two failures make it ask the client to abort the
        /// connection.
        /// </summary>
        private IEnumerator ResumeHealthCheckRoutine()
        {
            _resumeChecking = true;
            try
            {
                if (Client == null || !Client.Connected)
                {
                    Log("回前台：连接已断开 → 交给自动重连");
                    HandleOnDisconnected();
                    yield break;
                }
                NetMsg alive = null;
                for (int attempt = 0; attempt < 2; attempt++)
                {
                    alive = null;
                    Task<NetMsg> t = SafeHeartbeat(6000);
                    while (t != null && !t.IsCompleted) yield return null;
                    // A faulted task is swallowed and leaves alive null, which counts as no
                    // response.
                    if (t != null) { try { alive = t.Result; } catch { } }
                    if (alive != null && alive.code == 0) break;
                    Log("回前台：探活第 " + (attempt + 1) + " 次无响应（再试一次，不急着断线）");
                }
                if (alive != null && alive.code == 0)
                {
                    Log("回前台：连接正常（心跳 OK）");
                    EconomyAuthorityClient.Resume();
                    yield break;
                }
                Log("回前台：探活两次都无响应 → 判定连接已死，作废连接并自动重连");
                try { Client.AbortDeadConnection(); }
                catch (System.Exception ex) { Log("作废连接失败：" + ex.Message); }
            }
            finally
            {
                // Runs even when the coroutine exits through yield break or is stopped, so a later
                // resume can start a new probe.
                _resumeChecking = false;
            }
        }

        /// <summary>
        /// A synchronous throw while starting the request becomes a logged null, which the probe
        /// treats as no response.
        /// </summary>
        private Task<NetMsg> SafeHeartbeat(int timeoutMs)
        {
            try { return RequestAsync(3, null, timeoutMs, true); }
            catch (System.Exception e) { Log("探活心跳发起失败：" + e.Message); return null; }
        }

        /// <summary>
        /// Decides whether a drop should reconnect. Checks run in order and the first match wins:
        /// manual close, earlier kick, server kick flag (runs the kick flow), offline mode, no zone
        /// id, and a missing resume token (resets the session and returns to login). Only after all
        /// of them pass, and while no loop runs, does ReconnectLoop start.
        /// </summary>
        private void HandleOnDisconnected()
        {
            if (this == null) return;
            // The heartbeat stops first so its loop does not keep running on a dead link.
            StopHeartbeat();
            Log("与服务器断开连接");
            OnConnectionChanged?.Invoke(false);
            if (Client != null && Client.IsManualClose) { Log("不重连：我方主动断开（登出/切服）"); return; }
            if (_kicked) { Log("不重连：已被顶号（重连也会被踢）"); return; }
            if (Client != null && Client.KickedByServer) { HandleKicked(null); return; }
            if (!SaveManager.OnlineMode) { Log("不重连：当前不在联机游戏中（OnlineMode=false）　※ 编辑器里发生「热重编译/域重载」后这个状态会被清空，属编辑器特有现象；真机不会"); return; }
            if (NetSession.ServerId <= 0) { Log("不重连：没有区服 ID（本局没进过区）"); return; }
            if (string.IsNullOrEmpty(NetSession.ResumeToken))
            {
                Log("没有恢复令牌，无法自动重连 → 回登录界面重新登录");
                NetSession.Reset();
                SaveManager.OnlineMode = false;
                HotfixBridge.Tip("与服务器失去连接，请重新登录");
                try { ReturnToLoginFromKick(); }
                catch (Exception e) { Log("回登录界面失败：" + e.Message); }
                return;
            }
            if (_reconnecting) return;
            StartCoroutine(ReconnectLoop());
        }

        /// <summary>
        /// Retries the zone connect and session resume for up to 150 seconds of realtime. Each
        /// attempt reconnects and then sends the resume token. Code 0 ends in success, code 1203
        /// stops retrying at once, and anything else retries. Leaving the loop by either the
        /// deadline or that break resets the session, clears online mode and returns to login.
        /// </summary>
        private IEnumerator ReconnectLoop()
        {
            _reconnecting = true;
            OnReconnecting?.Invoke(true);
            Log("网络断开，开始自动重连…");
            try { HotfixBridge.Tip("网络断开，正在重连…"); } catch { }

            // Attempts 1 to 9 wait 0, 1, 1, 2, 2, 3, 3, 4 and 5 seconds; the last entry repeats
            // for every later attempt.
            int[] backoff = new int[] { 0, 1, 1, 2, 2, 3, 3, 4, 5 };
            float deadline = Time.realtimeSinceStartup + 150f;
            // An empty zone host falls back to ServerHost, but the port always comes from the
            // session.
            string host = string.IsNullOrEmpty(NetSession.ZoneHost) ? ServerHost : NetSession.ZoneHost;
            int port = NetSession.ZonePort;
            int attempt = 0;

            while (Time.realtimeSinceStartup < deadline)
            {
                // attempt is incremented here, so the failure logs below show a 1-based count.
                int wait = backoff[Mathf.Min(attempt++, backoff.Length - 1)];
                if (wait > 0) yield return new WaitForSeconds(wait);
                // Ends quietly if the manager or client is gone, clearing the flag so a later drop
                // can start a new loop.
                if (Client == null || this == null) { _reconnecting = false; yield break; }

                bool connected = false;
                var connectTask = ConnectToAsync(host, port, "区服(重连)");
                while (!connectTask.IsCompleted) yield return null;
                try { connected = connectTask.Result; } catch { connected = false; }
                if (!connected) { Log("重连第 " + attempt + " 次失败（连不上 " + host + ":" + port + "）"); continue; }

                var resumeTask = RequestAsync(33,
                    new ResumeZoneReq { resumeToken = NetSession.ResumeToken }, 6000);
                while (!resumeTask.IsCompleted) yield return null;
                NetMsg resp = null;
                try { resp = resumeTask.Result; } catch { resp = null; }

                if (resp != null && resp.code == 0)
                {
                    Log("重连成功，已恢复会话（区服 " + NetSession.ServerId + "）");
                    // Feature clients are told about the resumed session before OnReconnected
                    // subscribers run.
                    SameScreenAgent.OnReconnected();
                    TeamBattleClient.OnReconnected();
                    _reconnecting = false;
                    OnReconnecting?.Invoke(false);
                    try { HotfixBridge.Tip("已重新连接"); } catch { }
                    OnReconnected?.Invoke();
                    yield break;
                }
                if (resp != null && resp.code == 1203)
                {
                    Log("恢复令牌已过期，需重新登录：" + resp.msg);
                    break;
                }
                Log("重连握手失败：" + (resp == null ? "无响应" : resp.msg));
            }

            _reconnecting = false;
            OnReconnecting?.Invoke(false);
            Log("自动重连失败（已重试 " + attempt + " 次），请重新登录");
            NetSession.Reset();
            SaveManager.OnlineMode = false;
            OnReconnectFailed?.Invoke("与服务器失去连接，请重新登录");
            HotfixBridge.Tip("与服务器失去连接，请重新登录");
            try { ReturnToLoginFromKick(); }
            catch (Exception e) { Log("回登录界面失败：" + e.Message); }
        }

        /// <summary>
        /// Routes pushes by op code. Op 9152 forwards only pushes with code 0. Any op without its
        /// own branch is relayed to HotfixBootstrap, and op 9403 is first noted by
        /// TeamBattleClient.
        /// </summary>
        private void HandleServerPush(NetMsg msg)
        {
            if (msg.op == 9001)
            {
                Log("被服务器踢下线：" + msg.msg);
                HandleKicked(msg.msg);
            }
            else if (msg.op == 9152)
            {
                if (msg.code == 0) EquipmentDevourParty.Accept(msg.data);
            }
            else if (msg.op == 9423)
            {
                EconomyAuthorityClient.Push(msg.data);
            }
            else if (msg.op == 9100)
            {
                ChatLogic.HandlePush(msg);
            }
            else if (msg.op == 9200)
            {
                SameScreenAgent.HandleScenePush(msg);
            }
            else
            {
                if (msg.op == 9403)
                    TeamBattleClient.NoteInboundEnvelope(msg.data);
                HotfixBootstrap.RelayPush(msg.op, msg.data);
            }
        }

        /// <summary>
        /// Marks the kick every time but runs the rest once until ClearKicked. It resets the
        /// session and online mode, raises both events, then asks the hotfix layer for the notice
        /// UI. It falls back to the built-in dialog when that request returns false or throws.
        /// </summary>
        private void HandleKicked(string reason)
        {
            MarkKicked();
            if (_kickedHandled) return;
            _kickedHandled = true;
            // The disconnect path passes null, so a default reason text is used.
            if (string.IsNullOrEmpty(reason)) reason = "账号已在其他设备登录，你被顶下线了";
            Log("被顶下线：" + reason);
            NetSession.Reset();
            SaveManager.OnlineMode = false;
            OnServerPushMsg?.Invoke(reason);
            // Subscriber exceptions are swallowed here so the notice still appears;
            // OnServerPushMsg has no such guard.
            try { OnKicked?.Invoke(reason); } catch { }

            bool asked = false;
            try
            {
                asked = HotfixBridge.RequestUi("kick",
                        "{\"reason\":" + HotfixBridge.JsonEscape(reason) + "}");
            }
            catch (Exception e) { Log("请求热更提示框失败：" + e.Message); }

            if (asked) StartCoroutine(KickUiWatchdogRoutine(reason));
            else ShowBuiltinKickDialog(reason);
        }

        /// <summary>
        /// Gives the hotfix layer 6 seconds of unscaled time to take the request. If it has not
        /// taken it and no return to login has begun, the request is cleared and the built-in
        /// dialog is shown.
        /// </summary>
        private IEnumerator KickUiWatchdogRoutine(string reason)
        {
            float deadline = Time.unscaledTime + 6f;
            while (Time.unscaledTime < deadline)
            {
                if (HotfixBridge.UiRequestTaken || _returningToLogin) yield break;
                yield return null;
            }
            Log("热更层未接手顶号提示（6 秒）→ 用内置提示框兜底");
            try { HotfixBridge.ClearUiRequest(); } catch { }
            ShowBuiltinKickDialog(reason);
        }

        private void ShowBuiltinKickDialog(string reason)
        {
            // Confirming the dialog returns to login; if the dialog cannot be shown, the return
            // happens at once.
            try { KickNoticeDialog.Show(reason, () => ReturnToLoginFromKick()); }
            catch (Exception e)
            {
                Log("弹提示框失败（直接回登录界面）：" + e.Message);
                ReturnToLoginFromKick();
            }
        }

        /// <summary>
        /// Static guard against repeated returns: it is set on the first call and cleared after
        /// BackToLoginRoutine's 0.1-second wait. The kick watchdog also reads it.
        /// </summary>
        private static bool _returningToLogin;

        public static void ReturnToLoginFromKick()
        {
            if (_returningToLogin) return;
            _returningToLogin = true;
            KickNoticeDialog.Close();
            if (Instance != null) Instance.StartCoroutine(Instance.BackToLoginRoutine());
        }

        /// <summary>
        /// Clears the guard after the short wait, closes any leftover link, then loads the title
        /// scene.
        /// </summary>
        private IEnumerator BackToLoginRoutine()
        {
            yield return new WaitForSeconds(0.1f);
            _returningToLogin = false;
            CloseConnectionForLogin();
            try { UnityEngine.SceneManagement.SceneManager.LoadScene(SceneID.Title); }
            catch (Exception e) { Log("回登录界面失败：" + e.Message); }
        }

        private void CloseConnectionForLogin()
        {
            // The label is cleared first so EnsureConnectedAsync cannot reuse the old link even if
            // the close below throws.
            _connectedLabel = null;
            try
            {
                if (Client != null && Client.Connected)
                {
                    StopHeartbeat();
                    Client.ForceClose();
                    OnConnectionChanged?.Invoke(false);
                    Log("回登录界面：已断开残留连接（避免下次登录被发到区服）");
                }
            }
            catch (Exception e) { Log("回登录界面时断开连接失败：" + e.Message); }
        }

        /// <summary>
        /// Reuses the link only when it is to the account server. Otherwise it waits for the
        /// address config, refreshes host and port when that config is active, and connects.
        /// ConnectToAsync drops any zone link first.
        /// </summary>
        public async Task<bool> EnsureConnectedAsync()
        {
            if (Connected && _connectedLabel == LabelAuthServer) return true;
            await ServerAddressConfig.EnsureReadyAsync(this);
            if (ServerAddressConfig.Active)
            {
                ServerHost = ServerConfig.ServerHost;
                ServerPort = ServerConfig.ServerPort;
            }
            return await ConnectToAsync(ServerHost, ServerPort, LabelAuthServer);
        }

        public async Task<bool> ConnectToZoneAsync(string host, int port)
        {
            return await ConnectToAsync(host, port, "区服");
        }

        /// <summary>
        /// Closes any current link first, so the manager holds at most one. A null or empty host
        /// from the fallback connect means failure. On success it records the host and label,
        /// starts the heartbeat and raises OnConnectionChanged(true).
        /// </summary>
        private async Task<bool> ConnectToAsync(string host, int port, string label)
        {
            if (Connected)
            {
                StopHeartbeat();
                await Client.DisconnectAsync();
                OnConnectionChanged?.Invoke(false);
            }
            _connectedLabel = null;
            ConnectedHost = null;
            host = ServerConfig.PreferredPublicHost(host);
            Log($"正在连接{label} {host}:{port} ...");
            string usedHost = await ServerConfig.ConnectWithFallbackAsync(host, port, Client.ConnectAsync);
            bool ok = !string.IsNullOrEmpty(usedHost);
            Log(ok ? "已连接" + label : "连接" + label + "失败（请确认服务器已启动、地址正确）");
            if (ok)
            {
                ConnectedHost = usedHost;
                // Only an account-server connect rewrites ServerHost, so later account connects go
                // straight to the host that worked.
                if (label == LabelAuthServer)
                    ServerHost = usedHost;
                _connectedLabel = label;
                StartHeartbeat();
                OnConnectionChanged?.Invoke(true);
            }
            return ok;
        }

        public async Task<NetMsg> RequestAsync(int op, object payload, int timeoutMs = 8000)
        {
            return await RequestAsync(op, payload, timeoutMs, false);
        }

        /// <summary>
        /// Without a connection it returns code -1 without sending. Otherwise it registers a
        /// completion callback with the client and races it against a delay. On timeout it cancels
        /// the pending ticket to free its slot and returns code -1, so callers check code and do
        /// not catch exceptions.
        /// </summary>
        public async Task<NetMsg> RequestAsync(int op, object payload, int timeoutMs, bool priority)
        {
            if (!Connected) return new NetMsg { op = op, code = -1, msg = "未连接服务器" };
            var tcs = new TaskCompletionSource<NetMsg>();
            long ticket = Client.SendTracked(op, payload, msg =>
            {
                // TrySetResult lets a reply that arrives after the timeout, or a second callback,
                // pass without throwing.
                tcs.TrySetResult(msg);
            }, priority);
            var timeout = Task.Delay(timeoutMs);
            var done = await Task.WhenAny(tcs.Task, timeout);
            if (done != tcs.Task)
            {
                bool released = Client.CancelPending(ticket, "请求超时");
                Debug.LogWarning("[Net] 请求超时 op=" + op + "（释放在途槽位=" + released + "）");
                return new NetMsg { op = op, code = -1, msg = "请求超时，请检查网络后重试" };
            }
            return await tcs.Task;
        }

        public void Log(string text)
        {
            Debug.Log("[Net] " + text);
            OnLog?.Invoke(text);
        }

        private void StartHeartbeat()
        {
            // Stopping first keeps at most one heartbeat loop running.
            StopHeartbeat();
            _heartbeat = StartCoroutine(HeartbeatLoop());
        }

        private void StopHeartbeat()
        {
            if (_heartbeat != null)
            {
                StopCoroutine(_heartbeat);
                _heartbeat = null;
            }
        }

        /// <summary>
        /// Every 10 seconds it ticks autosave and display-name reporting; exceptions thrown
        /// synchronously are logged so the loop keeps going.
        /// </summary>
        private IEnumerator AutoSaveTickLoop()
        {
            while (true)
            {
                yield return new WaitForSeconds(10f);
                try
                {
                    AutoSaveController.Tick();
                    EnsureDisplayNameReported();
                }
                catch (Exception ex) { Debug.LogWarning("[AutoSave] " + ex.Message); }
            }
        }

        /// <summary>
        /// Reports the player's name once it changes, preferring the local "main1" name and falling
        /// back to the account username. If the server replies with a different name, that name is
        /// written into the save and saved, and it becomes the reported name so the next tick does
        /// not resend.
        /// </summary>
        private async void EnsureDisplayNameReported()
        {
            if (!SaveManager.OnlineMode) return;
            if (NetSession.ServerId <= 0) return;
            if (!Connected) return;
            var sp = SaveManager.GetSavePlayer();
            if (sp == null) return;

            string name = null;
            if (sp.nameDic != null && sp.nameDic.TryGetValue("main1", out string localGameName) && !string.IsNullOrEmpty(localGameName))
                name = localGameName;
            if (string.IsNullOrEmpty(name)) name = NetSession.Username;
            if (name == _reportedName) return;

            var resp = await RequestAsync(11, new SetDisplayNameReq { name = name }, 5000);
            if (resp.code == 0)
            {
                _reportedName = name;
                Log("已上报显示名: " + name);
                try
                {
                    var adopt = JsonUtility.FromJson<SetDisplayNameResult>(resp.data);
                    if (adopt != null && !string.IsNullOrEmpty(adopt.name) && adopt.name != name)
                    {
                        var spNow = SaveManager.GetSavePlayer();
                        if (spNow != null)
                        {
                            if (spNow.nameDic == null) spNow.nameDic = new Dictionary<string, string>();
                            spNow.nameDic["main1"] = adopt.name;
                            SaveManager.Save();
                            _reportedName = adopt.name;
                            Log("服务端权威角色名与本机不同 → 本机已对齐为: " + adopt.name + "（原 " + name + "）");
                        }
                    }
                }
                catch (Exception ex) { Log("采纳服务端角色名失败（忽略）：" + ex.Message); }
            }
            else Debug.LogWarning("[Net] 显示名上报失败: " + resp.msg);
        }

        private void OnApplicationQuit()
        {
            // Each step has its own try, so a failed flush still lets the synchronous logout go
            // out.
            try { AutoSaveController.FlushOnQuit(); } catch { }

            try { if (Client != null) Client.SendLogoutSync(); } catch { }
        }

        /// <summary>
        /// While connected, it sends a heartbeat every 10 seconds through the realtime path with no
        /// callback, and every sixth beat, about every 60 seconds, tries a cloud save push.
        /// Connected is checked again after the wait because the link may drop during it, and the
        /// loop ends once it does.
        /// </summary>
        private IEnumerator HeartbeatLoop()
        {
            int tick = 0;
            while (Connected)
            {
                yield return new WaitForSeconds(10);
                if (Connected)
                {
                    tick++;
                    Client.SendRealtime(3, new HeartbeatReq
                    {
                        clientTime = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()
                    }, null);
                    if (tick % 6 == 0) CloudSaveManager.TryAutoPushAsync();
                }
            }
        }

        private void OnDestroy()
        {
            if (Client != null)
            {
                Client.OnDisconnected -= HandleOnDisconnected;
                Client.OnServerPush -= HandleServerPush;
            }
            // Only the live instance clears the static, so a destroyed duplicate leaves it intact.
            if (Instance == this) Instance = null;
        }
    }

    /// <summary>
    /// After the first scene loads it creates the manager unless one exists; Awake then keeps it
    /// across scene loads.
    /// </summary>
    public static class NetBoot
    {
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        private static void Boot()
        {
            if (NetManager.Instance != null) return;
            var go = new GameObject("TorsaViaManager");
            go.AddComponent<NetManager>();
        }
    }
}
