// Stand-in for Unity's UnityEngine.UI layout and masking components: held as components; no layout is computed.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public static class LayoutRebuilder
    {
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
        }
    }

    public class VerticalLayoutGroup : UIBehaviour
    {
    }

    public class Mask : UIBehaviour
    {
    }

    public class GraphicRaycaster : UIBehaviour
    {
    }
}
