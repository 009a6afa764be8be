/*
 * Sizes and centres the game window on PC standalone builds from the monitor's work area, a
 * 2080×1120 design ratio and a 90% cap. Boot runs before the first scene, creates the
 * DisplayWatcher and lets ApplyOnStartup choose between recomputing, keeping a stored size or
 * leaving the window alone. After that the watcher calls Poll, which tells screen changes from
 * player resizes. Resizes go through ApplyNow or OnFullscreenChanged into
 * DisplayCalc.CalcWindowRect and then ApplyRect. ApplyRect sets the resolution, updates the
 * statics and PlayerPrefs keys that later checks compare against, and moves the window now and
 * again shortly after.
 */
using UnityEngine;

// 自适应窗口：让游戏窗口按玩家的显示器铺开
//   - 设计分辨率 2080×1120，窗口最多占当屏工作区的 90%；
//   - 自适应开（默认）→ 启动时按本机屏幕算一次；之后只在以下两件事发生时重算：
//       · 屏幕分辨率变化（换显示器 / 缩放 / 休眠唤醒后分辨率不同）；
//       · 设置里「自适应窗口」从关拨到开（SetAdaptive）。
//     「玩家手动拖窗口」**不** 触发重算 ——
//       玩家把窗口收到自己喜欢的大小，游戏绝不回头掰；
//       启动时会**沿用上次记住的窗口尺寸**（而不是又算一次）。
//   - 自适应关 → 一次都不动窗口，沿用玩家当前尺寸；
//   - 切全屏时记一笔，回窗口时按记录摆正。
//
// 【不用 onResolutionChanged】屏幕变化靠 DisplayWatcher 轮询 Screen / 显示器 API 发现。
// 【运行环境】只处理 PC Standalone 的窗口；编辑器 / 移动端全跳过。出任何异常都吞掉，不影响玩法。
public static class DisplaySetup
{
    // ═══════════ 参数（按需改） ═══════════
    public const int DesignW = 2080;         // 设计宽
    public const int DesignH = 1120;         // 设计高
    public const int MaxPercent = 90;        // 最多占当屏工作区的百分之几（≤100）

    // PlayerPrefs 键：自适应开关 + 最近一次的窗口尺寸（"玩家拖的"缓存）+ 屏幕记录。
    //   disp_adaptive — 1=开：启动自动算 + 屏幕变化时重算 + 玩家点开关时重算（拖窗口 **不** 重算）。
    //   disp_w/h      — 最近一次应用出去（或玩家拖走）的窗口客户区宽高；启动时"沿用"的来源。
    //   disp_fullscreen — 最近一次是否全屏。
    //   disp_screen_w/h — 上一次应用时记录的工作区尺寸（用来判断"屏幕变了没"）。
    public const string KeyAdaptive = "disp_adaptive";
    public const string KeyW = "disp_w";
    public const string KeyH = "disp_h";
    public const string KeyFullscreen = "disp_fullscreen";
    public const string KeyScreenW = "disp_screen_w";
    public const string KeyScreenH = "disp_screen_h";

    public const float PollInterval = 1.5f;  // 守护轮询间隔（秒）

    private static int _lastW;               // 上一次算出/沿用的窗口宽
    private static int _lastH;               // 上一次算出/沿用的窗口高
    private static int _lastScreenW;         // 上一次应用时的工作区宽（轮询比对用）
    private static int _lastScreenH;         // 上一次应用时的工作区高（轮询比对用）
    private static float _settleUntil;       // 刚应用后的"压制玩家窗口变化"截止时刻（realtime 秒）
    private static bool _loggedOnce;         // "本平台不处理窗口"的提示只打一次

    // ── 挂点：引擎在加载首个场景前自动调一次 ──
    // 契约：本入口出任何异常都吞掉——绝不中断启动。
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    private static void Boot()
    {
        try
        {
            // Unsupported platforms return before the watcher exists, so Poll never runs there.
            if (!Supported())
            {
                if (!_loggedOnce)
                {
                    _loggedOnce = true;
                    Log("显示设置：本平台不处理窗口尺寸（编辑器=" + Application.isEditor +
                        "，移动端=" + Application.isMobilePlatform + "）");
                }
                return;
            }
            // 轮询守护先起来，再按启动状态摆窗口。
            EnsureWatcher();
            // The watcher must exist first: ApplyRect asks DisplayWatcher for a delayed
            // reposition, and RequestPosition does nothing while Instance is null.
            ApplyOnStartup();
        }
        catch (System.Exception e)
        {
            Log("显示设置启动异常（已忽略，不影响游戏）：" + e.Message);
        }
    }

