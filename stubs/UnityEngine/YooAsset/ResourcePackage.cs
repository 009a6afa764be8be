// Stand-in for YooAsset's ResourcePackage (host play mode). The package is a plain folder served over HTTP; the
// remote services name each file's URL. Layout of the folder:
//   <PackageName>.version            text: the current package version, e.g. "3"
//   <PackageName>_<version>.json     manifest: { "assets": [ { "address": "Hero", "file": "prefabs/Hero.prefab",
//                                                              "size": 1234, "md5": "<hex>" }, ... ] }
//                                    (size and md5 are optional; when given, cached and downloaded files are checked
//                                    and size counts in the downloader's byte totals)
//   <file>                           each asset file, at the relative path the manifest names
// Downloaded files and manifests are cached under Application.persistentDataPath/yoo/<PackageName>/. An address maps
// to an asset by its file: .prefab is a prefab view (see ViewLoader), .json/.txt/.xml/.bytes/.csv a TextAsset, any
// other file an art asset placeholder (Sprite, Texture2D...) named after the file. Addresses outside the manifest fail.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Networking;

namespace YooAsset
{
    internal sealed class PackageManifest
    {
        internal sealed class Entry
        {
            internal string address, file, md5;
            internal long size = -1;
        }

        internal readonly string version;
        internal readonly Dictionary<string, Entry> byAddress = new Dictionary<string, Entry>();

        internal PackageManifest(string version, string json)
        {
            this.version = version;
            foreach (JObject a in (JArray)JObject.Parse(json)["assets"] ?? new JArray())
            {
                var e = new Entry
                {
                    address = (string)a["address"],
                    file = (string)a["file"],
                    md5 = (string)a["md5"],
                    size = (long?)a["size"] ?? -1
                };
                if (string.IsNullOrEmpty(e.address) || string.IsNullOrEmpty(e.file)) throw new FormatException("manifest entry without address or file");
                byAddress[e.address] = e;
            }
        }
    }

    public class ResourcePackage
    {
        internal readonly string m_Name;
        readonly string m_CacheRoot;
        string m_BuildinRoot;
        IRemoteServices m_Remote;
        PackageManifest m_Manifest;
        readonly Dictionary<string, UnityEngine.Object> m_Loaded = new Dictionary<string, UnityEngine.Object>();

        internal ResourcePackage(string name)
        {
            m_Name = name;
            m_CacheRoot = Path.Combine(Application.persistentDataPath, "yoo", name);
        }

        public EOperationStatus InitializeStatus { get; private set; } = EOperationStatus.None;

        public InitializationOperation InitializeAsync(InitializeParameters parameters)
        {
            var op = new InitializationOperation();
            // Only host play mode parameters are accepted here, and any other parameters fail the
            // operation at once. YooAsset itself also initializes a package in its offline,
            // editor-simulate and web play modes.
            var host = parameters as HostPlayModeParameters;
            if (InitializeStatus == EOperationStatus.Succeed) op.Fail("Package " + m_Name + " is already initialized");
            else if (host == null) op.Fail("Unsupported play mode parameters");
            else if (host.CacheFileSystemParameters?.m_RemoteServices == null) op.Fail("Host play mode needs remote services");
            else if (host.BuildinFileSystemParameters != null
                     && !Directory.Exists(Path.Combine(host.BuildinFileSystemParameters.m_BuildinRoot, m_Name)))
                op.Fail("Built-in package folder not found: " + Path.Combine(host.BuildinFileSystemParameters.m_BuildinRoot, m_Name));
            else
            {
                m_Remote = host.CacheFileSystemParameters.m_RemoteServices;
                m_BuildinRoot = host.BuildinFileSystemParameters == null ? null : Path.Combine(host.BuildinFileSystemParameters.m_BuildinRoot, m_Name);
                Directory.CreateDirectory(m_CacheRoot);
                op.Succeed();
            }
            InitializeStatus = op.Status;
            return op;
        }

