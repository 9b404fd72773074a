/*
 * Fills a localized string's arguments with the current bindings of one or more input actions. The
 * arguments are rebuilt when the selected locale or the active control scheme changes. OnEnable
 * also runs the check at once.
 */
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Components;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.SmartFormat.PersistentVariables;

public class UpdateLocalWithAction : MonoBehaviour
{
    public LocalizeStringEvent StringEvent;
    public string Action = "SkipCutscene";
    public string[] Actions;

    private Locale _oldLocale;
    private string _oldInput;

    private void OnEnable()
    {
        Update();
    }

    void Update()
    {
        if (LocalizationSettings.SelectedLocale != _oldLocale || GameInputManager.Instance.PlayerInput.currentControlScheme != _oldInput)
        {
            _oldLocale = LocalizationSettings.SelectedLocale;
            _oldInput = GameInputManager.Instance.PlayerInput.currentControlScheme;
            StringEvent.StringReference.Clear();
            if (Actions.Length > 0)
            {
                for (int i = 0; i < Actions.Length; i++)
                {
                    // Arguments are named "0", "1" and so on by array index, to match indexed
                    // placeholders in the localized text.
                    StringEvent.StringReference.Add(i.ToString(), new StringVariable { Value = GameInputManager.Instance.GetActionString(Actions[i]) });
                }
            }
            else
            {
                // When Actions is empty, the single Action fills argument "0".
                StringEvent.StringReference.Add("0", new StringVariable { Value = GameInputManager.Instance.GetActionString(Action) });
            }
            // Both refreshes run so the displayed text picks up the new arguments.
            StringEvent.StringReference.RefreshString();
            StringEvent.RefreshString();
        }
    }
}
