/*
 * Full-screen overlay that hides the scene during startup and tracks two separate results: the
 * hotfix code check and the asset update. ShowGate reads their live state once. After that,
 * HotfixBootstrap and AssetService events set the done flags, and TryFinishCheck picks Done or
 * Failed only after both have reported. Static properties expose settled, success, closed and
 * byte-count state for HotfixStartupGate to poll. Update animates the bar while checking and hides
 * the root when an auto-close time arrives. Retry resets the flags and restarts whichever side is
 * not yet satisfied.
 */
namespace TorsaVia
{
    using System;
    using TMPro;
    using UnityEngine;
    using UnityEngine.UI;

    /// <summary>
    /// 启动阶段更新面板：显示检查进度 / 更新进度 / 状态文本。
    ///
    /// 两种模式：
    ///   1) 有更新（热更 DLL 变化或资源有补丁包可下载）：
    ///      显示状态 + 进度条；失败时显示"重试"按钮。
    ///   2) 已是最新版本：
    ///      显示状态文本（"当前已是最新版本"等），短暂停留后自动消失。
    ///
    /// 门控（ShowGate 期间）若资源下载有进展，HotfixStartupGate 会重置超时计时，
    /// 下载完成前不放行登录。
    /// </summary>
    public class HotfixUpdatePanel : MonoBehaviour
    {
        /// <summary>
        /// Assigned in Awake. The static accessors treat a null instance as not settled, not
        /// succeeded, zero bytes and closed.
        /// </summary>
        public static HotfixUpdatePanel Instance { get; private set; }

        /// <summary>热更检查和资源检查都结束（无论成功失败）。</summary>
        public static bool IsSettled => Instance != null && Instance._hotfixDone && Instance._resDone;
        /// <summary>启动检查完整成功；失败/超时不能被误判为通过。</summary>
        public static bool GateSucceeded => Instance != null && Instance._resHealthy && HotfixBootstrap.ReadyForOnlineGame;
        /// <summary>本次已增量落盘的资源字节数；下载过程中暂停登录超时计时。</summary>
        public static long DownloadedBytes => Instance == null ? 0L : Instance._curBytes;

        /// <summary>
        /// Counts as closed when the instance or its root is missing, so the gate loop can still
        /// exit if the panel was never built.
        /// </summary>
        public static bool IsClosed => Instance == null || Instance._root == null || !Instance._root.activeSelf;

        private Stage _stage = Stage.Checking;
        private bool _hotfixDone;
        private bool _resDone;
        private bool _hadWork;          // 这次有没有实际下载动作（热更或资源）
        private bool _resHealthy;       // 资源必须是"无错且仍 Ready"；初始 ready 只是尚未检查完成
        private float _progress;
        /// <summary>
        /// Unscaled time at which Update hides the root. Any value of zero or below means no close
        /// is pending.
        /// </summary>
        private float _autoCloseAt = -1f;
        private long _curBytes;         // 当前下载进度（字节）
        private long _totalBytes;       // 总大小（字节）
        private string _hotfixNote;

        /// <summary>
        /// The panel root; its active flag is what IsClosed reports and what auto-close and
        /// HideGate switch off.
        /// </summary>
        private GameObject _root;
        private TextMeshProUGUI _title, _state, _detail;
        private RectTransform _barFill;
        private Button _retry;
        private GameObject _barGo;

        /// <summary>
        /// Static, so the first successful lookup in FontAssetRef is shared by every label.
        /// </summary>
        private static TMP_FontAsset _fontAsset;

        /// <summary>进入"门控"模式：启动后立即显示，检查/重试结束之前不消失。</summary>
        public static void ShowGate()
        {
            // Returns early before Start has run BuildUI, because _root is only created there.
            if (Instance == null || Instance._root == null) return;
            Instance._root.SetActive(true);
            Instance.BeginGate();
        }