    private static void EnsureWatcher()
    {
        try
        {
            // Guard so a repeated call does not create a second watcher.
            if (DisplayWatcher.Instance != null) return;
            var go = new GameObject("HunterDisplayWatcher");
            // Kept across scene loads so polling continues for the whole session.
            Object.DontDestroyOnLoad(go);
            go.AddComponent<DisplayWatcher>();
            Log("显示设置：分辨率轮询已就位（每 " + PollInterval + " 秒查一次，**不用** onResolutionChanged）");
        }
        catch (System.Exception e)
        {
            Log("显示设置：轮询守护创建失败（自动重算不可用，其余照常）：" + e.Message);
        }
    }

    // ── 通用平台门卫 ──
    public static bool Supported()
    {
        // 只处理 Standalone 的窗口尺寸。编辑器窗口由 Unity 编辑器自己管，公共方法里跳过。
        try { return !(Application.isEditor || Application.isMobilePlatform); }
        catch { return false; }
    }

    // 启动时：先把"屏幕尺寸"和"全屏与否"记下（给后续比对/兜底用），再按「自适应开关 × 屏幕变化 × 有没有记录」
    // 决定要不要动窗口：
    //   1) 自适应开 + 屏幕没变 + 玩家/上次有记录 → **绝不硬套准则**（沿用那个记录；"拖窗口不回头掰"）
    //   2) 自适应开 + 屏幕变了 / 没记录          → 按当前尺寸重算一次（第一次运行会落到这一支）
    //   3) 自适应关                               → 一次都不碰窗口
    private static void ApplyOnStartup()
    {
        int sw, sh;
        GetScreenSize(out sw, out sh);
        // Seeded before any branch returns, so Poll's first comparison is made against the startup
        // work area.
        _lastScreenW = sw; _lastScreenH = sh;

        // -1 marks a value never recorded; the old value is only used in the log.
        int prevFs = GetPrefsInt(KeyFullscreen, -1);
        bool isFs = IsFullscreenNow();
        SetPrefsInt(KeyFullscreen, isFs ? 1 : 0);

        int loadW = GetPrefsInt(KeyW, 0), loadH = GetPrefsInt(KeyH, 0);
        int loadSw = GetPrefsInt(KeyScreenW, 0), loadSh = GetPrefsInt(KeyScreenH, 0);
        bool adaptive = IsAdaptiveOn();

        // A stored size needs both sides positive. screenChanged is false on a first run because
        // loadSw is 0 then. Example: a stored work area of 1920x1040 and a current one of
        // 2560x1400 set screenChanged.
        bool hasPref = loadW > 0 && loadH > 0;
        bool screenChanged = loadSw > 0 && (loadSw != sw || loadSh != sh);

        Log("显示设置：屏幕 " + sw + "x" + sh + "｜窗口 " + Screen.width + "x" + Screen.height +
            "｜全屏=" + (isFs ? "是" : "否") + "｜自适应=" + (adaptive ? "开" : "关") +
            "｜记录尺寸=" + (hasPref ? loadW + "x" + loadH : "无（首次运行）") +
            "｜上次屏幕=" + (loadSw > 0 ? loadSw + "x" + loadSh : "无") + "｜记录全屏=" + (prevFs < 0 ? "无" : "" + prevFs));

        if (isFs)
        {
            // 全屏启动：**不动**窗口尺寸，只记录当前引擎尺寸；回窗口时 OnFullscreenChanged 会重新摆正。
            Log("启动时是全屏 → 不动窗口尺寸（只记录；按 F2 回窗口时再摆正）");
            // Poll skips its resize check while fullscreen, so these baselines wait until windowed
            // mode.
            _lastW = Screen.width; _lastH = Screen.height;
            RememberScreen(sw, sh);
            return;
        }

        if (!adaptive)
        {
            Log("自适应已关闭 → 不动窗口（沿用引擎恢复的上次尺寸 " + Screen.width + "x" + Screen.height + "）");
            // The engine-restored size becomes the baseline, so Poll records only later resizes.
            _lastW = Screen.width; _lastH = Screen.height;
            RememberScreen(sw, sh);
            return;
        }

        if (!hasPref)
        {
            // 第一次运行（没有记录）：直接算一次，把默认也铺好。
            ApplyNow("首次运行（自适应开）");
        }
        else if (screenChanged)
        {
            // 上次应用（或玩家拖窗口）之后，屏幕分辨率变了 → 按新屏幕重算。
            ApplyNow("屏幕分辨率变化（" + loadSw + "x" + loadSh + " → " + sw + "x" + sh + "）");
        }
        else if (loadW > sw || loadH > sh)
        {
            // 虽然记录在，但记录尺寸超过当前屏幕，兜底再摆正一次。
            ApplyNow("记录的窗口尺寸 " + loadW + "x" + loadH + " 超出当前屏幕 " + sw + "x" + sh);
        }
        else
        {
            // 沿用记录：这是"玩家喜欢的窗口大小"的兑现——启动也不帮玩家换尺寸。
            Log("沿用玩家/上次的窗口尺寸 " + loadW + "x" + loadH +
                "（自适应开着但屏幕没变 → 不硬掰）");
            // No SetResolution here: the baseline is the stored size, and if the engine restored a
            // different size, Poll records that difference as a player resize on its first check.
            _lastW = loadW; _lastH = loadH;
            RememberScreen(sw, sh);
        }
    }

