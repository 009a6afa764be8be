/*
 * Loads hot-update code into an ILRuntime domain at startup, then relays Unity frame ticks, scene
 * loads and server pushes into it. BeginCheck starts the Run coroutine on the scene instance. Run
 * gets a version, DLL bytes and a note from HotfixUpdater, loads the bytes, registers delegates
 * and CLR bindings, publishes the domain and calls HotfixMain.OnLoaded. The static flags _ran and
 * _running allow one check at a time, and each relay returns early while Domain is null, so
 * nothing reaches hot-update code before Run has published it.
 */
using System;
using System.Collections;
using System.IO;
using UnityEngine;
using ILRuntime.Runtime.Enviorment;
using ILRuntime.Runtime.CLRBinding;
using TorsaVia.WorldBoss;

namespace TorsaVia
{
    /// <summary>
    /// 启动期的热更加载器——挂在 hot_loader 场景里的对象上。
    /// 流程：取新 DLL → 把 DLL 加载进 ILRuntime → 调 HotfixMain.OnLoaded 启动热更世界。
    /// 加载失败时清掉 Domain，并通过 OnHotfixFinished 报告失败。
    /// </summary>
    public class HotfixBootstrap : MonoBehaviour
    {
        /// <summary>
        /// Set in Run just before OnLoaded is invoked, and reset to null if any loading step
        /// throws; the relay methods read it to decide whether to forward anything.
        /// </summary>
        public static ILRuntime.Runtime.Enviorment.AppDomain Domain { get; private set; }
        public static int CodeVersion { get; private set; }  // 当前生效的热更版本号（0=没加载）

        static bool _ran;     // 只跑一次
        /// <summary>
        /// True only while Run is in progress; BeginCheck and RetryFailedCheck refuse to start a
        /// second pass while it is set.
        /// </summary>
        static bool _running;
        public static bool CheckFinished => _ran;
        /// <summary>
        /// Needs all three: the check has finished, a domain is live, and the loaded version is at
        /// least HotfixUpdater.MinimumSafeCodeVersion. A skipped load finishes the check but leaves
        /// no domain, so it stays not ready.
        /// </summary>
        public static bool ReadyForOnlineGame => _ran && Domain != null && CodeVersion >= HotfixUpdater.MinimumSafeCodeVersion;
        public static void RetryFailedCheck()
        {
            // Clearing _ran is what lets BeginCheck pass its guard again, because Run marks _ran
            // true on success, skip and failure alike.
            if (_running || ReadyForOnlineGame) return;
            _ran = false;
            BeginCheck();
        }
        // 热更世界（HotfixMain）真正加载好时触发。
        public static event Action<int> OnHotfixReady;
        /// <summary>
        /// Raised once per pass: with the loaded version and note on success, or with -1 and a
        /// reason when the load is skipped or fails.
        /// </summary>
        public static event Action<int, string> OnHotfixFinished;

        private static HotfixBootstrap Instance { get; set; }
        /// <summary>
        /// BeginCheck runs through this instance, so it does nothing until Awake has run on the
        /// scene object.
        /// </summary>
        void Awake() { Instance = this; }
        void OnDestroy()
        {
            if (Instance == this) Instance = null;
            UnityEngine.SceneManagement.SceneManager.sceneLoaded -= OnSceneLoaded;
        }

        /// <summary>让 hot_loader 场景里的这个对象去跑热更检查。</summary>
        public static void BeginCheck()
        {
            if (Instance == null || _ran || _running) return;
            _running = true;
            // Removing the handler before adding it keeps a single subscription when a retry calls
            // BeginCheck again.
            UnityEngine.SceneManagement.SceneManager.sceneLoaded -= Instance.OnSceneLoaded;
            UnityEngine.SceneManagement.SceneManager.sceneLoaded += Instance.OnSceneLoaded;
            Instance.StartCoroutine(Run());
        }

