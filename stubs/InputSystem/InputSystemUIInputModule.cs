// Stand-in for Unity's InputSystemUIInputModule: the UI input module of the Input System; holds its settings, and
// sends the UI's submit and cancel (its actions asset's "Submit" and "Cancel" actions) to the EventSystem's selected object; a
// mouse press, which hits no UI object, clears the selection.
using UnityEngine.EventSystems;

namespace UnityEngine.InputSystem.UI
{
    public class InputSystemUIInputModule : BaseInputModule
    {
        private InputActionAsset m_ActionsAsset;

        public float scrollDeltaPerTick { get; set; } = 6f;

        // As the module's actions: each time the action is performed, its event goes to the selected object's
        // own handlers (not its parents'), while the module is enabled.
        public InputActionAsset actionsAsset
        {
            get { return m_ActionsAsset; }
            set
            {
                m_ActionsAsset = value;
                value["Submit"].performed += context => Send(ExecuteEvents.submitHandler);
                value["Cancel"].performed += context => Send(ExecuteEvents.cancelHandler);
            }
        }

        // Stand-in only: a mouse button is pressed. As the module does when a press hits no UI
        // object (here none is hit-tested, so the pointer is over none), the selection is cleared.
        internal void MousePressed()
        {
            EventSystem system = EventSystem.current;
            if (isActiveAndEnabled && system.currentInputModule == this && !system.IsPointerOverGameObject())
            {
                system.SetSelectedGameObject(null);
            }
        }

        private void Send<T>(ExecuteEvents.EventFunction<T> handler) where T : IEventSystemHandler
        {
            EventSystem system = EventSystem.current;
            if (this != null && isActiveAndEnabled && system.currentInputModule == this)
            {
                ExecuteEvents.Execute(system.currentSelectedGameObject, new BaseEventData(system), handler);
            }
        }
    }
}
