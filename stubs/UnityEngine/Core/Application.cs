// Stand-in for Unity's UnityEngine.Application: Quit only raises a flag the host reads; OpenURL does nothing.
namespace UnityEngine
{
    public static class Application
    {
        // Stand-in only: set by Quit(), read by the host.
        public static bool QuitRequested { get; private set; }

        public static string persistentDataPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "persistent");
        public static bool runInBackground;

        public static bool isEditor
        {
            get { return false; }
        }

        public static void Quit()
        {
            QuitRequested = true;
        }

        public static void OpenURL(string url)
        {
        }

        internal static void ResetAll()
        {
            QuitRequested = false;
            runInBackground = false;
        }
    }
}
