/*
 * Holds storm and lightning tuning as an asset: min and max ranges for the next strike, its
 * distance, sound delay and angle, the prefabs used outside and inside with their lifetime, storm
 * settings, and a curve with timing and bounds for the flash.
 */
using SocialSimulator.Data;
using UnityEngine;

[CreateAssetMenu(fileName = "StormInfo", menuName = "ScriptableObjects/StormInfo", order = 1)]
public class StormInfo : ScriptableObject {
    public float MinNext;
    public float MaxNext;
    public GameObject ThunderOutsidePrefab;
    public GameObject ThunderInsidePrefab;
    public float TimeToPersistPrefab;
    public float MinDistance;
    public float MaxDistance;
    public float MinTimeToSound;
    public float MaxTimeToSound;
    public int StormMax;
    public int StormRate;
    public Vector3 StormRotation;
    public float StormCloudSpeed;
    public AnimationCurve LightningCurve;
    public float LightningTime;
    public float LightningMax;
    public float LightningMin;
    public float MinAngle;
    public float MaxAngle;
}
