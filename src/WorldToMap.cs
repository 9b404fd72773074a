using System;
using UnityEngine;

/// <summary>
/// A point of the world (x and z are read) and where it lies on the map.
/// </summary>
[Serializable]
public class WorldToMap
{
    public Vector3 WorldPoint;
    public Vector3 MapPoint;
}
