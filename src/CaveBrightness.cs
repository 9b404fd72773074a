/*
 * Sets the scene's ambient light every frame from the player's Lantern condition. Without the
 * lantern it uses BaseColor; with it, a blend toward BrightnessColor by the player's
 * CaveBrightness setting.
 */
using UnityEngine;

public class CaveBrightness : MonoBehaviour
{
    public Color BaseColor;
    public Color BrightnessColor;
    private float _oldBrightness;
    private bool _lanternOn;
    // Start is called before the first frame update
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        var lanternOn = GameData.Instance.PlayerCharacter.HasCondition(SocialSimulator.Data.Condition.Lantern);
        if (_lanternOn != lanternOn)
        {
            _lanternOn = lanternOn;
        }
        
        SetBrightness(lanternOn);
    }
    
    private void SetBrightness(bool lanternOn)
    {
        if (lanternOn)
        {
            // Color.Lerp clamps the factor to 0..1; a setting of 0.5 gives the midpoint of the two
            // colors.
            RenderSettings.ambientLight = Color.Lerp(BaseColor, BrightnessColor,FarmSceneManager.PlayerConfig.CaveBrightness);    
        }
        else
        {
            RenderSettings.ambientLight = BaseColor;
        }
        
            
    }
    
}
