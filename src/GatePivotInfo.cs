/*
 * Inspector-serializable pair of a Transform and a float scalar.
 */
using System;
using UnityEngine;

[Serializable]
public class GatePivotInfo
{
    public Transform Transform;
    public float Scalar;
}
