// Stand-in for UnityEngine's Screen, Display, Resolution, DisplayInfo and SystemInfo. There is no window: the
// "screen" is a simulated desktop (1920x1080 unless the setting UNITY_DISPLAY=WIDTHxHEIGHT says otherwise) holding a
// simulated game window whose size and position the game sets. SystemInfo describes this machine (no GPU).
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
    }

    public struct DisplayInfo
    {
        public int width;
        public int height;
        public RectInt workArea;
    }

    public sealed class Display
    {
        static readonly Display s_Main = new Display();
        Display() { }

        public static Display main { get { return s_Main; } }
        public int systemWidth { get { return Screen.DisplayWidth; } }
        public int systemHeight { get { return Screen.DisplayHeight; } }
    }

    public static class Screen
    {
        static int s_DisplayW, s_DisplayH;
        static int s_Width = 1280, s_Height = 720;
        static bool s_FullScreen;
        static Vector2Int s_WindowPosition;

        static void EnsureDisplay()
        {
            if (s_DisplayW > 0) return;
            s_DisplayW = 1920;
            s_DisplayH = 1080;
            var setting = Environment.GetEnvironmentVariable("UNITY_DISPLAY");
            var parts = string.IsNullOrEmpty(setting) ? new string[0] : setting.ToLowerInvariant().Split('x');
            if (parts.Length == 2 && int.TryParse(parts[0], out int w) && int.TryParse(parts[1], out int h) && w > 0 && h > 0)
            {
                s_DisplayW = w;
                s_DisplayH = h;
            }
        }
        internal static int DisplayWidth { get { EnsureDisplay(); return s_DisplayW; } }
        internal static int DisplayHeight { get { EnsureDisplay(); return s_DisplayH; } }

        /// <summary>The game window's client size (the whole display when full screen).</summary>
        public static int width { get { return s_FullScreen ? DisplayWidth : s_Width; } }
        public static int height { get { return s_FullScreen ? DisplayHeight : s_Height; } }
        public static bool fullScreen { get { return s_FullScreen; } }

        public static Resolution currentResolution
        {
            get { return new Resolution { width = DisplayWidth, height = DisplayHeight }; }
        }

        public static DisplayInfo mainWindowDisplayInfo
        {
            get
            {
                return new DisplayInfo { width = DisplayWidth, height = DisplayHeight, workArea = new RectInt(0, 0, DisplayWidth, DisplayHeight) };
            }
        }

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            if (width <= 0 || height <= 0) throw new ArgumentException("Screen.SetResolution: invalid size " + width + "x" + height);
            s_Width = width;
            s_Height = height;
            s_FullScreen = fullscreen;
        }

        /// <summary>Moves the simulated window (its top-left corner, in display pixels); done at once.</summary>
        public static AsyncOperation MoveMainWindowTo(ref DisplayInfo display, Vector2Int position)
        {
            s_WindowPosition = position;
            var op = new AsyncOperation();
            op.Complete();
            return op;
        }
    }

    public static class SystemInfo
    {
        static string s_DeviceId;

        /// <summary>No graphics device: nothing is rendered here (as in Unity's -nographics mode).</summary>
        public static Rendering.GraphicsDeviceType graphicsDeviceType { get { return Rendering.GraphicsDeviceType.Null; } }

        /// <summary>The largest texture a Texture2D accepts here (Unity's common desktop limit).</summary>
        public static int maxTextureSize { get { return 16384; } }

        /// <summary>A stable id for this machine and data folder: SHA-1 (hex) of the machine id and persistentDataPath.</summary>
        public static string deviceUniqueIdentifier
        {
            get
            {
                if (s_DeviceId != null) return s_DeviceId;
                string machine = Environment.MachineName;
                foreach (var f in new[] { "/etc/machine-id", "/var/lib/dbus/machine-id" })
                {
                    try
                    {
                        if (File.Exists(f)) { machine = File.ReadAllText(f).Trim(); break; }
                    }
                    catch (IOException) { }
                    catch (UnauthorizedAccessException) { }
                }
                using (var sha = SHA1.Create())
                {
                    var hash = sha.ComputeHash(Encoding.UTF8.GetBytes(machine + "|" + Application.persistentDataPath));
                    var sb = new StringBuilder();
                    foreach (var b in hash) sb.Append(b.ToString("x2"));
                    s_DeviceId = sb.ToString();
                }
                return s_DeviceId;
            }
        }
    }
}

namespace UnityEngine.Rendering
{
    public enum GraphicsDeviceType { Null = 4 }
}