        /// <summary>
        /// Chooses one of three starting states from the live flags. Both sides finished and
        /// online-ready gives Done with a 0.4s auto-close. Hotfix finished but not ready gives
        /// Failed with the retry button. Anything else gives Checking with the animated bar.
        /// </summary>
        private void BeginGate()
        {
            // 先读真实状态，防止"门控显示时各子检查都已在本会话判完"的顺序问题导致误判成功
            _hotfixDone = HotfixBootstrap.CheckFinished;
            _resDone = HunterRes.AssetService.Ready;
            // HunterRes 在远程校验前可能短暂为 Ready；这只是初始值，不代表启动链已完成。
            if (HunterRes.AssetService.Ready)
                _resHealthy = true;
            if (_hotfixDone && _resDone && HotfixBootstrap.ReadyForOnlineGame)
            {
                _stage = Stage.Done;
                _hadWork = false;
                SetBarVisible(false);
                _progress = 1f;
                RefreshBar();
                SetState(HunterRes.AssetService.Ready ? "当前已是最新版本" : "更新完成", "即将进入游戏");
                _autoCloseAt = Time.unscaledTime + 0.4f;
                return;
            }
            // 热更已检查过但失败/超时：必须明确显示，不能永远停在"正在检查更新…"
            if (_hotfixDone && !HotfixBootstrap.ReadyForOnlineGame)
            {
                _stage = Stage.Failed;
                // Cleared so a Failed panel stays up until the player retries or the gate hides
                // it.
                _autoCloseAt = -1;
                SetBarVisible(false);
                SetState("更新未完成", "请检查网络后重试");
                ShowRetry(true);
                return;
            }
            _stage = Stage.Checking;
            _hadWork = false;
            _curBytes = 0;
            _totalBytes = 0;
            SetBarVisible(true);
            // A positive _rearrange arms the sweeping bar in Update.
            _rearrange = Time.unscaledTime;
            SetState("正在检查更新...", "请稍候，正在连接更新服务器");
        }

        /// <summary>外部放行（门控超时后不锁死玩家）。</summary>
        public static void HideGate(bool force)
        {
            if (Instance == null || Instance._root == null) return;
            // Without force, only a panel still in Checking or Working is hidden.
            if (!force && Instance._stage != Stage.Checking && Instance._stage != Stage.Working) return;
            Instance._autoCloseAt = -1f;   // 停掉自动关闭计时，交给门控控制
            Instance._root.SetActive(false);
        }

        /// <summary>
        /// Instance exists from Awake, but _root is only built in Start, so static calls made in
        /// between see a null root and return.
        /// </summary>
        private void Awake()
        {
            Instance = this;
        }

        private void Start()
        {
            BuildUI();
            _root.SetActive(false);
            // Subscribed after BuildUI so the handlers find the labels, bar and button already
            // created.
            HotfixBootstrap.OnHotfixFinished += OnHotfixFinished;
            HunterRes.AssetService.OnDownloadProgress += OnResProgress;
            HunterRes.AssetService.OnUpdateFinished += OnResFinished;
        }

        private void OnDestroy()
        {
            // Removes the handlers from the static events so they stop calling into a destroyed
            // panel.
            HotfixBootstrap.OnHotfixFinished -= OnHotfixFinished;
            HunterRes.AssetService.OnDownloadProgress -= OnResProgress;
            HunterRes.AssetService.OnUpdateFinished -= OnResFinished;
        }

        /// <summary>
        /// A positive version counts as downloaded work only when the loaded code version meets the
        /// minimum. For example, ver 412 with CodeVersion 412 and a floor of 410 sets _hadWork and
        /// shows the loaded-version title. In every case the hotfix side is marked done and
        /// TryFinishCheck judges the combined result.
        /// </summary>
        private void OnHotfixFinished(int ver, string note)
        {
            _hotfixDone = true;
            _hotfixNote = note;
            if (ver > 0 && HotfixBootstrap.CodeVersion >= HotfixUpdater.MinimumSafeCodeVersion)
            {
                _hadWork = true;   // 下载了新 DLL
                SetState("热更代码 v" + ver + " 已加载", "");
            }
            else if (!string.IsNullOrEmpty(note) && note.Contains("已下载"))
            {
                SetState("热更代码已检查", "");
            }
            TryFinishCheck();
        }

        /// <summary>
        /// Bytes are stored even when the total is unknown, so DownloadedBytes still advances for
        /// the gate. With a known total, 512000 of 2048000 bytes gives progress 0.25 and the text
        /// 500 KB / 2000 KB.
        /// </summary>
        private void OnResProgress(long cur, long total)
        {
            _curBytes = cur;
            _totalBytes = total;
            if (_totalBytes > 0)
            {
                _progress = Mathf.Clamp01((float)_curBytes / _totalBytes);
                RefreshBar();
                SetState("正在更新资源... " + _curBytes / 1024 + " KB / " + _totalBytes / 1024 + " KB", "");
            }
        }

