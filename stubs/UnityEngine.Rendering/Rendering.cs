// Stand-in for Unity's UnityEngine.Rendering: ShadowCastingMode and DebugManager (values held).
namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        Off = 0,
        TwoSided = 2
    }

    public sealed class DebugManager
    {
        public static DebugManager instance { get; } = new DebugManager();

        public bool enableRuntimeUI { get; set; } = true;
    }
}
