/*
 * Toggles a highlight on one object by enabling its mesh renderer and, for a sprite, swapping in a
 * private copy of the highlight material with its _Power set; ClearHighlight undoes both, and the
 * isHighlighted flag makes repeated calls to either method do nothing.
 */
using UnityEngine;

public class Highlighted : MonoBehaviour
{
    // Start is called before the first frame update
    private void Start()
    {
    }

    public float power;
    public MeshRenderer meshRenderer;
    public SpriteRenderer spriteRenderer;
    public Material highlightMaterial;
    public bool isHighlighted;

    private Material _oldMaterial;
    private bool _spriteWasEnabled;
    private Material _materialInstance;

    public void Highlight()
    {
        if (!isHighlighted)
        {
            isHighlighted = true;
            if (meshRenderer != null)
            {
                meshRenderer.enabled = true;
            }

            if (spriteRenderer != null)
            {
                // Remembers the sprite's enabled state, so clearing returns the sprite to that
                // state rather than always turning it off.
                _spriteWasEnabled = spriteRenderer.enabled;
                spriteRenderer.enabled = true;
                // Cached once: the first original material and the highlight copy are reused on
                // every later highlight.
                if (_oldMaterial == null)
                {
                    _oldMaterial = spriteRenderer.material;
                }

                if (_materialInstance == null)
                {
                    _materialInstance = new Material(highlightMaterial);
                }

                spriteRenderer.material = _materialInstance;
                // Power is reapplied on each highlight, so a changed value shows the next time.
                _materialInstance.SetFloat("_Power", power);
            }
        }
    }

    private void OnDestroy()
    {
        if (_materialInstance != null)
        {
            Destroy(_materialInstance);
        }

        if (_oldMaterial != null)
        {
            Destroy(_oldMaterial);
        }
    }

    public void ClearHighlight()
    {
        if (isHighlighted)
        {
            isHighlighted = false;
            if (meshRenderer != null)
            {
                meshRenderer.enabled = false;
            }

            if (spriteRenderer != null)
            {
                spriteRenderer.enabled = _spriteWasEnabled;
                spriteRenderer.material = _oldMaterial;
            }
        }
    }
}
