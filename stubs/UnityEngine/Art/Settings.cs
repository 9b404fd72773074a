// Stand-in for Unity's UnityEngine.QualitySettings, RenderSettings (with FogMode) and GUIUtility: values held.
namespace UnityEngine
{
    public enum FogMode
    {
        Linear = 1,
        Exponential = 2
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; } = 1;
    }

    public static class RenderSettings
    {
        public static Color ambientLight { get; set; }
        public static float ambientIntensity { get; set; } = 1f;
        public static Color fogColor { get; set; }
        public static float fogStartDistance { get; set; }
        public static float fogEndDistance { get; set; } = 300f;
        public static FogMode fogMode { get; set; } = FogMode.Linear;
        public static float fogDensity { get; set; } = 0.01f;
    }

    public class GUIUtility
    {
        /// <summary>
        /// The text is held in memory only, whereas Unity's reads and writes the system clipboard.
        /// </summary>
        public static string systemCopyBuffer { get; set; } = "";
    }
}