        public RequestPackageVersionOperation RequestPackageVersionAsync(bool appendTimeTicks = true, int timeout = 60)
        {
            var op = new RequestPackageVersionOperation();
            if (InitializeStatus != EOperationStatus.Succeed) { op.Fail("Package " + m_Name + " is not initialized"); return op; }
            string version = null;
            op.RunInBackground(async () =>
            {
                string query = appendTimeTicks ? "?" + DateTime.UtcNow.Ticks : "";
                var r = await Fetch(m_Name + ".version", query, timeout).ConfigureAwait(false);
                if (r.error != null) return r.error;
                version = System.Text.Encoding.UTF8.GetString(r.data).Trim();
                return version.Length == 0 ? "Package version file is empty" : null;
            }, () => op.PackageVersion = version);
            return op;
        }

        public UpdatePackageManifestOperation UpdatePackageManifestAsync(string packageVersion, int timeout = 60)
        {
            var op = new UpdatePackageManifestOperation();
            if (InitializeStatus != EOperationStatus.Succeed) { op.Fail("Package " + m_Name + " is not initialized"); return op; }
            PackageManifest manifest = null;
            op.RunInBackground(async () =>
            {
                string name = m_Name + "_" + packageVersion + ".json";
                string cached = Path.Combine(m_CacheRoot, name);
                string json;
                if (File.Exists(cached)) json = File.ReadAllText(cached);
                else
                {
                    var r = await Fetch(name, "", timeout).ConfigureAwait(false);
                    if (r.error != null) return r.error;
                    json = System.Text.Encoding.UTF8.GetString(r.data);
                }
                try { manifest = new PackageManifest(packageVersion, json); }
                catch (Exception ex) { return "Invalid manifest " + name + ": " + ex.Message; }
                if (!File.Exists(cached)) File.WriteAllText(cached, json);
                return null;
            }, () =>
            {
                m_Manifest = manifest;
                m_Loaded.Clear();
            });
            return op;
        }

        public DownloaderOperation CreateResourceDownloader(int downloadingMaxNumber, int failedTryAgain)
        {
            var files = new List<PackageManifest.Entry>();
            if (m_Manifest != null)
                foreach (var e in m_Manifest.byAddress.Values)
                    if (LocalFile(e) == null && files.All(f => f.file != e.file)) files.Add(e);
            var op = new DownloaderOperation(this, files, downloadingMaxNumber, failedTryAgain);
            if (m_Manifest == null) op.Fail("Package " + m_Name + " has no manifest");
            return op;
        }

        /// <summary>True when the manifest holds the address; throws while no manifest is loaded.</summary>
        public bool CheckLocationValid(string location)
        {
            if (m_Manifest == null) throw new InvalidOperationException("Package " + m_Name + " has no manifest");
            return !string.IsNullOrEmpty(location) && m_Manifest.byAddress.ContainsKey(location);
        }

        public AssetHandle LoadAssetSync<T>(string location) where T : UnityEngine.Object
        {
            var handle = new AssetHandle();
            var entry = Find(location, out string error);
            if (entry != null && LocalFile(entry) == null)
                error = Task.Run(() => DownloadFile(entry, 60)).GetAwaiter().GetResult();
            Complete(handle, entry, typeof(T), error);
            return handle;
        }

        public AssetHandle LoadAssetAsync<T>(string location) where T : UnityEngine.Object
        {
            var handle = new AssetHandle();
            var entry = Find(location, out string error);
            Task.Run(async () => entry != null && LocalFile(entry) == null ? await DownloadFile(entry, 60).ConfigureAwait(false) : error)
                .ContinueWith(t => WebTransfer.OnMainThread(() => Complete(handle, entry, typeof(T), t.IsFaulted ? t.Exception.GetBaseException().Message : t.Result)),
                    TaskScheduler.Default);
            return handle;
        }

        // ---- internals ----
        PackageManifest.Entry Find(string location, out string error)
        {
            error = null;
            if (m_Manifest == null) { error = "Package " + m_Name + " has no manifest"; return null; }
            if (location != null && m_Manifest.byAddress.TryGetValue(location, out var e)) return e;
            error = "Location not found in package " + m_Name + ": " + location;
            return null;
        }

        void Complete(AssetHandle handle, PackageManifest.Entry entry, Type type, string error)
        {
            UnityEngine.Object asset = null;
            if (error == null)
            {
                try { asset = BuildAsset(entry, type); }
                catch (Exception ex) { error = "Cannot load " + entry.address + ": " + ex.Message; }
                if (error == null && asset == null) error = "Asset " + entry.address + " (" + entry.file + ") is not a " + type.Name;
            }
            handle.Finish(asset, error);
        }

