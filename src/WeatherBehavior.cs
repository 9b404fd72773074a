/*
 * Holds weather and lighting settings set in the inspector: gradients, intensity ranges, fog,
 * atmosphere thickness and effect objects. Start and Update are empty, so the component does
 * nothing itself.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;
using UnityEngine.Rendering;

public class WeatherBehavior : MonoBehaviour
{
    public SocialSimulator.Data.WeatherType WeatherType;

    public Gradient nightDayColor;
    public float maxIntensity = 3f;
    public float minIntensity;
    public Gradient ambientColor;
    public float maxAmbient = 1f;
    public float minAmbient;
    public float minAmbientPoint = -0.2f;
    public Gradient topBackgroundColor;
    public Gradient bottomBackgroundColor;

    public Gradient topBackgroundColorWinter;
    public Gradient bottomBackgroundColorWinter;

    public float fogScale = 1f;
    public Gradient nightDayFogColor;
    public AnimationCurve fogDensityCurve;

    public float dayAtmosphereThickness = 0.4f;
    public float nightAtmosphereThickness = 0.87f;

    public GameObject[] BackgroundEffects;
    public GameObject WeatherEffect;

    public WeatherSetting[] WeatherSettings;
    public AnimationCurve[] WeatherSettingGradients;

    // Start is called before the first frame update
    void Start()
    {

    }

    /// <summary>
    /// Public and empty, so calling it from elsewhere has no effect.
    /// </summary>
    public void Update()
    {

    }
}