        /// <summary>
        /// A failure shows retry and schedules a 5s auto-close. TryFinishCheck can replace this
        /// with the hotfix-failure state, which clears that timer.
        /// </summary>
        private void OnResFinished(bool ok, string msg)
        {
            _resDone = true;
            _resHealthy = ok;
            if (!ok)
            {
                _stage = Stage.Failed;
                SetBarVisible(false);
                SetState("资源更新失败", msg);
                ShowRetry(true);
                _autoCloseAt = Time.unscaledTime + 5f;
            }
            TryFinishCheck();
        }

        /// <summary>
        /// Acts only once both sides have reported. The hotfix side is judged from
        /// HotfixBootstrap's domain and code version, not from the event arguments. Healthy
        /// resources then give Done, auto-closing after 1.2s when something was downloaded or 0.9s
        /// otherwise. If resources failed, the state set by OnResFinished is left in place.
        /// </summary>
        private void TryFinishCheck()
        {
            if (!_hotfixDone || !_resDone) return;
            // 热更域未加载或代码版本过低：视为更新未完成。
            if (HotfixBootstrap.Domain == null || HotfixBootstrap.CodeVersion < HotfixUpdater.MinimumSafeCodeVersion)
            {
                _stage = Stage.Failed;
                _autoCloseAt = -1;
                SetBarVisible(false);
                SetState("更新未完成", "请检查网络后重试");
                ShowRetry(true);
                return;
            }
            if (_resHealthy)
            {
                _stage = Stage.Done;
                SetBarVisible(_hadWork);
                _progress = 1f;
                RefreshBar();
                SetState(_hadWork ? "更新完成" : "当前已是最新版本", "即将进入游戏");
                _autoCloseAt = Time.unscaledTime + (_hadWork ? 1.2f : 0.9f);
            }
        }

        /// <summary>
        /// line1 goes to the large title and line2 to the smaller detail text below it.
        /// </summary>
        private void SetState(string line1, string line2)
        {
            _title.text = line1;
            _detail.text = line2;
        }

        private void SetBarVisible(bool visible)
        {
            _barGo.SetActive(visible);
        }

        /// <summary>
        /// Fill width is the parent bar's width times progress. For example, the 480-wide bar at
        /// 0.25 gives a 120-wide fill anchored at the left edge.
        /// </summary>
        private void RefreshBar()
        {
            if (_barFill == null) return;
            RectTransform rt = _barFill;
            RectTransform parentRt = (RectTransform)rt.parent;
            float w = parentRt.rect.width * _progress;
            rt.sizeDelta = new Vector2(w, rt.sizeDelta.y);
        }

        private void ShowRetry(bool show)
        {
            _retry.gameObject.SetActive(show);
        }

        /// <summary>
        /// While Checking and armed, the bar moves once at least 0.15s has passed. It jumps to a
        /// PingPong position of unscaled time times 0.8, which sweeps back and forth once every
        /// 2.5s.
        /// </summary>
        private void Update()
        {
            if (_stage == Stage.Checking && Time.unscaledTime > _rearrange + 0.15f && _rearrange > 0)
            {
                _rearrange = Time.unscaledTime;
                _progress = Mathf.PingPong(_rearrange * 0.8f, 1f);
                RefreshBar();
            }
            if (_autoCloseAt > 0 && Time.unscaledTime >= _autoCloseAt)
            {
                _autoCloseAt = -1;
                _root.SetActive(false);
            }
        }

