/*
 * Switches a rain particle system between its authored settings and the storm settings from the
 * GameData config, following the current simulation weather. OnEnable records the authored max
 * particles, emission rate and local rotation once. Update then applies the storm values when the
 * weather is STORMY and that recorded set for any other weather.
 */
using UnityEngine;

public class RainController : MonoBehaviour
{
    public ParticleSystem RainSystem;
    public bool IgnoreWeather = false;
    bool _init = false;
    bool _initUpdate = false;
    int _originalMax;
    float _originalRate;
    Quaternion _originalAngle;
    SocialSimulator.Data.WeatherType _previous;
    void Start()
    {
    }

    void OnEnable()
    {
        // Recorded only on the first enable, so enabling again during a storm does not save storm
        // values as the originals.
        if (!_init)
        {
            _originalMax = RainSystem.main.maxParticles;
            _originalRate = RainSystem.emission.rateOverTimeMultiplier;
            _originalAngle = transform.localRotation;
            _init = true;
        }
        // Applies the weather at once instead of waiting for the next frame.
        Update();
    }
    void Update()
    {
        // If IgnoreWeather is set or GameData is missing, the system keeps whatever settings it
        // already has.
        if (!IgnoreWeather && GameData.Instance != null)
        {
            if (_initUpdate || _previous != GameData.Instance.CurrentSimulation.Weather)
            {
                _previous = GameData.Instance.CurrentSimulation.Weather;
                if (_previous == SocialSimulator.Data.WeatherType.STORMY)
                {
                    var main = RainSystem.main;
                    main.maxParticles = GameData.Instance.ConfigData.StormInfo.StormMax;
                    var emission = RainSystem.emission;
                    emission.rateOverTimeMultiplier = GameData.Instance.ConfigData.StormInfo.StormRate;
                    transform.localRotation = Quaternion.Euler(GameData.Instance.ConfigData.StormInfo.StormRotation.x, GameData.Instance.ConfigData.StormInfo.StormRotation.y, GameData.Instance.ConfigData.StormInfo.StormRotation.z);
                }
                else
                {
                    var main = RainSystem.main;
                    main.maxParticles = _originalMax;
                    var emission = RainSystem.emission;
                    emission.rateOverTimeMultiplier = _originalRate;
                    transform.localRotation = _originalAngle;
                }
                _initUpdate = true;
            }
        }
    }
}