    // 看门轮询（每 PollInterval 秒一次）：
    //   ① 屏幕**分辨率变了**（插拔副屏 / 换显示器 / 改缩放 / 电脑休眠唤醒后分辨率不同）
    //      → 自适应开着就按新屏幕重算；自适应关着就只记一笔，不动窗口；玩家正全屏 → 只记一笔。
    //   ② 玩家手动拖了窗口（看当前窗口尺寸与上次记录的差值）
    //      → **只记录**（写进 disp_w/h 当"玩家喜欢的大小"），游戏**绝不回头掰**。
    //      自适应若要重算，玩家要打开「自适应窗口」开关（DisplaySetup.SetAdaptive）。
    // 说明：这里**不**订阅任何编辑器事件；和启动时同一套 API（Screen.width/height + GetScreenSize）。
    internal static void Poll()
    {
        if (!Supported()) return;
        int sw, sh;
        GetScreenSize(out sw, out sh);
        // _lastScreenW is 0 only before the first sample, and then the comparison is skipped.
        if (_lastScreenW > 0)
        {
            if (sw != _lastScreenW || sh != _lastScreenH)
            {
                Log("屏幕尺寸变化：" + _lastScreenW + "x" + _lastScreenH + " → " + sw + "x" + sh);
                // Baselines move to the new screen before the fullscreen and adaptive checks, so
                // each change is handled once even when the window is left alone.
                _lastScreenW = sw; _lastScreenH = sh;
                RememberScreen(sw, sh);
                if (IsFullscreenNow())
                {
                    Log("屏幕变了但当前是全屏 → 不调整窗口（按 F2 回窗口时再摆正）");
                    return;
                }
                if (!IsAdaptiveOn())
                {
                    Log("屏幕变了但自适应已关 → 不动窗口");
                    return;
                }
                // ApplyNow checks fullscreen again and returns false when CalcWindowRect yields no
                // usable size.
                ApplyNow("屏幕分辨率变化 → " + sw + "x" + sh);
                return;
            }
        }
        // The screen check above runs on every poll. The 3-second settle time set by ApplyRect
        // only pauses the player-resize branch below, so a real screen change is still handled
        // right after an apply.
        _lastScreenW = sw; _lastScreenH = sh;
        if (Time.realtimeSinceStartup < _settleUntil) return;   // 刚应用一笔，这一拍比对会误报为"玩家拖窗口"
        if (IsFullscreenNow()) return;
        // On a first windowed sample, the current size becomes the baseline without being saved.
        if (_lastW <= 0 || _lastH <= 0)
        {
            _lastW = Screen.width; _lastH = Screen.height;
            return;                                             // 还没有记录 → 先记下当前尺寸
        }
        // Any difference from the baseline counts as a player resize. It is saved as disp_w/disp_h
        // so the next start keeps it, and the window itself is not changed.
        if (Screen.width != _lastW || Screen.height != _lastH)
        {
            _lastW = Screen.width; _lastH = Screen.height;
            SetPrefsInt(KeyW, _lastW);
            SetPrefsInt(KeyH, _lastH);
            PlayerPrefs.Save();
            Log("检测到玩家手动调整了窗口：" + _lastW + "x" + _lastH +
                "（已记住：启动时沿用它，不再自动掰回去；想把窗口交还给自适应请打开「自适应窗口」）");
        }
    }