        /// <summary>
        /// Called by the retry button. The hotfix side is re-checked unless HotfixBootstrap already
        /// reports online-ready. The asset update coroutine reruns on this component unless
        /// AssetService reports Ready. The final TryFinishCheck lets an already satisfied pair go
        /// straight to Done.
        /// </summary>
        public void Retry()
        {
            _autoCloseAt = -1;
            ShowRetry(false);
            _stage = Stage.Checking;
            _hotfixDone = HotfixBootstrap.ReadyForOnlineGame;
            _resDone = HunterRes.AssetService.Ready;
            _resHealthy = HunterRes.AssetService.Ready;
            SetBarVisible(true);
            _rearrange = Time.unscaledTime;
            _progress = 0f;
            _curBytes = 0;
            _totalBytes = 0;
            RefreshBar();
            SetState("正在重试...", "重新连接更新服务器");
            if (!_hotfixDone) HotfixBootstrap.RetryFailedCheck();
            if (!_resDone) StartCoroutine(HunterRes.AssetService.RunUpdate());
            TryFinishCheck();
        }

        // ------------------------------------------------------------------
        // UI 构建
        // ------------------------------------------------------------------

        private void BuildUI()
        {
            // Builds the whole panel in code under this object: an overlay canvas, a black
            // full-screen root, and a box holding the title, detail, progress bar and a hidden
            // retry button.
            GameObject cv = new GameObject("HotfixUpdateCanvas");
            cv.transform.SetParent(transform, false);
            Canvas canvas = cv.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            canvas.sortingOrder = 40000;  // 最顶层：盖住登录等所有界面
            CanvasScaler scaler = cv.AddComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(1920, 1080);
            // A 0.5 match weighs width and height equally when scaling from the 1920x1080
            // reference.
            scaler.matchWidthOrHeight = 0.5f;

            _root = new GameObject("Panel", typeof(RectTransform));
            _root.transform.SetParent(cv.transform, false);
            RectTransform rootRt = (RectTransform)_root.transform;
            rootRt.anchorMin = Vector2.zero;
            rootRt.anchorMax = Vector2.one;
            rootRt.offsetMin = Vector2.zero;
            rootRt.offsetMax = Vector2.zero;

            // 全屏黑底：启动更新期间不露出后面场景
            Image bg = _root.AddComponent<Image>();
            bg.color = new Color(0f, 0f, 0f, 1f);
            // The backdrop takes no raycasts, so it hides the scene but does not itself catch
            // clicks.
            bg.raycastTarget = false;

            // 黑底面板 + 灰边
            GameObject box = new GameObject("Box", typeof(RectTransform));
            box.transform.SetParent(_root.transform, false);
            RectTransform boxRt = (RectTransform)box.transform;
            // Anchored 30% up from the bottom and drawn at 1.2x scale, so the 560x260 box appears
            // as 672x312 reference units.
            boxRt.anchorMax = boxRt.anchorMin = new Vector2(0.5f, 0.3f);
            boxRt.sizeDelta = new Vector2(560, 260);
            boxRt.localScale = new Vector3(1.2f, 1.2f, 1f);
            Image boxBg = box.AddComponent<Image>();
            boxBg.color = new Color(0f, 0f, 0f, 1f);
            Outline boxOutline = box.AddComponent<Outline>();
            boxOutline.effectColor = new Color(0.35f, 0.35f, 0.40f, 1f);
            boxOutline.effectDistance = new Vector2(2f, -2f);

            // 标题
            _title = BuildTmpText(box.transform, "Title", "", 26, new Color(1f, 0.85f, 0.30f),
                new Vector2(0, 1), new Vector2(0, 1), new Vector2(0, 1), new Vector2(0, -34), new Vector2(520, 40),
                TextAlignmentOptions.Center);

            // 详情文本
            _detail = BuildTmpText(box.transform, "Detail", "", 15, new Color(0.72f, 0.72f, 0.75f),
                new Vector2(0, 1), new Vector2(0, 1), new Vector2(0, 1), new Vector2(0, -92), new Vector2(520, 24),
                TextAlignmentOptions.Center);

            // 进度条背景
            _barGo = new GameObject("Bar", typeof(RectTransform));
            _barGo.transform.SetParent(box.transform, false);
            RectTransform barRt = (RectTransform)_barGo.transform;
            barRt.anchorMin = new Vector2(0.5f, 1);
            barRt.anchorMax = new Vector2(0.5f, 1);
            barRt.pivot = new Vector2(0.5f, 1);
            // The bar's top edge sits 140 units below the box's top edge, between the detail text
            // and the retry button.
            barRt.anchoredPosition = new Vector2(0, -140);
            barRt.sizeDelta = new Vector2(480, 14);
            Image barBg = _barGo.AddComponent<Image>();
            barBg.color = new Color(0.20f, 0.20f, 0.25f, 1f);

            // 进度条填充：左对齐、纵向铺满，宽度由 RefreshBar 设置
            GameObject fillGo = new GameObject("Fill", typeof(RectTransform));
            fillGo.transform.SetParent(_barGo.transform, false);
            RectTransform fillRt = (RectTransform)fillGo.transform;
            fillRt.anchorMin = new Vector2(0f, 0f);
            fillRt.anchorMax = new Vector2(0f, 1f);
            fillRt.pivot = new Vector2(0f, 0.5f);
            // Starts at zero width; the anchors stretch it to the bar's full height.
            fillRt.sizeDelta = new Vector2(0f, 0f);
            Image fillImg = fillGo.AddComponent<Image>();
            fillImg.color = new Color(0.95f, 0.75f, 0.25f, 1f);
            _barFill = fillRt;

            // 重试按钮
            GameObject btnGo = new GameObject("Retry", typeof(RectTransform));
            btnGo.transform.SetParent(box.transform, false);
            RectTransform btnRt = (RectTransform)btnGo.transform;
            btnRt.anchorMax = btnRt.anchorMin = new Vector2(0.5f, 1);
            btnRt.pivot = new Vector2(0.5f, 0.5f);
            btnRt.anchoredPosition = new Vector2(0, -210);
            btnRt.sizeDelta = new Vector2(200, 44);
            Image btnBg = btnGo.AddComponent<Image>();
            btnBg.color = new Color(0.25f, 0.45f, 0.80f, 1f);
            BuildTmpText(btnGo.transform, "Text", "重 试", 20, Color.white,
                new Vector2(0, 0), new Vector2(0, 0), new Vector2(0.5f, 0.5f), Vector2.zero, new Vector2(200, 44),
                TextAlignmentOptions.Center);
            _retry = btnGo.AddComponent<Button>();
            _retry.targetGraphic = btnBg;
            _retry.onClick.AddListener(Retry);
            // Hidden until ShowRetry(true) is called on a failure.
            btnGo.SetActive(false);
        }