        // 主线程帧 tick：把每帧转发进热更世界的 HotfixMain.OnTick。
        // 热更没加载好就不调。
        void Update()
        {
            // 本地战斗测试打开时整条热更 Tick 短路。
            if (WorldBossLocalTest.Active) return;
            if (Domain == null) return;
            if (_invokeLock) return;     // 防重入：上一次调用没结束就不再调
            _invokeLock = true;
            try
            {
                // Time.deltaTime is the only argument to the static OnTick; an exception is
                // logged, and the next frame tries again.
                Domain.Invoke("GameHotfix.HotfixMain", "OnTick", null, Time.deltaTime);
            }
            catch (Exception ex)
            {
                Debug.LogWarning("[Hotfix] OnTick 异常（已隔离）: " + ex.Message);
            }
            finally
            {
                _invokeLock = false;
            }
        }

        /// <summary>网络层收到推送时（主线程）转发进热更世界，同样全 try/catch。</summary>
        public static void RelayPush(int op, string dataJson)
        {
            if (Domain == null) return;
            try { Domain.Invoke("GameHotfix.HotfixEntry", "OnServerPush", null, op, dataJson); }
            catch (Exception ex) { Debug.LogWarning("[Hotfix] 推送转发异常（已隔离）: " + ex.Message); }
        }

        /// <summary>
        /// Subscribed in BeginCheck, so it only fires after a check has started, and it still
        /// forwards nothing until a domain exists.
        /// </summary>
        void OnSceneLoaded(UnityEngine.SceneManagement.Scene scene, UnityEngine.SceneManagement.LoadSceneMode mode)
        {
            // 本地战斗测试激活时整段跳过。
            if (WorldBossLocalTest.Active) return;

            if (Domain == null) return;
            try
            {
                // OnSceneLoaded is forwarded for every scene before the game-scene test, so
                // OnEnterGame always comes after it for the same scene.
                Domain.Invoke("GameHotfix.HotfixMain", "OnSceneLoaded", null, scene.name);
                // 进"游戏世界"场景时通知热更端。
                // 大小写都兼容 "game"。
                bool isGame = (scene.name == SceneID.Game)
                              || string.Equals(scene.name, "game", StringComparison.OrdinalIgnoreCase);
                Debug.Log($"[Hotfix] 场景判定：name={scene.name} SceneID.Game={SceneID.Game} → 视为游戏世界={isGame}");
                if (isGame)
                    Domain.Invoke("GameHotfix.HotfixMain", "OnEnterGame", null);
            }
            catch (Exception ex) { Debug.LogWarning("[Hotfix] 场景事件异常（已隔离）: " + ex.Message); }
        }


        // 把热更里用到的委托都提前注册（ILRuntime 规则）
        static void RegisterCommonDelegates(ILRuntime.Runtime.Enviorment.AppDomain app)
        {
            var d = app.DelegateManager;

            d.RegisterMethodDelegate<UnityEngine.GameObject>();
            d.RegisterMethodDelegate<string>();
            d.RegisterMethodDelegate<string[]>();
            d.RegisterMethodDelegate<int>();
            d.RegisterMethodDelegate<long>();
            d.RegisterMethodDelegate<float>();
            d.RegisterMethodDelegate<double>();
            d.RegisterMethodDelegate<bool>();
            d.RegisterMethodDelegate<UnityEngine.Vector3>();
            d.RegisterMethodDelegate<UnityEngine.Vector2>();
            d.RegisterMethodDelegate<UnityEngine.Sprite>();
            d.RegisterMethodDelegate<UnityEngine.Sprite[]>();
            d.RegisterMethodDelegate<NetMsg>();
            d.RegisterMethodDelegate<ChatMessage>();
            d.RegisterMethodDelegate<long, string>();
            d.RegisterMethodDelegate<int, System.Collections.Generic.List<ChatMessage>>();

            // Unity的事件/回调要用的委托类型转换
            d.RegisterDelegateConvertor<UnityEngine.Events.UnityAction>((act) =>
            {
                return new UnityEngine.Events.UnityAction(() => { ((System.Action)act)(); });
            });
            d.RegisterDelegateConvertor<UnityEngine.Events.UnityAction<string>>((act) =>
            {
                return new UnityEngine.Events.UnityAction<string>((arg) => { ((System.Action<string>)act)(arg); });
            });
        }

