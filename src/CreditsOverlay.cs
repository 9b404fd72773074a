/*
 * Scrolls a credits panel up from below the screen and closes the parent menu once it has passed.
 * Holding the skip input speeds it up. While shown, it turns off post-processing on the UI camera
 * and restores the saved setting when disabled.
 */
using UnityEngine;
using UnityEngine.Rendering.Universal;

public class CreditsOverlay : MonoBehaviour
{
    public TabbedMenu Parent;
    public float Speed = 100;
    public float SpeedUp = 10;
    public RectTransform Credits;
    public Camera UICamera;

    /// <summary>
    /// Saved renderPostProcessing value from OnEnable, written back in OnDisable.
    /// </summary>
    public bool _postProcessEffects;

    void Start()
    {
    }

    void OnEnable()
    {
        // Each enable restarts the credits at y = -1080.
        Credits.anchoredPosition = new(0, -1080);

        if(UICamera != null && UICamera.GetUniversalAdditionalCameraData() != null)
        {
            _postProcessEffects = UICamera.GetUniversalAdditionalCameraData().renderPostProcessing;
            UICamera.GetUniversalAdditionalCameraData().renderPostProcessing = false;
        }
    }

    void OnDisable()
    {
        if(UICamera != null && UICamera.GetUniversalAdditionalCameraData() != null)
        {
            UICamera.GetUniversalAdditionalCameraData().renderPostProcessing = _postProcessEffects;
        }
    }

    // Update is called once per frame
    void Update()
    {
        float speed = Speed;
        if(GameInputManager.SkipCutsceneDown)
        {
            // While skip is held, Speed 100 and SpeedUp 10 give 1000 units per second.
            speed *= SpeedUp;
        }

        // Unscaled delta time keeps the scroll moving even when Time.timeScale is 0.
        Credits.anchoredPosition += new Vector2(0, speed * Time.unscaledDeltaTime);

        // The parent closes once the bottom edge has climbed past the credits' own height.
        if(Credits.anchoredPosition.y > Credits.rect.height)
        {
            Parent.Close(true);
        }
    }
}