        /// <summary>从 Resources/Fonts 加载游戏 TMP 字体资产。</summary>
        private static TMP_FontAsset FontAssetRef
        {
            get
            {
                // Loaded lazily. If the load returns null, later calls try again, and BuildTmpText
                // keeps TMP's default font.
                if (_fontAsset == null)
                    _fontAsset = Resources.Load<TMP_FontAsset>("Fonts/FMM1_凤凰点阵体 SDF");
                return _fontAsset;
            }
        }

        /// <summary>
        /// Creates one TMP label with the given rect and style. Wrapping is off and overflow is
        /// allowed, so a long message such as an error detail runs past the 520-unit width instead
        /// of wrapping.
        /// </summary>
        private static TextMeshProUGUI BuildTmpText(Transform parent, string name, string content,
            int size, Color color,
            Vector2 anchorMin, Vector2 anchorMax, Vector2 pivot, Vector2 pos, Vector2 sizeDelta,
            TextAlignmentOptions align)
        {
            GameObject go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent, false);
            RectTransform rt = (RectTransform)go.transform;
            rt.anchorMin = anchorMin;
            rt.anchorMax = anchorMax;
            rt.pivot = pivot;
            rt.anchoredPosition = pos;
            rt.sizeDelta = sizeDelta;

            TextMeshProUGUI tmp = go.AddComponent<TextMeshProUGUI>();
            if (FontAssetRef != null) tmp.font = FontAssetRef;
            tmp.fontSize = size;
            tmp.color = color;
            tmp.text = content;
            tmp.alignment = align;
            tmp.enableWordWrapping = false;
            tmp.overflowMode = TextOverflowModes.Overflow;
            return tmp;
        }

        private void Show(string line1, string line2)
        {
            SetBarVisible(true);
            _rearrange = Time.unscaledTime;
            SetState(line1, line2);
        }

        /// <summary>
        /// Unscaled time of the last bar step; the initial -1 keeps the checking sweep unarmed.
        /// </summary>
        private float _rearrange = -1f;

        private enum Stage
        {
            Checking,
            Working,
            Done,
            Failed,
        }
    }
}