    // ── 自适应开关：PlayerPrefs("disp_adaptive")，默认 1=开 ──
    public static bool IsAdaptiveOn()
    {
        // A missing key reads as 1, so adaptive mode is on by default; any nonzero value counts as
        // on.
        try { return GetPrefsInt(KeyAdaptive, 1) != 0; }
        catch { return true; }
    }

    // 玩家在设置里 开/关 自适应：开=重算并应用；关=只记开关，沿用当前窗口尺寸（不再自动调）
    public static bool SetAdaptive(bool on)
    {
        try
        {
            // Saved before the platform check, so the switch persists even where no window is
            // changed.
            SetPrefsInt(KeyAdaptive, on ? 1 : 0);
            PlayerPrefs.Save();
            if (!Supported())
            {
                Log("自适应窗口：" + (on ? "开" : "关") + "（当前平台/编辑器不实际调窗口，只记开关）");
                // Returns false when nothing could be applied, true when turned off, and
                // ApplyNow's result when turned on.
                return false;
            }
            if (!on)
            {
                Log("自适应窗口：已关闭 → 之后不再自动调窗口（沿用当前 " +
                    Screen.width + "x" + Screen.height + "）");
                return true;
            }
            return ApplyNow("玩家打开自适应开关");
        }
        catch (System.Exception e)
        {
            Log("自适应开关失败：" + e.Message);
            return false;
        }
    }

    // ── 核心：按「当前屏幕 + 设计比 + 比例」算出窗口矩形并应用 ──
    //   前置：当前不是全屏（跳过时按 why 打日志说明原因）。
    //   · 用 Screen.SetResolution(w,h,false) 以窗口模式设尺寸；
    //   · 紧接着 ApplyWindowPosition 把窗口**立刻**摆到居中矩形；
    //   · SetPrefsInt 记录本次应用的窗口/工作区，供下一次启动时判断。
    //   · 成功=true；平台不支持/算不出结果=false（日志已记录）。
    public static bool ApplyNow(string why)
    {
        try
        {
            if (!Supported())
            {
                Log("应用自适应窗口被跳过（平台/编辑器不支持）：" + why);
                return false;
            }
            if (IsFullscreenNow())
            {
                Log("应用自适应窗口被跳过（当前是全屏）：" + why);
                return false;
            }
            int sw, sh;
            GetScreenSize(out sw, out sh);
            int w, h, x, y;
            string note;
            // useUser false with a 0x0 user size makes the rect depend only on the work area, the
            // design size and the cap.
            DisplayCalc.CalcWindowRect(sw, sh, DesignW, DesignH, MaxPercent,
                false, 0, 0, out w, out h, out x, out y, out note);
            // A non-positive width or height is how CalcWindowRect reports failure; note then
            // holds the reason for the log.
            if (w <= 0 || h <= 0)
            {
                Log("应用自适应窗口失败（" + note + "）→ 不动窗口");
                return false;
            }
            Log("自适应窗口：" + why + " → 窗口 " + w + "x" + h + "（居中 " + x + "," + y + "）｜屏幕 " + sw + "x" + sh +
                "｜设计比 " + DesignW + ":" + DesignH + "｜上限 " + MaxPercent + "%｜当前窗口 " + Screen.width + "x" + Screen.height);
            return ApplyRect(w, h, x, y);
        }
        catch (System.Exception e)
        {
            Log("应用自适应窗口异常（已忽略）：" + e.Message);
            return false;
        }
    }

