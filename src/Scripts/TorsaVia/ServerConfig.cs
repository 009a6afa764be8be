/*
 * Resolves the account-server host and port, the patch root and an optional alternate host once,
 * from environment variables, then key=value lines in persistentDataPath/server.ini, then built-in
 * defaults, and caches the result in _current. Prepare and EnsureReadyAsync read the file on a
 * worker task while the main thread only polls. Current and Active load synchronously if nothing
 * prepared first. ServerConfig reads that cached address to rewrite the release host to the
 * configured one and to choose between the main and alternate hosts. Successes are recorded in
 * _preferAlt to pick the host to try first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using UnityEngine;

namespace TorsaVia
{
    /// <summary>
    /// 一份服务器地址：账号服（TCP）主机/端口 + 补丁服根（HTTP，热更 DLL 与 YooAsset 资源都在它下面）。
    /// AltHost 为可选的备用主机：主机连不上/下不动时换它再试一次。
    /// </summary>
    public sealed class ServerAddress
    {
        public string Host;
        public int Port;
        public string Root;
        /// <summary>
        /// Null when unset or equal to Host, because EnsureLoaded clears it, so the fallback code
        /// has no second host to try in that case.
        /// </summary>
        public string AltHost;
    }

    /// <summary>
    /// 服务器地址配置（运行时读取，不写死在包里）。
    /// 来源按优先级：环境变量 → persistentDataPath/server.ini（老版数据目录里的 server*.ini 会被 BrandProfile 一并搬过来）→ 本机默认值。
    ///   环境变量：PROGRAM_SERVER_HOST / PROGRAM_SERVER_PORT / PROGRAM_PATCH_ROOT / PROGRAM_SERVER_ALT_HOST / PROGRAM_SAVE_SIGN_KEY
    ///   server.ini：每行 key=value（# 或 ; 开头为注释，[节] 忽略），键 host / port / patch_root / alt_host / sign_key
    ///   默认：127.0.0.1:19000，补丁服 http://127.0.0.1:19100
    /// Active = 本机确实给了地址配置（环境变量或 server.ini）；没给时 Current 就是默认值。
    /// </summary>
    public static class ServerAddressConfig
    {
        public const string IniFileName = "server.ini";

        private static readonly object _lock = new object();
        private static Dictionary<string, string> _ini;
        private static ServerAddress _current;
        private static bool _active;
        /// <summary>
        /// The single background load started by Prepare; later Prepare calls wait on this same
        /// task instead of starting another one.
        /// </summary>
        private static Task _loading;
        /// <summary>
        /// persistentDataPath is captured by Prepare so that ReadIni, when it runs on the worker
        /// task, uses this value instead of calling Application.persistentDataPath.
        /// </summary>
        private static string _dataPath;

        public static bool Active
        {
            get { EnsureLoaded(); return _active; }
        }

        public static ServerAddress Current
        {
            get { EnsureLoaded(); return _current; }
        }

        /// <summary>协程：读好地址配置（文件读在后台线程，主线程只等结果）。读过一次就直接结束。</summary>
        public static IEnumerator Prepare()
        {
            // Checked without the lock: a non-null _current means EnsureLoaded has finished, so
            // there is nothing to wait for.
            if (_current != null) yield break;
            Task loading;
            lock (_lock)
            {
                if (_dataPath == null) _dataPath = Application.persistentDataPath;
                if (_loading == null) _loading = Task.Run(() => EnsureLoaded());
                loading = _loading;
            }
            while (!loading.IsCompleted) yield return null;
            // A fault is only logged. EnsureLoaded then runs here on the coroutine's thread and
            // fills _current if the worker did not.
            if (loading.IsFaulted) Debug.LogWarning("[Server] 读取地址配置失败，改用默认地址：" + loading.Exception.GetBaseException().Message);
            EnsureLoaded();
        }

        /// <summary>在 owner 上跑 Prepare，等它结束（联网前调用）。</summary>
        public static Task EnsureReadyAsync(MonoBehaviour owner)
        {
            if (_current != null) return Task.CompletedTask;
            // A coroutine cannot be started on a missing or inactive owner, so the configuration
            // is loaded synchronously on the caller's thread instead.
            if (owner == null || !owner.isActiveAndEnabled)
            {
                EnsureLoaded();
                return Task.CompletedTask;
            }
            // Completed by PrepareThen after Prepare has finished, so awaiting code resumes only
            // once Current is set.
            var done = new TaskCompletionSource<bool>();
            owner.StartCoroutine(PrepareThen(done));
            return done.Task;
        }

        private static IEnumerator PrepareThen(TaskCompletionSource<bool> done)
        {
            yield return Prepare();
            done.TrySetResult(true);
        }

        /// <summary>读一项设置：环境变量优先，其次 server.ini 的键，都没有返回 fallback。</summary>
        internal static string Setting(string envName, string iniKey, string fallback)
        {
            string value = Environment.GetEnvironmentVariable(envName);
            if (!string.IsNullOrWhiteSpace(value)) return value.Trim();
            Dictionary<string, string> ini;
            // EnsureLoaded calls Setting while it already holds _lock. C# lock is re-entrant for
            // the same thread, so this nested lock does not block.
            lock (_lock) ini = _ini ?? (_ini = ReadIni());
            if (ini.TryGetValue(iniKey, out value) && !string.IsNullOrWhiteSpace(value)) return value;
            return fallback;
        }

        private static void EnsureLoaded()
        {
            if (_current != null) return;
            lock (_lock)
            {
                if (_current != null) return;
                if (_ini == null) _ini = ReadIni();
                // Any parsed ini key counts as a given configuration, even one unrelated to the
                // address. Among environment variables only host, port and patch root count, so an
                // alternate host alone leaves Active false.
                bool given = _ini.Count > 0
                    || !string.IsNullOrWhiteSpace(Environment.GetEnvironmentVariable("PROGRAM_SERVER_HOST"))
                    || !string.IsNullOrWhiteSpace(Environment.GetEnvironmentVariable("PROGRAM_SERVER_PORT"))
                    || !string.IsNullOrWhiteSpace(Environment.GetEnvironmentVariable("PROGRAM_PATCH_ROOT"));
                var address = new ServerAddress
                {
                    Host = Setting("PROGRAM_SERVER_HOST", "host", ServerConfig.DefaultHost),
                    Root = Setting("PROGRAM_PATCH_ROOT", "patch_root", ServerConfig.DefaultPatchRoot).TrimEnd('/'),
                    AltHost = Setting("PROGRAM_SERVER_ALT_HOST", "alt_host", null)
                };
                int port;
                // The empty fallback makes TryParse fail, so a missing port, "abc", 0 or 70000 all
                // end up as DefaultPort.
                if (!int.TryParse(Setting("PROGRAM_SERVER_PORT", "port", ""), out port) || port <= 0 || port > 65535)
                    port = ServerConfig.DefaultPort;
                address.Port = port;
                if (address.AltHost == address.Host) address.AltHost = null;
                _active = given;
                // _current is published last, after _active, because the unlocked checks treat a
                // non-null _current as a complete load.
                _current = address;
            }
        }

        private static Dictionary<string, string> ReadIni()
        {
            // Keys are case-insensitive. A missing file gives an empty dictionary; on an exception
            // a warning is logged and the entries gathered so far are returned, possibly none.
            var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            try
            {
                string path = Path.Combine(_dataPath ?? Application.persistentDataPath, IniFileName);
                if (!File.Exists(path)) return values;
                foreach (string raw in File.ReadAllLines(path))
                {
                    string line = raw.Trim();
                    if (line.Length == 0 || line[0] == '#' || line[0] == ';' || line[0] == '[') continue;
                    int eq = line.IndexOf('=');
                    if (eq <= 0) continue;
                    values[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
                }
            }
            catch (Exception e)
            {
                Debug.LogWarning("[Server] server.ini 读取失败（改用环境变量/默认地址）：" + e.Message);
            }
            return values;
        }
    }

    /// <summary>
    /// 服务器地址的统一出口：账号服主机/端口、CDN/补丁根，以及「公网地址 → 本机配置地址」的改写。
    /// 发布包里写死的公网补丁服（HotfixUpdater.BootstrapPatchRoot 里那个 203.0.113.12）只用来识别并改写成
    /// 配置里的补丁根，本类从不连接它。
    /// </summary>
    public static class ServerConfig
    {
        public const string DefaultHost = "127.0.0.1";
        public const int DefaultPort = 19000;
        public const string DefaultPatchRoot = "http://127.0.0.1:19100";
        /// <summary>
        /// Only compared against in this class: hosts and patch URLs that point at it are rewritten
        /// to the configured ones.
        /// </summary>
        private const string ReleaseHost = "203.0.113.12";

        // 上次实际连通的是备用主机 → 之后优先用它
        private static volatile bool _preferAlt;

        public static string ServerHost => ServerAddressConfig.Current.Host;
        public static int ServerPort => ServerAddressConfig.Current.Port;
        public static string CdnRoot => ServerAddressConfig.Current.Root;

        /// <summary>主机（或 URL 里的主机）解析成实际使用的主机：发布包的公网主机、空值 → 配置的主机。</summary>
        public static string ResolvePublicHost(string url)
        {
            string host = HostOf(url);
            // The port is dropped, so "h:19000" resolves to "h". An empty input or the release
            // host yields the configured host.
            if (string.IsNullOrEmpty(host) || host == ReleaseHost) return ServerHost;
            return host;
        }

        /// <summary>URL 解析成实际使用的 URL：发布包的公网补丁服前缀换成配置的补丁根；空值 → 补丁根。不带尾斜杠。</summary>
        public static string ResolvePublicUrl(string url)
        {
            if (string.IsNullOrWhiteSpace(url)) return CdnRoot;
            url = url.Trim().TrimEnd('/');
            int start, end;
            if (!Authority(url, out start, out end)) return url;
            if (HostOf(url) != ReleaseHost) return url;
            return CdnRoot + url.Substring(end);
        }

        /// <summary>优先使用的主机：解析后，若上次是备用主机连通的就换成备用主机。</summary>
        public static string PreferredPublicHost(string host)
        {
            string resolved = ResolvePublicHost(host);
            string alt = ServerAddressConfig.Current.AltHost;
            // The swap happens only when the resolved host is the configured main host, so any
            // other host passed in is not redirected.
            if (_preferAlt && !string.IsNullOrEmpty(alt) && resolved == ServerHost) return alt;
            return resolved;
        }

        /// <summary>优先使用的 URL：解析后，若上次是备用主机下载成功的就换成备用主机。</summary>
        public static string PreferredPublicUrl(string url)
        {
            string resolved = ResolvePublicUrl(url);
            string alt = ServerAddressConfig.Current.AltHost;
            if (_preferAlt && !string.IsNullOrEmpty(alt) && HostOf(resolved) == ServerHost) return ReplaceHost(resolved, alt);
            return resolved;
        }

        /// <summary>同一资源在另一台主机（主↔备）上的 URL；没配备用主机或不是本服的地址时返回 null。</summary>
        public static string AlternatePublicUrl(string url)
        {
            string alt = ServerAddressConfig.Current.AltHost;
            if (string.IsNullOrEmpty(alt) || string.IsNullOrEmpty(url)) return null;
            string host = HostOf(url);
            // Maps both ways: a URL on the main host moves to the alternate host, and one on the
            // alternate host moves back to the main host.
            if (host == ServerHost) return ReplaceHost(url, alt);
            if (host == alt) return ReplaceHost(url, ServerHost);
            return null;
        }

        /// <summary>记下这次下载成功用的主机，之后优先用它。</summary>
        public static void ObserveSuccessfulPublicUrl(string url)
        {
            Observe(HostOf(url));
        }

        /// <summary>先连 host，失败再连它的备用主机；返回实际连上的主机，都失败返回 null。</summary>
        public static async Task<string> ConnectWithFallbackAsync(string host, int port, Func<string, int, Task<bool>> connect)
        {
            string first = ResolvePublicHost(host);
            string alt = ServerAddressConfig.Current.AltHost;
            // The second try is the other member of the main/alternate pair. A host outside that
            // pair, or a missing alternate host, gets no fallback.
            string second = string.IsNullOrEmpty(alt) ? null : first == alt ? ServerHost : first == ServerHost ? alt : null;
            if (await connect(first, port))
            {
                Observe(first);
                return first;
            }
            if (string.IsNullOrEmpty(second) || second == first) return null;
            Debug.LogWarning("[Server] " + first + ":" + port + " 连接失败，改用备用主机 " + second);
            if (await connect(second, port))
            {
                Observe(second);
                return second;
            }
            return null;
        }

        /// <summary>启动自检：地址配置完整可用，否则打日志说明并按默认值处理。</summary>
        public static void SelfCheck()
        {
            ServerAddress a = ServerAddressConfig.Current;
            var problems = new List<string>();
            // Any ":" in the host fails this check, so a host with a port appended is rejected and
            // reset to DefaultHost below.
            if (string.IsNullOrWhiteSpace(a.Host) || a.Host.Contains("/") || a.Host.Contains(":")) problems.Add("主机名无效：" + a.Host);
            if (a.Port <= 0 || a.Port > 65535) problems.Add("端口无效：" + a.Port);
            int start, end;
            if (!Authority(a.Root, out start, out end)) problems.Add("补丁根不是 http(s) 地址：" + a.Root);
            if (a.Host == ReleaseHost || HostOf(a.Root) == ReleaseHost) problems.Add("配置指向了发布包的公网地址，已改回本机配置");
            // Fixes are written into the same ServerAddress object that Current returns, so every
            // later reader sees the defaults.
            if (problems.Count > 0)
            {
                Debug.LogWarning("[Server] 地址配置有问题：" + string.Join("；", problems) + " → 有问题的项使用默认值");
                if (string.IsNullOrWhiteSpace(a.Host) || a.Host.Contains("/") || a.Host.Contains(":") || a.Host == ReleaseHost) a.Host = DefaultHost;
                if (a.Port <= 0 || a.Port > 65535) a.Port = DefaultPort;
                if (!Authority(a.Root, out start, out end) || HostOf(a.Root) == ReleaseHost) a.Root = DefaultPatchRoot;
            }
            Debug.Log("[Server] 账号服 " + a.Host + ":" + a.Port + "，补丁服 " + a.Root
                + (string.IsNullOrEmpty(a.AltHost) ? "" : "，备用主机 " + a.AltHost)
                + (ServerAddressConfig.Active ? "（来自本机配置）" : "（默认）"));
        }

        private static void Observe(string host)
        {
            string alt = ServerAddressConfig.Current.AltHost;
            if (string.IsNullOrEmpty(alt) || string.IsNullOrEmpty(host)) return;
            if (host == alt) _preferAlt = true;
            else if (host == ServerHost) _preferAlt = false;
        }

        // "scheme://authority/..." 中 authority 的起止位置；不是 http(s) URL 返回 false
        private static bool Authority(string url, out int start, out int end)
        {
            start = end = 0;
            if (string.IsNullOrEmpty(url)) return false;
            int sep = url.IndexOf("://", StringComparison.Ordinal);
            if (sep <= 0) return false;
            string scheme = url.Substring(0, sep);
            if (!scheme.Equals("http", StringComparison.OrdinalIgnoreCase) && !scheme.Equals("https", StringComparison.OrdinalIgnoreCase)) return false;
            start = sep + 3;
            end = url.IndexOfAny(new[] { '/', '?', '#' }, start);
            if (end < 0) end = url.Length;
            return end > start;
        }

        // URL 或 "host" / "host:port" 里的主机名
        private static string HostOf(string value)
        {
            if (string.IsNullOrWhiteSpace(value)) return "";
            value = value.Trim();
            int start, end;
            // Non-URL input is taken as the authority itself. User info before the last "@" is
            // dropped, a bracketed IPv6 literal like "[::1]:80" yields "::1", and otherwise the
            // text from the first ":" on is cut.
            string authority = Authority(value, out start, out end) ? value.Substring(start, end - start) : value;
            int at = authority.LastIndexOf('@');
            if (at >= 0) authority = authority.Substring(at + 1);
            if (authority.StartsWith("[", StringComparison.Ordinal))
            {
                int close = authority.IndexOf(']');
                return close > 0 ? authority.Substring(1, close - 1) : authority;
            }
            int colon = authority.IndexOf(':');
            return colon >= 0 ? authority.Substring(0, colon) : authority;
        }

        private static string ReplaceHost(string url, string host)
        {
            int start, end;
            if (!Authority(url, out start, out end)) return url;
            string authority = url.Substring(start, end - start);
            string old = HostOf(url);
            int at = authority.IndexOf(old, StringComparison.Ordinal);
            if (at < 0) return url;
            return url.Substring(0, start) + authority.Substring(0, at) + host + authority.Substring(at + old.Length) + url.Substring(end);
        }
    }
}