        /// <summary>
        /// 注册生成的 CLR 绑定（ILRuntime.Runtime.Generated.CLRBindings）。
        /// </summary>
        /// <returns>true=走了绑定；false=绑定没生成或注册异常→反射模式。</returns>
        static bool InitClrBindings(ILRuntime.Runtime.Enviorment.AppDomain app)
        {
            try
            {
                // 通过反射找生成的绑定类并调用它的 Initialize(AppDomain)。
                var t = typeof(HotfixBootstrap).Assembly.GetType("ILRuntime.Runtime.Generated.CLRBindings");
                if (t != null)
                {
                    var mi = t.GetMethod("Initialize", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public);
                    if (mi != null)
                    {
                        // Initialize is static, so the target is null and the domain is its only
                        // argument.
                        mi.Invoke(null, new object[] { app });
                        Debug.Log("[Hotfix] CLR 绑定：已注册（IL2CPP 友好）");
                        return true;
                    }
                }
                // 没有生成的绑定类 → 走 CLRBindingUtils
                ILRuntime.Runtime.CLRBinding.CLRBindingUtils.Initialize(app);
            }
            catch (Exception ex) { Debug.LogWarning("[Hotfix] CLR 绑定注册异常（已隔离，退回反射模式）: " + ex.Message); return false; }
            Debug.LogWarning("[Hotfix] CLR 绑定：未生成 → 当前走反射模式。出 Android/iOS 包前请在编辑器执行：猎萌 → IL2CPP 打包 → 2. 生成 ILRuntime CLR 绑定");
            return false;
        }

        /// <summary>
        /// Used only by Update, to skip a tick while the previous OnTick call is still inside
        /// Domain.Invoke.
        /// </summary>
        static bool _invokeLock;

        static IEnumerator Run()
        {
            // -1 stays in place if the updater never calls back, and the check below treats that
            // as nothing to load.
            int ver = -1;
            byte[] dll = null;
            string note = "";

            yield return HotfixUpdater.Run((v, b, n) => { ver = v; dll = b; note = n; }, 8f);

            // A version of 0 or below, or a null or empty byte array, skips loading; for example,
            // version 3 with zero bytes is still a skip.
            if (ver <= 0 || dll == null || dll.Length == 0)
            {
                // 这次不需要加载：把运行状态归位并报告。
                Debug.Log($"[Hotfix] 跳过：{note}");
                _ran = true;
                _running = false;
                OnHotfixFinished?.Invoke(-1, note);
                yield break;
            }

            try
            {
                // Created fresh on each pass; delegates and bindings are registered after the
                // assembly loads and before any hot-update method is invoked.
                var app = new ILRuntime.Runtime.Enviorment.AppDomain(ILRuntimeJITFlags.JITOnDemand);
                var ms = new MemoryStream(dll);
                app.LoadAssembly(ms);

                RegisterCommonDelegates(app);
                InitClrBindings(app);

                // Published before OnLoaded so code started there can already receive ticks and
                // pushes; CodeVersion is written only after OnLoaded returns.
                Domain = app;

                // 启动热更世界
                app.Invoke("GameHotfix.HotfixMain", "OnLoaded", null, note + "（版本 " + ver + "）");
                CodeVersion = ver;
                OnHotfixReady?.Invoke(ver);
                Debug.Log($"[Hotfix] 加载成功 v{ver}，{note}");
                OnHotfixFinished?.Invoke(ver, note);
            }
            catch (Exception ex)
            {
                // Disposes whatever domain has been published, which is the new one if OnLoaded
                // threw, and resets the version to 0 so readiness stays false.
                Domain?.Dispose();
                Domain = null;
                CodeVersion = 0;
                Debug.LogError("[Hotfix] 加载失败，暂停进入游戏: " + ex);
                OnHotfixFinished?.Invoke(-1, "热更代码加载失败：" + ex.Message);
            }
            finally
            {
                // Failure also marks the pass as run, so another attempt needs RetryFailedCheck.
                _ran = true;
                _running = false;
            }
        }
    }
}
