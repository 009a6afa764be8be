/*
 * Fetches version.json from the patch root, picks the file entry for the manifest's code version,
 * and returns the hotfix DLL bytes through a callback. A cached DLL is reused when its stored
 * version matches and its size and MD5 match the entry. Otherwise the file is downloaded, checked
 * the same way, and written to persistent storage through a temporary file. Each failure path
 * reports version -1 with a message that separates network, manifest and verification failures.
 * Each request tries the preferred URL and then one alternate.
 */
namespace TorsaVia
{
    using System;
    using System.Collections;
    using System.IO;
    using System.Security.Cryptography;
    using UnityEngine;
    using UnityEngine.Networking;

    /// <summary>
    /// 热更 DLL 下载：先校验 version.json 的长度/MD5，再允许进入落盘。
    /// </summary>
    [Serializable]
    public class HotfixManifest
    {
        public string appVersion;
        public int resVersion;
        public int codeVersion;
        public HotfixFileEntry[] files;
    }

    [Serializable]
    public class HotfixFileEntry
    {
        public string path;
        public string md5;
        /// <summary>
        /// Expected byte length; Matches requires it to be positive.
        /// </summary>
        public int size;
        /// <summary>
        /// Run picks the first entry whose value equals the manifest's codeVersion.
        /// </summary>
        public int codeVersion;
    }

    public static class HotfixUpdater
    {
        /// <summary>热更补丁服 CDN 根，格式 http://host/dir，不带尾斜杠。</summary>
        public static readonly string DefaultCdnRoot = ServerConfig.CdnRoot;
        /// <summary>
        /// An active ServerAddressConfig takes precedence over the bootstrap root.
        /// </summary>
        public static string CdnRoot
        {
            get
            {
                return ServerAddressConfig.Active ? ServerAddressConfig.Current.Root : BootstrapCdnRoot;
            }
        }

        private static string BootstrapCdnRoot
        {
            get
            {
                // When the default root ends with this suffix, the stored cdn_root preference is
                // not consulted.
                if (DefaultCdnRoot.EndsWith("/obtebex", StringComparison.OrdinalIgnoreCase))
                    return ServerConfig.PreferredPublicUrl(DefaultCdnRoot);
                string stored = PlayerPrefs.GetString("cdn_root", "");
                // A missing or empty cdn_root preference falls back to the default root.
                string persisted = string.IsNullOrEmpty(stored) ? DefaultCdnRoot : stored;
                return ServerConfig.PreferredPublicUrl(ServerConfig.ResolvePublicUrl(persisted));
            }
        }

        /// <summary>热更补丁根目录。</summary>
        public static string PatchRoot
        {
            get
            {
                return ServerAddressConfig.Active ? ServerAddressConfig.Current.Root : BootstrapPatchRoot;
            }
        }

        internal static string BootstrapPatchRoot
        {
            get
            {
                return ServerConfig.PreferredPublicUrl("http://203.0.113.12:19100");
            }
        }

        private static string CacheDir => Path.Combine(Application.persistentDataPath, "hotfix");
        private static string LocalDllPath => Path.Combine(CacheDir, "current.dll");
        /// <summary>
        /// Written only after a successful file replacement; 0 when nothing has been stored yet.
        /// </summary>
        private static int LocalVersion => PlayerPrefs.GetInt("hotfix_version", 0);
        /// <summary>
        /// The manifest check here and the panel's completion check both compare against this
        /// floor.
        /// </summary>
        internal static int MinimumSafeCodeVersion => 410;

