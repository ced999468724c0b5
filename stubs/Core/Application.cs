// Stand-in for UnityEngine.Application, Screen, Cursor and QualitySettings (Unity engine): plain values the host can set and read.
namespace UnityEngine
{
    public static partial class Application
    {
        /// <summary>
        /// Fixed true here; Unity gives false in the editor outside play mode.
        /// </summary>
        public static bool isPlaying => true;
        public static bool isFocused { get; internal set; } = true;
        public static int targetFrameRate { get; set; } = -1;
        public static string productName { get; internal set; } = "Soldanex";

        public static void Quit() => Host.quitRequested = true;
        public static void OpenURL(string url) => Host.openedUrls.Add(url);
    }

    public static partial class Screen
    {
        public static int width { get; internal set; } = 1920;
        public static int height { get; internal set; } = 1080;
        public static float dpi { get; internal set; } = 96f;
    }

    public static partial class Cursor
    {
        public static bool visible { get; set; } = true;
    }

    public static partial class QualitySettings
    {
        static int sLevel;
        public static int GetQualityLevel() => sLevel;
        public static void SetQualityLevel(int index) => sLevel = index;
        internal static void Clear() => sLevel = 0;
    }
}