        UnityEngine.Object BuildAsset(PackageManifest.Entry entry, Type type)
        {
            string key = entry.address + "|" + type.FullName;
            if (m_Loaded.TryGetValue(key, out var cached) && UnityEngine.Object.IsAlive(cached)) return cached;
            string path = LocalFile(entry) ?? throw new FileNotFoundException("not downloaded", entry.file);
            string ext = Path.GetExtension(path).ToLowerInvariant();
            UnityEngine.Object asset = null;
            if (ext == ".prefab")
            {
                if (type == typeof(GameObject) || type == typeof(UnityEngine.Object))
                    asset = ViewLoader.LoadPrefab(path);
                else if (typeof(Component).IsAssignableFrom(type))
                    asset = ((GameObject)BuildAsset(entry, typeof(GameObject))).GetComponent(type);
            }
            else if (ext == ".json" || ext == ".txt" || ext == ".xml" || ext == ".bytes" || ext == ".csv")
            {
                if (type.IsAssignableFrom(typeof(TextAsset)))
                    asset = new TextAsset(File.ReadAllBytes(path)) { name = Path.GetFileNameWithoutExtension(path) };
            }
            else if (typeof(IArtAsset).IsAssignableFrom(type) && !type.IsAbstract)
            {
                asset = (UnityEngine.Object)Activator.CreateInstance(type, true);
                asset.name = Path.GetFileNameWithoutExtension(path);
            }
            if (asset != null) m_Loaded[key] = asset;
            return asset;
        }

        /// <summary>The valid local copy of the file (built-in folder first, then the cache), or null.</summary>
        internal string LocalFile(PackageManifest.Entry e)
        {
            if (m_BuildinRoot != null && Valid(Path.Combine(m_BuildinRoot, e.file), e)) return Path.Combine(m_BuildinRoot, e.file);
            string cached = Path.Combine(m_CacheRoot, e.file);
            return Valid(cached, e) ? cached : null;
        }

        static bool Valid(string path, PackageManifest.Entry e)
        {
            if (!File.Exists(path)) return false;
            if (e.size >= 0 && new FileInfo(path).Length != e.size) return false;
            return string.IsNullOrEmpty(e.md5) || string.Equals(Md5(File.ReadAllBytes(path)), e.md5, StringComparison.OrdinalIgnoreCase);
        }

        static string Md5(byte[] data)
        {
            return Convert.ToHexString(MD5.HashData(data)).ToLowerInvariant();
        }

        /// <summary>Downloads one file into the cache, checking size and md5; returns null or the error.</summary>
        internal async Task<string> DownloadFile(PackageManifest.Entry e, int timeout)
        {
            var r = await Fetch(e.file, "", timeout).ConfigureAwait(false);
            if (r.error != null) return r.error;
            if (e.size >= 0 && r.data.Length != e.size) return "Size mismatch for " + e.file + ": " + r.data.Length + "/" + e.size;
            if (!string.IsNullOrEmpty(e.md5) && !string.Equals(Md5(r.data), e.md5, StringComparison.OrdinalIgnoreCase))
                return "MD5 mismatch for " + e.file;
            string dest = Path.Combine(m_CacheRoot, e.file);
            Directory.CreateDirectory(Path.GetDirectoryName(dest));
            string tmp = dest + "." + Guid.NewGuid().ToString("N") + ".tmp";
            File.WriteAllBytes(tmp, r.data);
            File.Move(tmp, dest, true);
            return null;
        }

        /// <summary>GETs a package file from the main URL, then from the fallback URL when it differs.</summary>
        async Task<WebTransfer.Response> Fetch(string fileName, string query, int timeout)
        {
            string main = m_Remote.GetRemoteMainURL(fileName);
            var r = await WebTransfer.Get(main + query, timeout, CancellationToken.None).ConfigureAwait(false);
            if (r.error == null) return r;
            string fallback = m_Remote.GetRemoteFallbackURL(fileName);
            if (string.IsNullOrEmpty(fallback) || fallback == main) return r;
            return await WebTransfer.Get(fallback + query, timeout, CancellationToken.None).ConfigureAwait(false);
        }
    }
}