        /// <summary>
        /// 读取并校验 version.json，再使用本地缓存或下载当前版本的热更 DLL，
        /// 结果（版本、字节、说明）通过 onResult 回传。
        /// </summary>
        public static IEnumerator Run(Action<int, byte[], string> onResult, float timeoutSec = 8f)
        {
            // Addresses are prepared first so PatchRoot reflects the active configuration.
            yield return ServerAddressConfig.Prepare();
            string manifestJson = null;
            yield return GetTextAsync(PatchRoot + "/version.json", s => manifestJson = s, timeoutSec);
            if (string.IsNullOrEmpty(manifestJson))
            {
                onResult?.Invoke(-1, null, "更新检查未完成，请检查网络后重试");   // 区别于"同版本无需更新"
                yield break;
            }
            HotfixManifest manifest = null;
            try { manifest = JsonUtility.FromJson<HotfixManifest>(manifestJson); }
            catch (Exception e) { Debug.LogWarning("[Hotfix] version.json 解析失败: " + e.Message); }
            // A manifest below the floor is rejected even when it parses, for example codeVersion
            // 409 against 410.
            if (manifest == null || manifest.codeVersion < MinimumSafeCodeVersion)
            {
                onResult?.Invoke(-1, null, "当前更新版本不可用，请稍后重试");
                yield break;
            }

            HotfixFileEntry entry = null;
            if (manifest.files != null)
            {
                foreach (HotfixFileEntry item in manifest.files)
                {
                    // The first match wins, and entries with a null or empty path are skipped.
                    if (item != null && item.codeVersion == manifest.codeVersion && !string.IsNullOrEmpty(item.path))
                    {
                        entry = item;
                        break;
                    }
                }
            }
            if (entry == null)
            {
                onResult?.Invoke(-1, null, "version.json 里没有当前版本的热更文件");
                yield break;
            }
            // The cache is used only when the stored version equals the manifest's and the bytes
            // still match size and MD5. Any mismatch falls through to a fresh download.
            if (File.Exists(LocalDllPath) && LocalVersion == manifest.codeVersion)
            {
                byte[] cached = File.ReadAllBytes(LocalDllPath);
                if (Matches(cached, entry))
                {
                    onResult?.Invoke(LocalVersion, cached, "本地缓存 v" + LocalVersion);
                    yield break;   // 本地已是最新，免下载
                }
            }

            byte[] bytes = null;
            // The DLL download gets twice the manifest timeout, for example 16s with the default
            // 8s.
            yield return GetBytesAsync(PatchRoot + "/" + entry.path, b => bytes = b, timeoutSec * 2);
            if (bytes == null || bytes.Length == 0)
            {
                onResult?.Invoke(-1, null, "更新下载未完成，请检查网络后重试"); // 真实下载失败，非"无更新"
                yield break;
            }
            // Computed separately so the failure message can show the actual hash next to the
            // expected one.
            string actualMd5 = Md5Hex(bytes);
            if (!Matches(bytes, entry))
            {
                onResult?.Invoke(-1, null, string.Format("热更文件校验失败(size={0}/{1} md5={2}/{3})",
                    bytes.Length, entry.size, actualMd5, entry.md5));
                yield break;
            }

            // Bytes go to a .tmp file that is then moved into place. The version preference is
            // saved only after the move. A write failure is only logged, and the verified bytes
            // are still returned below.
            try
            {
                Directory.CreateDirectory(CacheDir);
                string tmp = LocalDllPath + ".tmp";
                File.WriteAllBytes(tmp, bytes);
                if (File.Exists(LocalDllPath)) File.Delete(LocalDllPath);
                File.Move(tmp, LocalDllPath);
                PlayerPrefs.SetInt("hotfix_version", manifest.codeVersion);
                PlayerPrefs.Save();
            }
            catch (Exception e) { Debug.LogWarning("[Hotfix] 热更文件落盘失败: " + e.Message); }

            onResult?.Invoke(manifest.codeVersion, bytes, "已下载 v" + manifest.codeVersion);
        }

        /// <summary>
        /// Requires a positive expected size, an equal length and a non-empty MD5 that matches
        /// ignoring case. An entry missing size or md5 therefore can neither use the cache nor pass
        /// download verification.
        /// </summary>
        private static bool Matches(byte[] bytes, HotfixFileEntry entry)
        {
            return entry.size > 0
                && bytes.Length == entry.size
                && !string.IsNullOrEmpty(entry.md5)
                && string.Equals(Md5Hex(bytes), entry.md5, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Lowercase hex at two characters per byte, giving 32 characters for MD5's 16-byte hash.
        /// </summary>
        private static string Md5Hex(byte[] data)
        {
            using (MD5 md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(data);
                System.Text.StringBuilder builder = new System.Text.StringBuilder(hash.Length * 2);
                foreach (byte value in hash) builder.Append(value.ToString("x2"));
                return builder.ToString();
            }
        }

        /// <summary>
        /// Makes at most two requests. Success requires non-empty text. If both attempts fail,
        /// onDone receives null.
        /// </summary>
        private static IEnumerator GetTextAsync(string url, Action<string> onDone, float timeout)
        {
            string first = ServerConfig.PreferredPublicUrl(url);
            string second = ServerConfig.AlternatePublicUrl(first);
            for (int attempt = 0; attempt < 2; attempt++)
            {
                // 第二次尝试备用地址；备用地址与首个地址相同时不再重复请求。
                // 读取成功后记录该地址。
                string current = attempt == 0 ? first : second;
                if (string.IsNullOrEmpty(current) || (attempt > 0 && current == first)) break;
                using (UnityWebRequest req = UnityWebRequest.Get(current))
                {
                    // UnityWebRequest.timeout takes whole seconds, so a fractional timeout is
                    // truncated, for example 8.9 becomes 8.
                    req.timeout = (int)timeout;
                    yield return req.SendWebRequest();
                    if (req.result == UnityWebRequest.Result.Success && !string.IsNullOrEmpty(req.downloadHandler.text))
                    {
                        ServerConfig.ObserveSuccessfulPublicUrl(current);
                        onDone?.Invoke(req.downloadHandler.text);
                        yield break;
                    }
                }
            }
            onDone?.Invoke(null);
        }

        /// <summary>
        /// Follows the same preferred-then-alternate sequence as GetTextAsync, with success
        /// requiring non-empty byte data and null passed to onDone when both attempts fail.
        /// </summary>
        private static IEnumerator GetBytesAsync(string url, Action<byte[]> onDone, float timeout)
        {
            string first = ServerConfig.PreferredPublicUrl(url);
            string second = ServerConfig.AlternatePublicUrl(first);
            for (int attempt = 0; attempt < 2; attempt++)
            {
                string current = attempt == 0 ? first : second;
                if (string.IsNullOrEmpty(current) || (attempt > 0 && current == first)) break;
                using (UnityWebRequest req = UnityWebRequest.Get(current))
                {
                    req.timeout = (int)timeout;
                    yield return req.SendWebRequest();
                    if (req.result == UnityWebRequest.Result.Success && req.downloadHandler.data != null
                        && req.downloadHandler.data.Length > 0)
                    {
                        ServerConfig.ObserveSuccessfulPublicUrl(current);
                        onDone?.Invoke(req.downloadHandler.data);
                        yield break;
                    }
                }
            }
            onDone?.Invoke(null);
        }
    }
}
