/*
 * Scrolls this object's material texture sideways over time. While the weather is STORMY it uses
 * StormCloudSpeed from the game config, otherwise scrollSpeed, unless IgnoreWeather is set.
 */
using UnityEngine;
using SocialSimulator.Data;

public class CloudScript : MonoBehaviour
{
    public float scrollSpeed = 0.5f;
    public Vector2 OriginalScale = Vector2.one;
    /// <summary>
    /// Renderer.material gives this renderer its own material instance, so scrolling here doesn't
    /// move other objects sharing the asset.
    /// </summary>
    private Material _material;
    public float offsetY;
    public bool IgnoreWeather;
    private float _scrollSpeed;

    bool _init = false;
    WeatherType _previous;

    // Start is called before the first frame update
    void Start()
    {
        _scrollSpeed = scrollSpeed;
        Update();
    }

    private void OnEnable()
    {
        _material = GetComponent<MeshRenderer>().material;
        Update();
    }
    // Update is called once per frame
    void Update()
    {
        if (!IgnoreWeather)
        {
            if (GameData.Instance != null)
            {
                if (_init || _previous != GameData.Instance.CurrentSimulation.Weather)
                {
                    _previous = GameData.Instance.CurrentSimulation.Weather;
                    _scrollSpeed = _previous == WeatherType.STORMY ? GameData.Instance.ConfigData.StormInfo.StormCloudSpeed : scrollSpeed;
                    _init = true;
                }
            }
        }

        // The offset comes straight from Time.time, so at speed 0.5 after 10 seconds it is 5; a
        // speed change jumps the offset rather than continuing from it.
        float offsetX = Time.time * _scrollSpeed;
        _material.mainTextureScale = OriginalScale;
        _material.mainTextureOffset = new Vector2(offsetX, offsetY);
    }
}
