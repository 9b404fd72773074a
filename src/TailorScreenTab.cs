using FMODUnity;
using I2.Loc;
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

/// <summary>
/// Pairs a tailoring-screen tab button with the portrait sprites it shows.
/// </summary>
[Serializable]
public class TailorScreenTab
{
    public Button Tab;
    public CharacterSpriteReferencesFlat Portrait;
}
