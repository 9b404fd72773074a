/*
 * A settings asset holding save paths, a texture suffix, and the default space and texture size
 * for palette swaps.
 */
using UnityEngine;

public class PaletteSwapSettings : ScriptableObject
{
    /// <summary>
    /// Sets the same values as the field initializers.
    /// </summary>
    public PaletteSwapSettings()
    {
        SaveSettingSet = false;
        SaveTextureInSameDirectory = false;
        TextureSuffix = "_T3D";
        SwapsSavePath = string.Empty;
        TexturesSavePath = string.Empty;
        DefaultSpace = PaletteSwapSpace.PROJECT;
        DefaultSwapTextureSize = 12;
    }

    /// <summary>
    /// Static, so Unity does not serialize it with the asset.
    /// </summary>
    public static PaletteSwapSettings Instance;
    public bool SaveSettingSet = false;
    public bool SaveTextureInSameDirectory = false;
    public string TextureSuffix = "_T3D";
    public string SwapsSavePath = string.Empty;
    public string TexturesSavePath = string.Empty;
    public PaletteSwapSpace DefaultSpace = PaletteSwapSpace.PROJECT;
    public int DefaultSwapTextureSize = 12;
}
