// Stand-in for Unity's PlayerInput: holds the actions asset (an empty one that fills on lookup unless set), the current control scheme ("Mouse And Keyboard" at first) and the paired devices (none).
using System.Collections.Generic;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
    public class PlayerInput : MonoBehaviour
    {
        private InputActionAsset actionAsset;
        private InputDevice[] pairedDevices = new InputDevice[0];

        public InputActionAsset actions
        {
            get
            {
                if (ReferenceEquals(actionAsset, null))
                {
                    actionAsset = ScriptableObject.CreateInstance<InputActionAsset>();
                }
                return actionAsset;
            }
            set { actionAsset = value; }
        }

        public string currentControlScheme { get; private set; } = "Mouse And Keyboard";

        public ReadOnlyArray<InputDevice> devices
        {
            get { return new ReadOnlyArray<InputDevice>(pairedDevices); }
        }

        public void ActivateInput()
        {
            foreach (InputAction action in actions.actions.Values)
            {
                action.Enable();
            }
        }

        // Unity switches the scheme when the player uses a device of another scheme; the host and tests call this as Unity's API allows.
        public bool SwitchCurrentControlScheme(string controlScheme, params InputDevice[] devices)
        {
            currentControlScheme = controlScheme;
            pairedDevices = devices;
            return true;
        }
    }
}
