/*
 * Turns groups of objects and particle emitters on or off each frame from a daily time window, the
 * season, the current weather, and scene and weather tags. Update first derives the adjusted
 * window times, optionally remapping them through the configured summer or winter curve. It then
 * refreshes the cached scene and weather tag matches only when their source changes. A weather
 * override short-circuits everything and forces the active state; otherwise every check plus the
 * time window must pass. Start runs Update once, and SetActiveState pushes a value only on its
 * first call or when the value differs from the last one.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using SocialSimulator.Data;
using ScriptableObjects;

public class ScheduledActivate : MonoBehaviour
{
    /// <summary>
    /// Times of day compared against GetCosmeticTimeOfDay. When ActivateTime is not less than
    /// DeactivateTime the window wraps past midnight, and equal values make it cover the whole day.
    /// </summary>
    public long ActivateTime = 0;
    public long DeactivateTime = 0;

    /// <summary>
    /// Flag mask of allowed seasons. The current flagged season must be wholly contained in it, so
    /// clearing a flag blocks that season.
    /// </summary>
    public FLAGGED_SEASON Seasons = FLAGGED_SEASON.SPRING | FLAGGED_SEASON.SUMMER | FLAGGED_SEASON.FALL | FLAGGED_SEASON.WINTER;
    public GameObject[] ToActivate;
    public GameObject[] ToDeactivate;
    public ParticleSystem[] ToEnableEmmiters;
    /// <summary>
    /// When non-empty, the current weather must equal one of these entries; null or empty accepts
    /// any weather.
    /// </summary>
    public WeatherType[] WeatherConditions;
    /// <summary>
    /// If the current weather equals any entry, or an entry is RAIN while the weather is STORMY,
    /// the targets are forced active and all other checks are skipped.
    /// </summary>
    public WeatherType[] WeatherOverrides;
    /// <summary>
    /// Every entry must appear in the current scene's SceneInfo tags; null skips the check.
    /// </summary>
    public string[] SceneTags;
    public string[] WeatherTags;
    /// <summary>
    /// When set, the raw times are copied once and never remapped by season.
    /// </summary>
    public bool DoNotAdjustForSeason;
    /// <summary>
    /// _once and _oldState let SetActiveState skip repeated writes of the same state after the
    /// first one.
    /// </summary>
    private bool _once;
    private bool _oldState;
    private WeatherType _oldWeather;
    private Scene _oldScene;
    /// <summary>
    /// -1 marks that no times have been computed yet; with DoNotAdjustForSeason it becomes 0 after
    /// the single copy.
    /// </summary>
    private int _currentSeason = -1;
    bool sceneTagsMatched = false;
    /// <summary>
    /// Holds the list instance last checked. Tags are re-matched only when the simulation hands out
    /// a different list object, so changes inside the same list are not seen.
    /// </summary>
    List<string> _oldWeatherTags = null;
    bool _weatherTagsMatched = false;
    long _adjustedActivateTime = 0;
    long _adjustedDeactivateTime = 0;

    // Use this for initialization
    private void Start()
    {
        // Running Update here applies the initial state before the first rendered frame rather
        // than a frame late.
        Update();
    }

    // Update is called once per frame
    private void Update()
    {
        if (GameData.Instance != null)
        {
            if (DoNotAdjustForSeason)
            {
                if (_currentSeason == -1)
                {
                    _adjustedActivateTime = ActivateTime;
                    _adjustedDeactivateTime = DeactivateTime;
                    _currentSeason = 0;
                }
            }
            else
            {
                // The month value is stored and compared with 1 and 3 below, which select the
                // summer and winter curves.
                int currentSeason = (int)GameData.Instance.CurrentSimulation.CurrentTime.GetMonth();
                if (currentSeason != _currentSeason)
                {
                    _currentSeason = currentSeason;
                }
                if (ActivateTime != 0 || DeactivateTime != 0 || DeactivateTime != FarmTime.TICKS_IN_DAY) // 1 day
                {
                    // Times are turned into a fraction of 86400, passed through the inverse curve
                    // and scaled back. For example, ActivateTime 43200 evaluates the curve at 0.5,
                    // and a curve result of 0.6 gives 51840.
                    if (_currentSeason == 1) // Summer
                    {
                        _adjustedActivateTime = (long)(GameData.Instance.ConfigData.WeatherProbabilities.SummerCurveInverse.Evaluate((float)ActivateTime / 86400f) * 86400f);
                        _adjustedDeactivateTime = (long)(GameData.Instance.ConfigData.WeatherProbabilities.SummerCurveInverse.Evaluate((float)DeactivateTime / 86400f) * 86400f);
                    }
                    else if (_currentSeason == 3) // Winter
                    {
                        _adjustedActivateTime = (long)(GameData.Instance.ConfigData.WeatherProbabilities.WinterCurveInverse.Evaluate((float)ActivateTime / 86400f) * 86400f);
                        _adjustedDeactivateTime = (long)(GameData.Instance.ConfigData.WeatherProbabilities.WinterCurveInverse.Evaluate((float)DeactivateTime / 86400f) * 86400f);
                    }
                    else
                    {
                        // Any other season value keeps the raw times.
                        _adjustedActivateTime = ActivateTime;
                        _adjustedDeactivateTime = DeactivateTime;
                    }
                }
                else
                {
                    _adjustedActivateTime = ActivateTime;
                    _adjustedDeactivateTime = DeactivateTime;
                }
            }

            if (SceneTags != null)
            {
                // Tag matching is cached per scene and redone only when this object's scene
                // changes, so SceneInfos edits for the same scene are not picked up.
                if (_oldScene != this.gameObject.scene)
                {
                    _oldScene = this.gameObject.scene;
                    if (GameData.Instance.SceneInfos.ContainsKey(_oldScene.name))
                    {
                        SceneInfo info = GameData.Instance.SceneInfos[_oldScene.name];
                        sceneTagsMatched = true;
                        // Every SceneTags entry must be found in the scene's tags, and the first
                        // missing one fails the match. An empty array matches any scene that has
                        // an entry.
                        for (int tag = 0; tag < SceneTags.Length; tag++)
                        {
                            bool foundTag = false;
                            for (int lookatTag = 0; lookatTag < info.Tags.Length; lookatTag++)
                            {
                                if (SceneTags[tag] == info.Tags[lookatTag])
                                {
                                    foundTag = true;
                                    break;
                                }
                            }
                            if (!foundTag)
                            {
                                sceneTagsMatched = false;
                                break;
                            }
                        }
                    }
                    else
                    {
                        // A scene with no SceneInfos entry never matches.
                        sceneTagsMatched = false;
                    }
                }
            }
            else
            {
                sceneTagsMatched = true;
            }

            if (WeatherTags != null && WeatherTags.Length != 0)
            {
                if (GameData.Instance.CurrentSimulation.WeatherTags != _oldWeatherTags)
                {
                    _oldWeatherTags = GameData.Instance.CurrentSimulation.WeatherTags;
                    _weatherTagsMatched = true;
                    // Same all-must-match rule as the scene tags, checked against the simulation's
                    // weather tag list.
                    for (int tag = 0; tag < WeatherTags.Length; tag++)
                    {
                        bool foundTag = false;
                        for (int lookatTag = 0; lookatTag < _oldWeatherTags.Count; lookatTag++)
                        {
                            if (WeatherTags[tag] == _oldWeatherTags[lookatTag])
                            {
                                foundTag = true;
                                break;
                            }
                        }
                        if (!foundTag)
                        {
                            _weatherTagsMatched = false;
                            break;
                        }
                    }
                }
            }
            else
            {
                _weatherTagsMatched = true;
            }

            if (_oldWeather != GameData.Instance.CurrentSimulation.Weather)
            {
                _oldWeather = GameData.Instance.CurrentSimulation.Weather;
            }
            bool overrideFail = false;
            for (int w = 0; w < WeatherOverrides.Length; w++)
            {
                // STORMY weather also satisfies a RAIN override.
                if (WeatherOverrides[w] == _oldWeather ||
                    (WeatherOverrides[w] == WeatherType.RAIN && _oldWeather == WeatherType.STORMY))
                {
                    overrideFail = true;
                    break;
                }
            }
            if (overrideFail)
            {
                // Returning here keeps the targets on even outside the time window, season or tag
                // checks.
                SetActiveState(true);
                return;
            }
            bool weatherPass = true;
            if (WeatherConditions != null && WeatherConditions.Length != 0)
            {
                weatherPass = false; // second chance to fail
                for (int w = 0; w < WeatherConditions.Length; w++)
                {
                    if (_oldWeather == WeatherConditions[w])
                    {
                        weatherPass = true;
                    }
                }
            }
            bool seasonPass = false;
            if (weatherPass)
            {
                FLAGGED_SEASON currentSeason = GameData.Instance.CurrentSimulation.CurrentTime.GetFlaggedSeason();
                // The season passes only if the mask includes every flag of the current season. It
                // stays false when the weather check already failed.
                if ((currentSeason & Seasons) == currentSeason)
                {
                    seasonPass = true;
                }
            }

            long today = GameData.Instance.GetCosmeticTimeOfDay();
            // In the normal window the targets are active from activate through deactivate
            // inclusive. In the wrapping case, with activate 72000 and deactivate 21600, today
            // values of 80000 and 10000 are active while 40000 is not.
            if (_adjustedActivateTime < _adjustedDeactivateTime)
            {
                SetActiveState(
                    seasonPass &&
                    sceneTagsMatched &&
                    _weatherTagsMatched &&
                    weatherPass &&
                    _adjustedActivateTime <= today && _adjustedDeactivateTime >= today
                );
            }
            else
            {
                // Here today only needs to be at or after activate, or at or before deactivate.
                // When the two are equal, every time satisfies one side.
                SetActiveState(
                    seasonPass &&
                    sceneTagsMatched &&
                    _weatherTagsMatched &&
                    weatherPass &&
                    (_adjustedActivateTime <= today || _adjustedDeactivateTime >= today)
                );
            }
        }
    }

    private void SetActiveState(bool setActive)
    {
        // Writes happen on the first call and afterwards only when the requested state flips.
        if (!_once || _oldState != setActive)
        {
            _once = true;
            _oldState = setActive;
            foreach (GameObject game in ToActivate)
            {
                game.SetActive(setActive);
            }

            foreach (GameObject game in ToDeactivate)
            {
                // ToDeactivate always receives the opposite state.
                game.SetActive(!setActive);
            }
            // A null emitter array is skipped. Emitters play while active and stop otherwise.
            if (ToEnableEmmiters != null)
            {
                foreach (ParticleSystem ps in ToEnableEmmiters)
                {
                    if (setActive)
                    {
                        ps.Play();
                    }
                    else
                    {
                        ps.Stop();
                    }
                }
            }
        }
    }
}
