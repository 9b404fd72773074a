/*
 * Switches between two sets of objects depending on whether a gamepad is the active input and,
 * optionally, on the selected locale. Update compares the current gamepad flag and locale with the
 * values cached at the last change. Only when either differs, or when Start or OnEnable has
 * cleared _init, does it turn ToActivate and ToDeactivate to opposite states and force an
 * immediate layout rebuild on each RectTransform in ToRebuild.
 */
using UnityEngine;
using UnityEngine.Localization.Settings;
using UnityEngine.UI;

public class GamepadActivate : MonoBehaviour
{
    public string[] Locales;
    public GameObject[] ToActivate;
    public GameObject[] ToDeactivate;
    public RectTransform[] ToRebuild;
    private bool _init;
    bool _old;
    private bool _oldActivate;
    private UnityEngine.Localization.Locale _oldLocale;

    void Start() {
        _init = false;
        Update();
    }

    void OnEnable()
    {
        // Clearing _init makes the following Update reapply the state even when the gamepad flag
        // and locale still match the cached values.
        _init = false;
        Update();
    }

    void Update()
    {
        bool tochange = false;
        if (!_init || _old != GameInputManager.GamepadActive || _oldLocale != LocalizationSettings.SelectedLocale) {
            _oldLocale = LocalizationSettings.SelectedLocale;
            _old = GameInputManager.GamepadActive;
            tochange = true;
            _init = true;
        }

        if (tochange)
        {
            bool hasLocale = true;

            // An empty Locales array matches every locale; otherwise the selected locale's code
            // must equal one entry exactly, or the non-gamepad state is shown.
            if (Locales.Length > 0) {
                hasLocale = false;

                foreach (string locale in Locales) {
                    if (locale == _oldLocale.Identifier.Code) {
                        hasLocale = true;
                    }
                }
            }

            if (hasLocale && _old)
            {
                foreach (GameObject go in ToActivate)
                {
                    go.SetActive(true);
                }

                foreach (GameObject go in ToDeactivate)
                {
                    go.SetActive(false);
                }
			} else {
                foreach (GameObject go in ToActivate)
                {
                    go.SetActive(false);
                }

                foreach (GameObject go in ToDeactivate)
                {
                    go.SetActive(true);
                }
            }
        }

        if (tochange) {
            foreach (RectTransform rt in ToRebuild)
            {
                LayoutRebuilder.ForceRebuildLayoutImmediate(rt);
            }
        }
    }
}
