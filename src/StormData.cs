/*
 * Holds data for a storm: when the next hit is due, plus one record per lightning hit with its
 * timing, placement and created effects.
 */
using System.Collections.Generic;

public class StormData
{
    public float NextHit;
    public List<LightningData> LightningHits= new List<LightningData>();
}

public class LightningData
{
    public float StartTime;
    public float Distance;
    public float Angle;
    public bool LightningCreated;
    public bool ThunderCreated;
    public bool Flipped;
    public UnityEngine.GameObject SoundEffect;
}
