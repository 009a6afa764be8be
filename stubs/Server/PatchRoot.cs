// Part of the game-server stand-in: the HTTP patch root on 127.0.0.1. It serves version.json (HotfixManifest:
// appVersion, resVersion, codeVersion, files with path, md5 and size) for the hot-update DLL, the DLL itself, and
// the YooAsset package folder HunterGame/<platform>/ (HunterGame.version, HunterGame_<version>.json and the files),
// made from stubs/Server/patch/HunterGame (the hot content HotConfig.json) at start and again at each version request,
// so an edit of that folder reaches the game at its next start. The DLL's codeVersion is the build number of its
// assembly version.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace ProgramServer
{
    class PatchRoot
    {
        const string Package = "HunterGame";
        static readonly string[] Platforms = { "StandaloneWindows64", "Android", "iOS", "StandaloneOSX" };
        readonly int m_Port;
        readonly string m_PatchDir;
        readonly Dictionary<string, byte[]> m_Files = new Dictionary<string, byte[]>(StringComparer.Ordinal);

        public PatchRoot(int port, string repoRoot)
        {
            m_Port = port;
            AddHotfix(repoRoot);
            m_PatchDir = Environment.GetEnvironmentVariable("PROGRAM_PATCH_DIR") ?? Path.Combine(repoRoot, "stubs", "Server", "patch");
            AddPackage(m_PatchDir);
        }

        static string Md5(byte[] b) { return Convert.ToHexString(MD5.HashData(b)).ToLowerInvariant(); }

        void AddHotfix(string repoRoot)
        {
            var dll = Environment.GetEnvironmentVariable("PROGRAM_HOTFIX_DLL")
                      ?? Path.Combine(repoRoot, "src", "Hotfix", "GameHotfix", "bin", "Debug", "net10.0", "GameHotfix.dll");
            if (!File.Exists(dll))
            {
                Console.WriteLine("patch root: no hot-update DLL at " + dll + " (build Program.sln first); version.json lists no file");
                m_Files["version.json"] = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new { appVersion = "0.1", resVersion = 0, codeVersion = 0, files = new object[0] }));
                return;
            }
            var bytes = File.ReadAllBytes(dll);
            int code = AssemblyName.GetAssemblyName(dll).Version.Build;
            string path = "hotfix/GameHotfix_" + code + ".dll";
            m_Files[path] = bytes;
            var manifest = new
            {
                appVersion = "0.1", resVersion = code, codeVersion = code,
                files = new[] { new { path, md5 = Md5(bytes), size = bytes.Length, codeVersion = code } }
            };
            m_Files["version.json"] = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(manifest, Formatting.Indented));
            Console.WriteLine("patch root: hot-update DLL v" + code + " (" + bytes.Length + " bytes)");
        }

        /// <summary>The YooAsset package: every file under patch/HunterGame is an asset addressed by its file name
        /// without extension; the version is a hash of the contents.</summary>
        void AddPackage(string dir)
        {
            var root = Path.Combine(dir, Package);
            var files = Directory.Exists(root) ? Directory.GetFiles(root, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal).ToArray() : new string[0];
            var assets = new List<object>();
            var blobs = new Dictionary<string, byte[]>();
            using (var all = IncrementalHash.CreateHash(HashAlgorithmName.MD5))
            {
                foreach (var f in files)
                {
                    var rel = Path.GetRelativePath(root, f).Replace('\\', '/');
                    var b = File.ReadAllBytes(f);
                    blobs[rel] = b;
                    all.AppendData(Encoding.UTF8.GetBytes(rel));
                    all.AppendData(b);
                    assets.Add(new { address = Path.GetFileNameWithoutExtension(rel), file = rel, size = b.Length, md5 = Md5(b) });
                }
                var version = Convert.ToHexString(all.GetHashAndReset()).Substring(0, 8).ToLowerInvariant();
                var manifest = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new { assets }, Formatting.Indented));
                foreach (var p in Platforms)
                {
                    string baseDir = Package + "/" + p + "/";
                    m_Files[baseDir + Package + ".version"] = Encoding.UTF8.GetBytes(version);
                    m_Files[baseDir + Package + "_" + version + ".json"] = manifest;
                    foreach (var kv in blobs) m_Files[baseDir + kv.Key] = kv.Value;
                }
                Console.WriteLine("patch root: package " + Package + " v" + version + " with " + assets.Count + " assets");
            }
        }

        public void Start()
        {
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + m_Port + "/");
            listener.Start();
            Task.Run(async () =>
            {
                while (true)
                {
                    var ctx = await listener.GetContextAsync();
                    var path = Uri.UnescapeDataString(ctx.Request.Url.AbsolutePath.TrimStart('/'));
                    if (path.EndsWith("/" + Package + ".version", StringComparison.Ordinal)) AddPackage(m_PatchDir);
                    if (m_Files.TryGetValue(path, out var body))
                    {
                        ctx.Response.StatusCode = 200;
                        ctx.Response.ContentLength64 = body.Length;
                        await ctx.Response.OutputStream.WriteAsync(body, 0, body.Length);
                    }
                    else ctx.Response.StatusCode = 404;
                    ctx.Response.Close();
                }
            });
        }
    }
}
