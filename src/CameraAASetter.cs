/*
 * Applies the player's anti-aliasing setting to this camera's URP data through
 * CameraMagnet.SetModeInData. It does this once, as soon as GameData exists, and afterwards only
 * when the configured mode differs from the one last applied. Start calls Update so the setting is
 * in place before the first frame.
 */
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.Rendering.Universal;

public class CameraAASetter : MonoBehaviour
{
    public Camera Camera;
    private bool _attached;
    private AntiAliasingMode _oldAAMode;

    public void Start()
    {
        Update();
    }
    // Update is called once per frame
    public void Update()
    {
        Update(false);
    }

    public void Update(bool moveImmediatly)
    {
        if (!_attached && GameData.Instance != null)
        {
            _attached = true;
            Camera = GetComponent<Camera>();
            _oldAAMode = FarmSceneManager.PlayerConfig.AntiAliasing;
            CameraMagnet.SetModeInData(Camera.GetUniversalAdditionalCameraData(), FarmSceneManager.PlayerConfig.AntiAliasing);
        } else if (_oldAAMode != FarmSceneManager.PlayerConfig.AntiAliasing)
        {
            _oldAAMode = FarmSceneManager.PlayerConfig.AntiAliasing;
            CameraMagnet.SetModeInData(Camera.GetUniversalAdditionalCameraData(), FarmSceneManager.PlayerConfig.AntiAliasing);
        }
    }
}
