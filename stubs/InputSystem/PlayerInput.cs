// Stand-in for Unity's PlayerInput: holds the actions asset (an empty one that fills on lookup unless set), the current control scheme ("Mouse And Keyboard" at first, switched by a press of another device) and the paired devices (none).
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

        // Unity switches the scheme when the player uses a device of another scheme (InputSystem.PressControl does so here).
        public string currentControlScheme { get; internal set; } = "Mouse And Keyboard";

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
    }
}
