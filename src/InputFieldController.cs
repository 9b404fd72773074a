/*
 * While a gamepad is active, the interact or close-menu input releases focus from the assigned
 * input field, so a gamepad user can leave text entry.
 */
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class InputFieldController : MonoBehaviour
{
    public TMP_InputField2 InputField2;

    void Start()
    {
    }

    void Update()
    {
        if (GameInputManager.GamepadActive)
        {
            if (GameInputManager.InteractPressed || GameInputManager.CloseMenuPressed)
            {
                if (InputField2.isFocused)
                {
                    InputField2.DeactivateInputField(false);
                }
            }
        }
    }
}
