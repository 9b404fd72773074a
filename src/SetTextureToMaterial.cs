/*
 * Binds texture3D to the sprite's _Palette shader property through a MaterialPropertyBlock, in
 * edit mode too, leaving the shared material unchanged.
 */
using UnityEngine;

[ExecuteInEditMode]
public class SetTextureToMaterial : MonoBehaviour
{
    public Texture3D texture3D; //put values in inspector
    public SpriteRenderer spriteRenderer;

    void Start()
    {
        MaterialPropertyBlock mpb = new MaterialPropertyBlock();
        spriteRenderer.GetPropertyBlock(mpb);
        mpb.SetTexture("_Palette", texture3D);
        spriteRenderer.SetPropertyBlock(mpb);
    }

    /// <summary>
    /// Repeated every frame so that changes to texture3D show at once.
    /// </summary>
    void Update()
    {
        MaterialPropertyBlock mpb = new MaterialPropertyBlock();
        spriteRenderer.GetPropertyBlock(mpb);
        mpb.SetTexture("_Palette", texture3D);
        spriteRenderer.SetPropertyBlock(mpb);
    }
}
