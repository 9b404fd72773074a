// Stand-in for Unity's UnityEngine.UI layout and masking components: held as components; only the horizontal group lays out its children.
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

    // Lays its active children in a row from its own place, one unit apart (the stand-in's plain
    // spacing), each frame.
    public class HorizontalLayoutGroup : UIBehaviour
    {
        private void LateUpdate()
        {
            int i = 0;
            foreach (Transform child in transform)
            {
                if (child.gameObject.activeSelf)
                {
                    child.position = transform.position + new Vector3(i++, 0f, 0f);
                }
            }
        }
    }

    public class Mask : UIBehaviour
    {
    }

    public class GraphicRaycaster : UIBehaviour
    {
    }
}
