/*
 * An asset made from the Create menu, holding paired Initial and Transfer colors, a 3D texture,
 * its size and a space setting.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New Palette Swap", menuName = "Palette Swap", order = 1)]
public class PaletteSwap : ScriptableObject
{
    /// <summary>
    /// A new asset starts with white and black pairs, size 12, not yet initialized, in PROJECT
    /// space.
    /// </summary>
    public PaletteSwap()
    {
        Initial = new Color[] { Color.white, Color.black };
        Transfer = new Color[] { Color.white, Color.black };
        Initialized = false;
        SwapTextureSize = 12;
        Space = PaletteSwapSpace.PROJECT;
    }

    public bool Initialized;
    public Color[] Initial;
    public Color[] Transfer;
    public Texture3D Texture3D;
    public int SwapTextureSize;
    public PaletteSwapSpace Space;
}
