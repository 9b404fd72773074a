// Stand-in for Unity's UnityEngine.Cursor and CursorMode: the cursor texture and visibility are held.
namespace UnityEngine
{
    public enum CursorMode
    {
        Auto = 0
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;

        internal static Texture2D texture;
        internal static Vector2 hotspot;

        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode)
        {
            Cursor.texture = texture;
            Cursor.hotspot = hotspot;
        }
    }
}
