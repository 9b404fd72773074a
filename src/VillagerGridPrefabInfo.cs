using System;
using SocialSimulator.Data;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One villager slot of the death dialog's grid.
/// </summary>
[Serializable]
public class VillagerGridPrefabInfo
{
    public Character Character;
    public VillagerPortrait VillagerPortrait;
    public TextMeshProUGUI Name;
    public GameObject Fade;
    public GameObject VillagerGridPrefab;
    public Button Button;
    public Selectable Selectable;
}
