// Stand-in for UnityEngine.Application. The data folders are chosen by a setting: the environment variable
// PROGRAM_DATA (default: ~/.local/share/Program); persistentDataPath and dataPath live under it and are made on demand.
// streamingAssetsPath is the StreamingAssets folder copied beside the game at build.
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17 }

    public static class Application
    {
        static string Root
        {
            get
            {
                var root = Environment.GetEnvironmentVariable("PROGRAM_DATA");
                if (string.IsNullOrEmpty(root))
                    root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Program");
                return root;
            }
        }
        static string Made(string path) { Directory.CreateDirectory(path); return path; }

        public static string persistentDataPath { get { return Made(Path.Combine(Root, "persistent")); } }
        public static string dataPath { get { return Made(Path.Combine(Root, "data")); } }
        public static string streamingAssetsPath { get { return Path.Combine(AppContext.BaseDirectory, "StreamingAssets"); } }
        public static bool isPlaying { get { return true; } }
        public static bool isEditor { get { return false; } }
        public static bool isBatchMode { get { return false; } }
        /// <summary>
        /// Stays true even while EngineLoop.SetPaused(true) holds the game in the background; in
        /// Unity it tracks whether the player has focus.
        /// </summary>
        public static bool isFocused { get { return true; } }
        public static bool isMobilePlatform { get { return false; } }
        /// <summary>
        /// Fixed at WindowsPlayer on any system, whereas Unity reports the platform that is
        /// actually running.
        /// </summary>
        public static RuntimePlatform platform { get { return RuntimePlatform.WindowsPlayer; } }
        public static string version { get { return "0.1"; } }
        public static int targetFrameRate { get; set; } = -1;

        public static event Action quitting;
        public static event LogCallback logMessageReceived;
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static void Quit() { EngineLoop.QuitRequested = true; }
        internal static void RaiseQuitting() { quitting?.Invoke(); }
        internal static void RaiseLog(string condition, string stack, LogType type) { logMessageReceived?.Invoke(condition, stack, type); }
    }
}
