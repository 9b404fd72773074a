/*
 * Copies the WeatherSetting value on the same object into the fog material's "_Brightness" float,
 * setting it at Start and afterwards only on frames when the value changes.
 */
using UnityEngine;

public class FogMaterialReference : MonoBehaviour
{
    private WeatherSetting _WeatherSetting;
    public Material FogMaterial;

    private float _PreviousValue = 0;

	void Start ()
	{
        _WeatherSetting = GetComponent<WeatherSetting>();
	    FogMaterial.SetFloat("_Brightness", _WeatherSetting.Value);
	    _PreviousValue = _WeatherSetting.Value;
	}
	
	void Update ()
    {
		if (_PreviousValue != _WeatherSetting.Value)
        {
            FogMaterial.SetFloat("_Brightness", _WeatherSetting.Value);
            _PreviousValue = _WeatherSetting.Value;
        }

    }
}
