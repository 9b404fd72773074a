// Stand-in for TextMeshPro's TMP_FontAsset and TMP_InputValidator: plain assets.
using System.Collections.Generic;
using UnityEngine;

namespace TMPro
{
    /// <summary>
    /// Has no glyphs, atlas or metrics.
    /// </summary>
    public class TMP_FontAsset : ScriptableObject
    {
        public List<TMP_FontAsset> fallbackFontAssetTable { get; set; }
    }

    public abstract class TMP_InputValidator : ScriptableObject
    {
        public abstract char Validate(ref string text, ref int pos, char ch);
    }
}
