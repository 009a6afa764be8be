// Stand-in for the game's servers (not rebuildable here): one program that runs the TCP game server and the HTTP
// patch root on 127.0.0.1 only. It keeps accounts, tokens, zones, archives and the rest in a JSON file and answers
// every op the client sends with data computed from what it was sent; it is not the real game's rules.
// Settings (environment variables): PROGRAM_SERVER_PORT (TCP, default 19000), PROGRAM_PATCH_PORT (HTTP, default 19100),
// PROGRAM_UDP_PORT (movement side channel, default 19001), PROGRAM_SERVER_DATA (state folder, default ./server-data), PROGRAM_HOTFIX_DLL (the hot-update DLL to serve,
// default: the GameHotfix build in this checkout), PROGRAM_PATCH_DIR (extra files of the patch root, default
// stubs/Server/patch), PROGRAM_START_DIAMONDS (diamonds of a new account, default 0), PROGRAM_SERVER_RESOURCES (the game
// data the server prices from, default src/Assets/Resources), PROGRAM_SAVE_SIGN_KEY (the cloud-save signing key),
// PROGRAM_ZONES (the zones of the server list, "name[@port];...", default one zone "1区 本机" on the game port).
using System;
using System.IO;
using System.Threading;

namespace ProgramServer
{
    static class Program
    {
        static int Main(string[] args)
        {
            Console.OutputEncoding = System.Text.Encoding.UTF8;
            int tcpPort = Setting("PROGRAM_SERVER_PORT", 19000);
            int httpPort = Setting("PROGRAM_PATCH_PORT", 19100);
            string dataDir = Environment.GetEnvironmentVariable("PROGRAM_SERVER_DATA") ?? Path.Combine(Environment.CurrentDirectory, "server-data");
            Directory.CreateDirectory(dataDir);

            var store = Store.Load(Path.Combine(dataDir, "state.json"));
            var game = new GameServer(store, tcpPort);
            var patch = new PatchRoot(httpPort, FindRepoRoot());
            game.Start();
            game.StartUdp();
            patch.Start();
            Console.WriteLine("game server on 127.0.0.1:" + tcpPort + ", patch root on http://127.0.0.1:" + httpPort + "/ (data: " + dataDir + ")");
            var quit = new ManualResetEventSlim();
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; quit.Set(); };
            quit.Wait();
            store.Save();
            return 0;
        }

        internal static int Setting(string name, int fallback)
        {
            return int.TryParse(Environment.GetEnvironmentVariable(name), out var v) ? v : fallback;
        }

        static string FindRepoRoot()
        {
            for (var d = new DirectoryInfo(AppContext.BaseDirectory); d != null; d = d.Parent)
                if (File.Exists(Path.Combine(d.FullName, "Program.sln"))) return d.FullName;
            return Environment.CurrentDirectory;
        }
    }
}
