/*
 * Pairs one BoatType value with the GameObjects listed for activation under it.
 */
using System;
using UnityEngine;

public enum BoatType
{
    NORTH_SOUTH,
    EAST_NORTH,
    NORTH_WEST,
    WEST_SOUTH,
    SOUTH_EAST,
    EAST_WEST,
}

[Serializable]
public class BoatActivateFragment
{
    public BoatType Type;
    public GameObject[] ToActivate;
}
