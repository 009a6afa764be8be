/*
 * Runs the asset update for one YooAsset package in host mode and then loads assets and prefabs
 * from it. RunUpdate must finish before the load methods return anything: it initializes the
 * package, requests the remote version, updates the manifest and downloads missing files. Only
 * after all of that succeeds does it set Ready and PackageVersion. Every load method checks Ready
 * and Package and checks the location through IsLocationValidSafe, so calls made earlier give null
 * or an error callback rather than throwing. CdnServices builds each download URL from CdnRoot,
 * the package name and PlatformFolder.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using YooAsset;

namespace HunterRes
{
    /// <summary>
    /// 资源系统门面（YooAsset Host 模式）。
    /// - 只管"资源怎么取"：启动时拉 CDN 补丁目录（更新包），之后优先本地缓存，缺哪个从 CDN 下哪个。
    /// - 包名 PackageName = 本游戏资源包名 "HunterGame"。
    /// - CdnRoot 用 TorsaVia.HotfixUpdater.PatchRoot，下载地址 = {CdnRoot}/{PackageName}/{PlatformFolder}/文件名。
    /// - 首包内置目录当前未启用（BuildinAvailable 恒 false），全部走 CDN 下载 + 本地缓存。
    ///
    /// 用法：
    ///   // 1. 启动时跑 RunUpdate 协程
    ///   // 2. 读进度/结果：
    ///   HunterRes.AssetService.OnDownloadProgress += (done, total) => Debug.Log($"{done}/{total} bytes");
    ///   HunterRes.AssetService.OnUpdateFinished   += (ok, err) => { if (!ok) Debug.LogError(err); else /* 资源就绪 */ };
    ///   // 3. 加载资源：
    ///   var prefab = HunterRes.AssetService.LoadAssetSync<GameObject>("Assets/HunterGame/Prefabs/Hero.prefab");
    ///   HunterRes.AssetService.LoadAssetAsync<Sprite>("Assets/HunterGame/UI/SDSheets/photo_0001_0409.png", s => image.sprite = s);
    ///   HunterRes.AssetService.SpawnPrefabAsync("Assets/HunterGame/Prefabs/Hero.prefab", pos, parentTrans, go => {...});
    /// </summary>
    public static class AssetService
    {
        /// <summary>默认资源包名。</summary>
        public const string PackageName = "HunterGame";

        /// <summary>当前使用的 YooAsset 包（默认 "HunterGame"）。</summary>
        public static ResourcePackage Package { get; private set; }

        /// <summary>资源更新流程是否已完成。</summary>
        public static bool Ready { get; private set; }

        /// <summary>
        /// Raised every frame while the downloader runs, and once more after it stops, with (bytes
        /// downloaded so far, total bytes); it is not raised when nothing needs downloading.
        /// </summary>
        public static event Action<long, long> OnDownloadProgress;
        /// <summary>finished(success, error)</summary>
        public static event Action<bool, string> OnUpdateFinished;

        /// <summary>
        /// 本版（更新包目录）版本号（YooAsset 包版本），每次更新流程成功完成后写入。
        /// </summary>
        public static string PackageVersion { get; private set; } = "";

        // 持久句柄池：LoadAssetPersistent 加载后登记，句柄不释放，资源一直留着。
        private static readonly List<object> KeepAliveHandles = new List<object>();

        // ---- CDN 根地址：走 HotfixUpdater.PatchRoot ----
        public static string CdnRoot => TorsaVia.HotfixUpdater.PatchRoot;

        /// <summary>首包资源是否内置可用（当前恒 false）。</summary>
        public static bool BuildinAvailable => false;

        /// <summary>平台目录（与 CDN 上的平台段一致）：</summary>
        public static string PlatformFolder
        {
            get
            {
                // Both OSX editor and OSX player map to StandaloneOSX. Every platform not listed,
                // such as the Windows or Linux editor, falls to StandaloneWindows64.
                switch (UnityEngine.Application.platform)
                {
                    case UnityEngine.RuntimePlatform.OSXEditor:
                    case UnityEngine.RuntimePlatform.OSXPlayer: return "StandaloneOSX";
                    case UnityEngine.RuntimePlatform.IPhonePlayer: return "iOS";
                    case UnityEngine.RuntimePlatform.Android: return "Android";
                    default: return "StandaloneWindows64";
                }
            }
        }


        /// <summary>
        /// A coroutine whose steps run in a fixed order: server address config, package init (only
        /// while not Ready), version request, manifest update, then download. Each failure calls
        /// Finish(false, ...) and stops. A later run that fails leaves Ready and PackageVersion at
        /// their earlier values.
        /// </summary>
        public static IEnumerator RunUpdate()
        {
            // 0) 准备服务器地址配置。
            yield return TorsaVia.ServerAddressConfig.Prepare();

            // 1) YooAsset 单包（Host 模式）：
            if (!Ready)
            {
                // Reuses a package already registered under PackageName, so repeated runs keep one
                // package instance.
                if (!YooAssets.Initialized) YooAssets.Initialize();
                Package = YooAssets.TryGetPackage(PackageName);
                if (Package == null) Package = YooAssets.CreatePackage(PackageName);

                // Init is skipped once the package reports Succeed, so a rerun after a later-step
                // failure goes straight to the version request.
                if (Package.InitializeStatus != EOperationStatus.Succeed)
                {
                    // 内置资源目录 = 首包目录；有则启用，没有就靠下面的 CDN 更新包目录全量拉取。
                    FileSystemParameters buildinParams = BuildinAvailable
                        ? FileSystemParameters.CreateDefaultBuildinFileSystemParameters()
                        : null;
                    // Only logs which mode is in use; it has no effect on the setup.
                    Debug.Log("[Res] 首包内置资源" + (BuildinAvailable
                        ? "已启用（StreamingAssets/" + PackageName + "/BuildinCatalog.bytes 命中）"
                        : "未启用（全部走 CDN 下载 + 本地缓存）"));
                    Debug.Log("[Res] CDN 资源地址：" + CdnRoot + "/" + PackageName + "/" + PlatformFolder
                        + "（运行平台 " + UnityEngine.Application.platform + "）");

                    // The cache file system gets its remote URLs from CdnServices, so every file
                    // missing from the local cache is fetched from the CDN.
                    InitializeParameters initParams = new HostPlayModeParameters
                    {
                        BuildinFileSystemParameters = buildinParams,
                        CacheFileSystemParameters =
                            FileSystemParameters.CreateDefaultCacheFileSystemParameters(new CdnServices(CdnRoot, PackageName))
                    };
                    // Every YooAsset operation here is polled with IsRunning once per frame until
                    // it reaches a terminal status.
                    var initOp = Package.InitializeAsync(initParams);
                    while (IsRunning(initOp)) yield return null;

                    // 带内置目录初始化失败时，去掉内置目录退回纯 CDN 模式再试一次。
                    if (initOp.Status != EOperationStatus.Succeed && buildinParams != null)
                    {
                        UnityEngine.Debug.LogWarning("[Res] 内置资源初始化失败（" + initOp.Error + "）→ 自动退回纯 CDN 模式重试");
                        // The failed package is removed so that a fresh package can be created
                        // under the same name.
                        YooAssets.RemovePackage(Package);
                        Package = YooAssets.CreatePackage(PackageName);
                        initOp = Package.InitializeAsync(new HostPlayModeParameters
                        {
                            BuildinFileSystemParameters = null,
                            CacheFileSystemParameters =
                                FileSystemParameters.CreateDefaultCacheFileSystemParameters(new CdnServices(CdnRoot, PackageName))
                        });
                        while (IsRunning(initOp)) yield return null;
                    }
                    // This check also covers the retried init, so only the last attempt's error is
                    // reported.
                    if (initOp.Status != EOperationStatus.Succeed)
                    {
                        Finish(false, "资源包初始化失败：" + initOp.Error);
                        yield break;
                    }
                }
            }

            // The version is fetched from the CDN on every run, even when Ready is already true.
            var verOp = Package.RequestPackageVersionAsync(false, 8);
            while (IsRunning(verOp)) yield return null;
            if (verOp.Status != EOperationStatus.Succeed) { Finish(false, "请求资源版本失败：" + verOp.Error); yield break; }

            var updOp = Package.UpdatePackageManifestAsync(verOp.PackageVersion, 8);
            while (IsRunning(updOp)) yield return null;
            // 更新清单失败且当前是内置目录模式：去掉内置目录重来一次纯 CDN
            if (updOp.Status != EOperationStatus.Succeed && BuildinAvailable)
            {
                // This branch runs only when BuildinAvailable is true. It rebuilds the package in
                // pure CDN mode and repeats the version and manifest steps.
                UnityEngine.Debug.LogWarning("[Res] 资源清单更新失败（" + updOp.Error + "）→ 去掉内置目录，纯 CDN 重试一次");
                YooAssets.RemovePackage(Package);
                Package = YooAssets.CreatePackage(PackageName);
                var initOp2 = Package.InitializeAsync(new HostPlayModeParameters
                {
                    BuildinFileSystemParameters = null,
                    CacheFileSystemParameters =
                        FileSystemParameters.CreateDefaultCacheFileSystemParameters(new CdnServices(CdnRoot, PackageName))
                });
                while (IsRunning(initOp2)) yield return null;
                // If the re-init or the repeated version request fails, updOp keeps its earlier
                // failed status, and the check below then reports that earlier error.
                if (initOp2.Status == EOperationStatus.Succeed)
                {
                    verOp = Package.RequestPackageVersionAsync(false, 8);
                    while (IsRunning(verOp)) yield return null;
                    if (verOp.Status == EOperationStatus.Succeed)
                    {
                        updOp = Package.UpdatePackageManifestAsync(verOp.PackageVersion, 8);
                        while (IsRunning(updOp)) yield return null;
                    }
                }
            }
            if (updOp.Status != EOperationStatus.Succeed) { Finish(false, "更新资源清单失败：" + updOp.Error); yield break; }
            
            // 下载最大并发数与失败重试次数。
            var downloader = Package.CreateResourceDownloader( 4, 3);
            // With nothing to download, the progress event is skipped and the run goes straight to
            // success.
            if (downloader.TotalDownloadCount > 0)
            {
                // The size uses integer division, so 1,536,000 bytes logs as 1500KB and anything
                // under 1024 bytes logs as 0KB.
                Debug.Log($"[Res] 发现 {downloader.TotalDownloadCount} 个更新包，" +
                          $"{downloader.TotalDownloadBytes / 1024}KB 开始下载...");
                downloader.BeginDownload();
                while (IsRunning(downloader))
                {
                    OnDownloadProgress?.Invoke(downloader.CurrentDownloadBytes, downloader.TotalDownloadBytes);
                    yield return null;
                }
                // This final report lets listeners see the end byte count even though the loop
                // exits without reporting that frame.
                OnDownloadProgress?.Invoke(downloader.CurrentDownloadBytes, downloader.TotalDownloadBytes);
                if (downloader.Status != EOperationStatus.Succeed)
                {
                    Finish(false, "资源下载失败：" + downloader.Error);
                    yield break;
                }
            }

            // verOp may be the one from the CDN retry, so the stored version is always the one
            // whose manifest was applied.
            PackageVersion = verOp.PackageVersion;
            Ready = true;
            Finish(true, Ready ? "资源已就绪 v" + verOp.PackageVersion : "");
        }

        /// <summary>
        /// 判断操作是否仍在运行：None/Processing 为运行中，Failed/Succeed 为终态。
        /// </summary>
        private static bool IsRunning(AsyncOperationBase op)
        {
            // An operation that has not started (None) counts as running, so the poll loops keep
            // waiting instead of treating it as finished.
            return op.Status == EOperationStatus.None || op.Status == EOperationStatus.Processing;
        }

        // ---------------- 查询 ----------------

        public static bool IsLocationValidSafe(string location)
        {
            try
            {
                // When Package is null this throws NullReferenceException, which the catch below
                // also turns into false.
                return Package.CheckLocationValid(location);
            }
            catch (Exception e)
            {
                // 资源清单尚未就绪时 CheckLocationValid 会抛错，按"资源不存在"处理，让上层默认值兜底。
                Debug.LogWarning($"[Res] 资源清单尚未就绪（{location}）：{e.GetType().Name} → 按'暂时没有'处理（初始化/更新完成后会自动重试）");
                return false;
            }
        }

        /// <summary>
        /// Logs the message and raises OnUpdateFinished once for each RunUpdate outcome; on success
        /// msg carries the version.
        /// </summary>
        private static void Finish(bool ok, string msg)
        {
            Debug.Log("[Res] " + msg);
            OnUpdateFinished?.Invoke(ok, msg);
        }

        // ---------------- 加载接口 ----------------

        /// <summary>同步加载单个资源。
        /// 走 YooAsset 包；没 Ready/没包时直接 null。解出 asset 后立即 `Release()` 句柄——需要留着
        /// handle 的场景改用 LoadAssetPersistent。</summary>
        public static T LoadAssetSync<T>(string location) where T : UnityEngine.Object
        {
            // Null comes back for four cases: not ready, an invalid location, a thrown load, or a
            // null asset.
            if (!Ready || Package == null) return null;
            if (!IsLocationValidSafe(location)) return null;
            try
            {
                var handle = Package.LoadAssetSync<T>(location);
                if (handle != null && handle.AssetObject != null)
                {
                    // If the asset is not a T, res becomes null, but the handle is still released.
                    var res = handle.AssetObject as T;
                    handle.Release();
                    return res;
                }
            }
            catch (Exception e) { Debug.LogWarning($"[Res] LoadAssetSync 失败 {location}: {e.Message}"); }
            return null;
        }

        /// <summary>同 LoadAssetSync，但把 YooAsset 的 handle 留进 KeepAliveHandles（不释放），资源一直保持加载。</summary>
        public static T LoadAssetPersistent<T>(string location) where T : UnityEngine.Object
        {
            if (!Ready || Package == null) return null;
            if (!IsLocationValidSafe(location)) return null;
            try
            {
                var handle = Package.LoadAssetSync<T>(location);
                if (handle != null && handle.AssetObject != null)
                {
                    // Handles are only ever added here and nothing in this class removes them, so
                    // each call adds one more entry, even for the same location.
                    KeepAliveHandles.Add(handle);
                    return handle.AssetObject as T;
                }
            }
            catch (Exception e) { Debug.LogWarning($"[Res] LoadAssetPersistent 失败 {location}: {e.Message}"); }
            return null;
        }

        /// <summary>异步加载单个资源，成功回调 onLoaded；未就绪/不存在/失败回调 onError。</summary>
        public static void LoadAssetAsync<T>(string location, Action<T> onLoaded, Action<string> onError = null)
            where T : UnityEngine.Object
        {
            // Both early exits call onError at once, before the method returns, and onLoaded is
            // never called.
            if (!Ready || Package == null) { onError?.Invoke("资源系统未就绪（正在初始化/更新资源，稍后重试）"); return; }
            if (!IsLocationValidSafe(location)) { onError?.Invoke("资源不存在：" + location); return; }
            var handle = Package.LoadAssetAsync<T>(location);
            // Both branches release the handle before calling the caller's callback.
            handle.Completed += h =>
            {
                if (h.Status == EOperationStatus.Succeed && h.AssetObject != null)
                {
                    var res = h.AssetObject as T;
                    h.Release();
                    onLoaded?.Invoke(res);
                }
                else
                {
                    // An empty LastError is replaced with a not-found message that names the
                    // location.
                    var err = string.IsNullOrEmpty(h.LastError) ? "资源不存在：" + location : h.LastError;
                    h.Release();
                    onError?.Invoke(err);
                }
            };
        }

        /// <summary>
        /// 异步加载预制体并实例化：有 parent 时挂到 parent 下，否则放到 position。
        /// </summary>
        public static void SpawnPrefabAsync(string location, Vector3 position, Transform parent,
                                            Action<GameObject> onDone, Action<string> onError = null)
        {
            LoadAssetAsync<GameObject>(location, prefab =>
            {
                // This guards against a null from the `as` cast inside LoadAssetAsync.
                if (prefab == null) { onError?.Invoke("资源为空：" + location); return; }
                var go = UnityEngine.Object.Instantiate(prefab);
                // SetParent with worldPositionStays false keeps the prefab's local transform under
                // parent, so position is ignored whenever a parent is given.
                if (parent != null) go.transform.SetParent(parent, false);
                else go.transform.position = position;
                onDone?.Invoke(go);
            }, onError);
        }

        // ---------------- CDN 下载服务 ----------------
        private class CdnServices : IRemoteServices
        {
            private readonly string _baseUrl;
            /// <summary>
            /// PlatformFolder is read once here, so the base URL is fixed for the life of this
            /// CdnServices instance.
            /// </summary>
            public CdnServices(string cdnRoot, string packageName)
            { _baseUrl = cdnRoot + "/" + packageName + "/" + HunterRes.AssetService.PlatformFolder; }

            // 主地址取 TorsaVia.ServerConfig.PreferredPublicUrl；备用地址取 AlternatePublicUrl，没有则与主地址相同。
            public string GetRemoteMainURL(string fileName) => TorsaVia.ServerConfig.PreferredPublicUrl(_baseUrl) + "/" + fileName;
            /// <summary>
            /// AlternatePublicUrl is applied to the full main URL, including the file name. A null
            /// result falls back to the main URL, so the fallback is never null.
            /// </summary>
            public string GetRemoteFallbackURL(string fileName)
            {
                string main = GetRemoteMainURL(fileName);
                return TorsaVia.ServerConfig.AlternatePublicUrl(main) ?? main;
            }
        }
    }
}