    // 全屏切换钩子；复用同一套调整/居中。
    // 设计：进全屏时只记一笔，不碰窗口；
    //       回窗口时有 disp_w/h 记录就恢复玩家上次的尺寸，否则按自适应重算。
    public static void OnFullscreenChanged(bool fullscreen)
    {
        try
        {
            // Recorded before any return, so the fullscreen flag is stored on every platform.
            SetPrefsInt(KeyFullscreen, fullscreen ? 1 : 0);
            if (fullscreen)
            {
                // 进全屏 → 只记下（真正的进/出由引擎自己做）
                Log("已切到全屏：窗口尺寸记录保持（" + _lastW + "x" + _lastH + "），回窗口时恢复");
                return;
            }
            if (!Supported()) return;                        // 编辑器/平台：无实际窗口可调

            int sw, sh;
            GetScreenSize(out sw, out sh);
            int pw = GetPrefsInt(KeyW, 0);
            int ph = GetPrefsInt(KeyH, 0);
            // A stored size of at least 640x360 is restored whatever the adaptive switch says. For
            // example, 1600x860 is restored, while 0x0 or 600x300 falls back to a fresh
            // calculation.
            bool useUser = pw >= 640 && ph >= 360;           // 玩家有记录 → 恢复记录尺寸（无论自适应开关）

            int w, h, x, y;
            string note;
            DisplayCalc.CalcWindowRect(sw, sh, DesignW, DesignH, MaxPercent, useUser, pw, ph, out w, out h, out x, out y, out note);
            // On failure the window is left to the engine's own restore.
            if (w <= 0 || h <= 0)
            {
                Log("回到窗口模式：算不出合适尺寸（" + note + "）→ 交给引擎恢复");
                return;
            }
            Log("回到窗口模式 → 窗口 " + w + "x" + h + "（" + (useUser ? "恢复玩家记住的尺寸" : "自适应重算") + "，居中 " + x + "," + y + "）｜" + note);
            ApplyRect(w, h, x, y);
        }
        catch (System.Exception e)
        {
            Log("回到窗口模式的处理异常（已忽略）：" + e.Message);
        }
    }

    // 供外部读"我们算出来要摆的目标窗口尺寸"（测试/诊断用；按自适应准则）
    public static void GetTargetSize(out int w, out int h)
    {
        // Computes only: nothing is applied, and fullscreen, the adaptive switch and stored sizes
        // are ignored.
        int sw, sh;
        GetScreenSize(out sw, out sh);
        int x, y; string note;
        DisplayCalc.CalcWindowRect(sw, sh, DesignW, DesignH, MaxPercent, false, 0, 0,
            out w, out h, out x, out y, out note);
    }

    // ── 工作区尺寸 ──
    // 按优先级取：
    //   · mainWindowDisplayInfo.workArea —— 系统可用工作区（扣任务栏/停靠区之后的可用区）；没有/过小就跳过；
    //   · Display.main.systemWidth/Height —— 回退；
    //   · Screen.currentResolution —— 再回退；再不行就 width。
    public static void GetScreenSize(out int w, out int h)
    {
        w = 0; h = 0;
        // ① 主窗口所在显示器的系统工作区
        try
        {
            DisplayInfo info = Screen.mainWindowDisplayInfo;
            // Each source must report at least 320x240 to be used; smaller or failed readings fall
            // through to the next source.
            if (info.workArea.width >= 320 && info.workArea.height >= 240)
            { w = info.workArea.width; h = info.workArea.height; return; }
            // 工作区不可用时退到该显示器的整体尺寸
            if (info.width >= 320 && info.height >= 240)
            { w = info.width; h = info.height; return; }
        }
        catch { }
        // ② 回退：主显示器的系统尺寸
        try
        {
            int sw = Display.main.systemWidth, sh = Display.main.systemHeight;
            if (sw >= 320 && sh >= 240) { w = sw; h = sh; return; }
        }
        catch { }
        try
        {
            Resolution r = Screen.currentResolution;
            if (r.width >= 320 && r.height >= 240) { w = r.width; h = r.height; return; }
        }
        catch { }
        // The last fallback is the current window's own size.
        w = Screen.width; h = Screen.height;        // 最后兜底
    }

