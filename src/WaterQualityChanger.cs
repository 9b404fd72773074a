/*
 * Switches the water shading of a set of renderers between two modes to follow the player's water
 * quality setting. It writes a float into a property block for each renderer rather than editing
 * the materials.
 */
using UnityEngine;

public class WaterQualityChanger : MonoBehaviour
{
    public Renderer[] Renderers;
    private MaterialPropertyBlock[] _materialPropertyBlock;
    private WaterQualityOptions _prev;
    private bool _applied;

    void Start()
    {
        // Each block starts as a copy of its renderer's current block, so other properties already
        // set there are kept. Renderers must be assigned, and index i pairs a block with its
        // renderer.
        _materialPropertyBlock = new MaterialPropertyBlock[Renderers.Length];
        for (var i = 0; i < _materialPropertyBlock.Length; i++)
        {
            _materialPropertyBlock[i] = new MaterialPropertyBlock();
            Renderers[i].GetPropertyBlock(_materialPropertyBlock[i]);
        }

        // Applies the setting at once instead of waiting for the first Update.
        Update();
    }

    void Update()
    {
        // Blocks are only rewritten on the first call and when the setting changes. Values other than LOW and HIGH leave
        // them as they were but are still stored in _prev.
        if (!_applied || FarmSceneManager.PlayerConfig.WaterQuality != _prev)
        {
            if (FarmSceneManager.PlayerConfig.WaterQuality == WaterQualityOptions.LOW)
            {
                for (var i = 0; i < _materialPropertyBlock.Length; i++)
                {
                    _materialPropertyBlock[i].SetFloat("_ShadingMode", 0);
                    Renderers[i].SetPropertyBlock(_materialPropertyBlock[i]);
                }
            }
            else if (FarmSceneManager.PlayerConfig.WaterQuality == WaterQualityOptions.HIGH)
            {
                for (var i = 0; i < _materialPropertyBlock.Length; i++)
                {
                    _materialPropertyBlock[i].SetFloat("_ShadingMode", 1);
                    Renderers[i].SetPropertyBlock(_materialPropertyBlock[i]);
                }
            }

            _prev = FarmSceneManager.PlayerConfig.WaterQuality;
            _applied = true;
        }
    }
}
