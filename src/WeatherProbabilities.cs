/*
 * Keeps weather tuning as an asset: a float array of chances, overrides, tag-chance tables for the
 * base set and for summer, fall and winter, season curves with their inverses, and snow buildup
 * values.
 */
using SocialSimulator.Data;
using System;
using UnityEngine;

[CreateAssetMenu(fileName = "WeatherProbabilities", menuName = "ScriptableObjects/WeatherProbabilities", order = 1)]
public class WeatherProbabilities : ScriptableObject {
    [Serializable]
    public class WeatherTag {
        public float Chance;
        public string Tag;
    }

    [Serializable]
    public class WeatherTagInfo {
        /// <summary>
        /// Each info holds a list of tag and chance pairs.
        /// </summary>
        public WeatherTag[] Chances;
    }

    public float[] All;
    public WeatherOverride[] Overrides;

    public WeatherTagInfo[] Infos;
    public WeatherTagInfo[] InfosSummer;
    public WeatherTagInfo[] InfosFall;
    public WeatherTagInfo[] InfosWinter;

    public AnimationCurve SummerCurve;
    public AnimationCurve WinterCurve;
    public AnimationCurve SummerCurveInverse;
    public AnimationCurve WinterCurveInverse;

    public float[] SnowBuildup;
}
