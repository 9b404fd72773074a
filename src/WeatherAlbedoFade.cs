/*
 * Each frame sets this mesh's material alpha to the linked WeatherSetting value, keeping its RGB.
 */
using UnityEngine;

public class WeatherAlbedoFade : MonoBehaviour
{
    public WeatherSetting weatherSetting;

    private Material material;

	void Start ()
	{
	    material = GetComponent<MeshRenderer>().material;
	}
	
	void Update ()
	{
	    material.color = new Color(material.color.r, material.color.g, material.color.b, weatherSetting.Value);
    }
}
