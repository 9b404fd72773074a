/*
 * Sets the normal cursor on Start and offers a static switch between the normal and disabled
 * cursor textures.
 */
using UnityEngine;

public class SetCursorTexture : MonoBehaviour
{
    public Texture2D cursorTexture;
    public Texture2D cursorTextureDisabled;
    public CursorMode cursorMode = CursorMode.Auto;
    public Vector2 hotSpot = Vector2.zero;

    public static SetCursorTexture Instance;
    /// <summary>
    /// Holds the last state applied, so repeated calls with the same value skip SetCursor. Calls
    /// made before Start sets Instance do nothing.
    /// </summary>
    private static bool _last;

    private void Start()
    {
        Cursor.SetCursor(cursorTexture, hotSpot, cursorMode);
        Instance = this;
    }

    public static void SetEnabled(bool enabled)
    {
        if (Instance != null)
        {
            if (_last != enabled)
            {
                _last = enabled;
                Cursor.SetCursor(enabled ? Instance.cursorTexture : Instance.cursorTextureDisabled, Instance.hotSpot, Instance.cursorMode);
            }
        }
    }

    private void Update()
    {
    }
}
