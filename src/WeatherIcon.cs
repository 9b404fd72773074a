/*
 * Shows the one of six icon objects that matches the current simulation's weather, doing work only
 * when that weather changes. While GameData.Instance is missing, the remembered weather is
 * cleared, so the icon is redrawn as soon as the data returns.
 */
using SocialSimulator.Data;
using UnityEngine;

public class WeatherIcon : MonoBehaviour
{
    public GameObject ClearSkies;
    public GameObject PartiallyCloudy;
    public GameObject Cloudy;
    public GameObject Rain;
    public GameObject Foggy;
    public GameObject Stormy;

    /// <summary>
    /// Per instance, so every WeatherIcon redraws its own icon when it first sees the current
    /// weather.
    /// </summary>
    WeatherType? _previousSimulationWeather = null;

    void Start()
    {
        // Runs the same weather check immediately when the component starts.
        Update();
    }

    void Update ()
    {
        if (GameData.Instance != null)
        {
            if (_previousSimulationWeather != GameData.Instance.CurrentSimulation.Weather)
            {
                _previousSimulationWeather = GameData.Instance.CurrentSimulation.Weather;

                // Every icon is hidden first, so a weather value that reaches the default case
                // leaves no icon shown.
                ClearSkies.SetActive(false);
                PartiallyCloudy.SetActive(false);
                Cloudy.SetActive(false);
                Rain.SetActive(false);
                Foggy.SetActive(false);
                Stormy.SetActive(false);

                // Switches on the stored copy, which now equals the current weather.
                switch (_previousSimulationWeather)
                {
                    case (WeatherType.CLEAR_SKIES):

                        ClearSkies.SetActive(true);
                        break;

                    case (WeatherType.PARTIALLY_CLOUDY):

                        PartiallyCloudy.SetActive(true);
                        break;

                    case (WeatherType.CLOUDY):

                        Cloudy.SetActive(true);
                        break;

                    case (WeatherType.RAIN):

                        Rain.SetActive(true);
                        break;

                    case (WeatherType.FOGGY):

                        Foggy.SetActive(true);
                        break;

                    case (WeatherType.STORMY):

                        Stormy.SetActive(true);
                        break;

                    default:
                        break;
                }
            }

        }
        else
        {
            _previousSimulationWeather = null;
        }
    }

}
