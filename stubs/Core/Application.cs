// Stand-in for UnityEngine.Application, Screen, Cursor and QualitySettings (Unity engine): plain values the host can set and read.
using System;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17, Switch = 32 }

    public static partial class Application
    {
        public static bool isPlaying => true;
        public static bool isEditor => false;
        public static bool isFocused { get; internal set; } = true;
        public static int targetFrameRate { get; set; } = -1;
        public static string productName { get; internal set; } = "Soldanex";
        public static string companyName { get; internal set; } = "Soldanex";
        public static string version { get; internal set; } = "1.0";
        public static RuntimePlatform platform { get; internal set; } = RuntimePlatform.LinuxPlayer;
        public static string persistentDataPath { get; internal set; } = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "soldanex-persistent");
        public static string dataPath { get; internal set; } = AppContext.BaseDirectory;
        public static string streamingAssetsPath => System.IO.Path.Combine(dataPath, "StreamingAssets");

        public static void Quit() => Host.quitRequested = true;
        public static void Quit(int exitCode) => Host.quitRequested = true;
        public static void OpenURL(string url) => Host.openedUrls.Add(url);
    }

    public static partial class Screen
    {
        public static int width { get; internal set; } = 1920;
        public static int height { get; internal set; } = 1080;
        public static float dpi { get; internal set; } = 96f;
        public static bool fullScreen { get; set; }
    }

    public enum CursorLockMode { None = 0, Locked = 1, Confined = 2 }

    public static partial class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
    }

    public static partial class QualitySettings
    {
        static int sLevel;
        public static string[] names { get; internal set; } = { "Low", "Medium", "High" };
        public static int GetQualityLevel() => sLevel;
        public static void SetQualityLevel(int index) => sLevel = index;
        public static void SetQualityLevel(int index, bool applyExpensiveChanges) => sLevel = index;
        public static int vSyncCount { get; set; } = 1;
        internal static void Clear() => sLevel = 0;
    }
}
