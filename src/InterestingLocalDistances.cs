/*
 * Asset type, created from the ScriptableObjects menu, that stores a single array of
 * DestinationsByDestination entries.
 */
using UnityEngine;
using SocialSimulator.Data;
using TMPro;
using UnityEngine.UI;
using UnityEngine.InputSystem;
using UnityEngine.Localization;

[CreateAssetMenu(fileName = "InterestingLocalDistances", menuName = "ScriptableObjects/InterestingLocalDistances", order = 1)]
public class InterestingLocalDistances : ScriptableObject
{
    public DestinationsByDestination[] All;
}
