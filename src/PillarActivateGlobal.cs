/*
 * Switches the scene's ambient light and fog between a broken preset and a fixed preset, following
 * GameData's global PlayedCutscene flag. Update polls the flag each frame, and Start calls Update
 * once so the preset is applied at startup. SetActiveState writes RenderSettings only on its first
 * call or when the flag changes, which it tracks with _once and _oldState.
 */
using UnityEngine;

public class PillarActivateGlobal : MonoBehaviour
{
    public PillarFragmentTest[] PillarFragmentTest;
    public Color BrokenAmbientLight;
    public float BrokenAmbientIntensity;
    public Color BrokenFogColor;
    public float BrokenFogStartDistance;
    public float BrokenFogEndDistance;
    public Color FixedAmbientLight;
    public float FixedAmbientIntensity;
    public Color FixedFogColor;
    public float FixedFogStartDistance;
    public float FixedFogEndDistance;
    
    private bool _once;
    private bool _oldState; 
    
    void Start()
    {
        Update();
    }

    void Update()
    {
        if (GameData.Instance != null)
        {
            SetActiveState(GameData.Instance.PillarsData.PlayedCutscene);
        }
    }

    private void SetActiveState(bool setActive)
    {
        if (!_once || _oldState != setActive)
        {
            _once = true;
            _oldState = setActive;

            // The broken look uses exponential fog with a density of 0.01, so the start and end
            // distances written here do not shape it. The linear fog of the fixed look uses them
            // instead.
            if (!setActive)
            {
                RenderSettings.ambientLight = BrokenAmbientLight;
                RenderSettings.ambientIntensity = BrokenAmbientIntensity;
                RenderSettings.fogColor = BrokenFogColor;
                RenderSettings.fogStartDistance = BrokenFogStartDistance;
                RenderSettings.fogEndDistance = BrokenFogEndDistance;
                RenderSettings.fogMode = FogMode.Exponential;
                RenderSettings.fogDensity = 0.01f;
            }
            else
            {
                RenderSettings.ambientLight = FixedAmbientLight;
                RenderSettings.ambientIntensity = FixedAmbientIntensity;
                RenderSettings.fogMode = FogMode.Linear;
                RenderSettings.fogColor = FixedFogColor;
                RenderSettings.fogStartDistance = FixedFogStartDistance;
                RenderSettings.fogEndDistance = FixedFogEndDistance;
            }
        }
    }
}
