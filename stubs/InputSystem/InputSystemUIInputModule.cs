// Stand-in for Unity's InputSystemUIInputModule: the UI input module of the Input System; holds its settings.
using UnityEngine.EventSystems;

namespace UnityEngine.InputSystem.UI
{
    public class InputSystemUIInputModule : BaseInputModule
    {
        public float scrollDeltaPerTick { get; set; } = 6f;
    }
}
