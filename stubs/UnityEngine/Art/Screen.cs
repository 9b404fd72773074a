// Stand-in for Unity's UnityEngine.Screen, Resolution, DisplayInfo and FullScreenMode: a held 1920x1080 display.
namespace UnityEngine
{
    public enum FullScreenMode
    {
        ExclusiveFullScreen = 0,
        FullScreenWindow = 1,
        MaximizedWindow = 2,
        Windowed = 3
    }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
    }

    public struct DisplayInfo
    {
        public int width;
        public int height;
    }

    public static class Screen
    {
        private static FullScreenMode mode = FullScreenMode.FullScreenWindow;

        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;

        public static FullScreenMode fullScreenMode
        {
            get { return mode; }
            set { mode = value; }
        }

        public static bool fullScreen
        {
            get { return mode != FullScreenMode.Windowed; }
            set { mode = value ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed; }
        }

        public static Resolution[] resolutions
        {
            get
            {
                return new[]
                {
                    new Resolution { width = 1280, height = 720 },
                    new Resolution { width = 1600, height = 900 },
                    new Resolution { width = 1920, height = 1080 }
                };
            }
        }

        public static DisplayInfo mainWindowDisplayInfo
        {
            get { return new DisplayInfo { width = 1920, height = 1080 }; }
        }

        public static void SetResolution(int newWidth, int newHeight, FullScreenMode fullscreenMode)
        {
            // The change takes effect at once here, while Unity applies a resolution change only
            // after the current frame ends.
            width = newWidth;
            height = newHeight;
            mode = fullscreenMode;
        }
    }
}
