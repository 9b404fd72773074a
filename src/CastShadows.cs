using UnityEngine;

public class CastShadows : MonoBehaviour
{
    public bool Dont;

    // Start is called before the first frame update
    void Start()
    {
        // Passing true includes inactive children, so renderers enabled later are also set.
        var list = GetComponentsInChildren<Renderer>(true);
        foreach (var renderer in list)
        {
            // TwoSided also casts shadows from back faces, which mirrored sprites and quads need.
            renderer.shadowCastingMode = Dont ? UnityEngine.Rendering.ShadowCastingMode.Off : UnityEngine.Rendering.ShadowCastingMode.TwoSided;
        }
    }
}
