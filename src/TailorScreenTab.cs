/*
 * Pairs a tab button with a character portrait reference for the tailor screen.
 */
using FMODUnity;
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[Serializable]
public class TailorScreenTab
{
    public Button Tab;
    public CharacterSpriteReferencesFlat Portrait;
}
