/*
 * Pushes TopColor and BottomColor into this object's mesh material every frame, so colour edits
 * made at runtime appear immediately.
 */
using UnityEngine;

public class QuadGradient : MonoBehaviour
{
    public Color TopColor = Color.white;
    public Color BottomColor = Color.black;
    
    Material SkyMaterial;
    bool Ping;
    Texture2D PingTexture;
    Texture2D PongTexture;

    void Start()
    {
        SkyMaterial = GetComponent<MeshRenderer>().material;
    }

    void Update()
    {
        SkyMaterial.SetColor("_TopColor", TopColor);
        SkyMaterial.SetColor("_BottomColor", BottomColor);
    }
}
