using UnityEngine;

/// <summary>
/// Runs in edit mode too, so _CustomTime is also set outside Play mode.
/// </summary>
[ExecuteInEditMode]
public class UpdateWater : MonoBehaviour
{
    /// <summary>
    /// Caching the property id avoids a string lookup on every frame.
    /// </summary>
    private static readonly int CustomTimeID = Shader.PropertyToID("_CustomTime");

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        // Unscaled time keeps the water moving while Time.timeScale is 0.
        Shader.SetGlobalFloat(CustomTimeID, Time.unscaledTime);
    }
}
