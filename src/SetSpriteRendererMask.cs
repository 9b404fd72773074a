/*
 * Applies MaskTexture to the renderer's _MaskTex shader property through a property block, in edit
 * mode too, and reapplies it only when the assigned texture changes.
 */
using UnityEngine;

[ExecuteInEditMode]
public class SetSpriteRendererMask : MonoBehaviour
{
    public Texture2D MaskTexture;
    public SpriteRenderer Renderer;

    private Texture2D _oldTexture;
    private void Start()
    {
        Update();
    }

    private void Update()
    {
        if (MaskTexture != _oldTexture)
        {
            var material = new MaterialPropertyBlock();
            // Reading the current block first keeps the renderer's other property overrides.
            Renderer.GetPropertyBlock(material);
            material.SetTexture("_MaskTex", MaskTexture);
            Renderer.SetPropertyBlock(material);
            _oldTexture = MaskTexture;
        }
    }
}
