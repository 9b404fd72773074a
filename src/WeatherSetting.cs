/*
 * Holds one float that the fog and albedo-fade components read.
 */
using UnityEngine;

public class WeatherSetting : MonoBehaviour
{
    public float Value = new float();
}
