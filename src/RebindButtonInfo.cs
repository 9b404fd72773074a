/*
 * Inspector entry for one rebindable control: a localized label id with parameters, and action
 * names with binding indices for two keyboard slots and one gamepad slot. The hidden fields hold
 * the matching InputActions and RebindControl.
 */
using UnityEngine;
using UnityEngine.Localization.Settings;
using UnityEngine.UI;
using UnityEngine.InputSystem;
using TMPro;

[System.Serializable]
public class RebindButtonInfo
{
    public string ControlStringId;
    public string[] Parameters;
    public string ActionKeyboard0;
    public int IndexKeyboard0;
    public string ActionKeyboard1;
    public int IndexKeyboard1;
    public string ActionGamepad;
    public int IndexGamepad;
    public bool Switch;
    [HideInInspector]
    public RebindControl RebindControl;
    [HideInInspector]
    public InputAction InputActionKeyboard0;
    [HideInInspector]
    public InputAction InputActionKeyboard1;
    [HideInInspector]
    public InputAction InputActionGamepad;
}
