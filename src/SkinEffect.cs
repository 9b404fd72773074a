/*
 * A serializable set of texture, tint, saturation and scalar settings for a skin effect.
 */
using System;
using UnityEngine;

[Serializable]
public class SkinEffect
{
    public Texture2D Texture;
    public Color Tint = Color.white;
    public float Saturation = 1;
    public float SkinEffectScalar = 1f;
}