    // 共享底座：设窗口客户区尺寸 → 登记状态（防看门误报）→ 存盘 → 把窗口立刻摆到目标位置，
    // 并请守护约 0.7 秒后补设一次位置。
    // 尺寸没设上就什么都不登记，看门继续盯原值。
    private static bool ApplyRect(int w, int h, int x, int y)
    {
        // ① 先把窗口客户区尺寸摆到目标值
        bool resOk = false;
        // The fullscreen argument is always false, so ApplyRect never switches into fullscreen.
        try { Screen.SetResolution(w, h, false); resOk = true; }
        catch (System.Exception e) { Log("设置窗口尺寸失败（老平台/被裁剪）：" + e.Message); }
        if (!resOk) return false;                                       // 尺寸都没摆上 → 状态/位置都不登记，看门原值继续盯

        // ② **立刻**把登记值/PlayerPrefs 一次坐实，免得看门把这次变化当成"玩家拖窗口"。
        _lastW = w; _lastH = h;
        _settleUntil = Time.realtimeSinceStartup + 3f;                  // 这段时间内看门不把尺寸变化当作玩家拖窗口
        SetPrefsInt(KeyW, w);
        SetPrefsInt(KeyH, h);
        int nsw, nsh;                                                    // 这次实际应用时的屏幕
        // The work area is read again here, so disp_screen_w/h holds the size at apply time, which
        // ApplyOnStartup compares on the next start.
        GetScreenSize(out nsw, out nsh);
        RememberScreen(nsw, nsh);
        PlayerPrefs.Save();                                              // 上面几行要成一组 → 立刻落盘

        // ③ 窗口立刻摆到"居中"矩形（在 SetResolution 之后）
        ApplyWindowPosition(x, y);

        // 约 0.7 秒后由守护再补设一次位置。
        DisplayWatcher.RequestPosition(x, y, Time.realtimeSinceStartup + 0.7f);
        // true means the size was set; the position calls may still fail and only log.
        return true;
    }

    // 把窗口摆到主显示器上的指定左上角（用 Screen.MoveMainWindowTo）。失败返回 false。
    internal static bool ApplyWindowPosition(int x, int y)
    {
        try
        {
            DisplayInfo info = Screen.mainWindowDisplayInfo;
            // The display info of the window's current monitor is passed, so the move targets that
            // monitor.
            Screen.MoveMainWindowTo(ref info, new Vector2Int(x, y));
            return true;
        }
        catch (System.Exception e)
        {
            // 吞掉——窗口尺寸已经 SetResolution 成功了，位置交给系统，不是错误。
            Log("窗口居中定位不被支持（无伤大雅，位置交给系统）：" + e.Message);
            return false;
        }
    }

    // 供 DisplayWatcher 稍晚一拍补设位置用；成功才打日志。
    internal static void ApplyPendingPosition(int x, int y)
    {
        // Failures are already logged inside ApplyWindowPosition.
        if (ApplyWindowPosition(x, y))
        {
            Log("窗口位置已补设：(" + x + "," + y + ")");
        }
    }

    // 把"本次应用时的屏幕尺寸"记下来（下一次启动判定"屏幕变了没"用）
    private static void RememberScreen(int sw, int sh)
    {
        // Does not call PlayerPrefs.Save itself.
        SetPrefsInt(KeyScreenW, sw);
        SetPrefsInt(KeyScreenH, sh);
    }

    // 当前是否全屏（用于跳过动作 + 回窗口时判断）
    private static bool IsFullscreenNow()
    {
        // A failed read counts as windowed.
        try { return Screen.fullScreen; } catch { return false; }
    }

    // ── PlayerPrefs 便捷读写（带兜底默认值） ──
    private static int GetPrefsInt(string key, int def)
    { try { return PlayerPrefs.GetInt(key, def); } catch { return def; } }
    /// <summary>
    /// Write failures are dropped, so callers cannot tell whether a key was stored.
    /// </summary>
    private static void SetPrefsInt(string key, int v)
    { try { PlayerPrefs.SetInt(key, v); } catch { } }

    /// <summary>
    /// Every message gets the "[Display]" prefix, and logging errors are swallowed.
    /// </summary>
    private static void Log(string msg)
    { try { Debug.Log("[Display] " + msg); } catch { } }
}
