// Stand-in for Unity's UnityEngine.UI.ColorBlock: a Selectable's tint colours; the game only copies it whole.
namespace UnityEngine.UI
{
    public struct ColorBlock
    {
    }
}
