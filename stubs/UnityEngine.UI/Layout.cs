// Stand-in for Unity's UnityEngine.UI layout and masking components: held as components; the layout groups lay out their active children each frame.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public static class LayoutRebuilder
    {
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
        }
    }

    // Lays its active children one after another, the first at its own place, each next one on
    // from the one before by their half lengths and the spacing, each frame (as the engine
    // rebuilds a layout whose children changed).
    public abstract class HorizontalOrVerticalLayoutGroup : UIBehaviour
    {
        public float spacing { get; set; }

        // The way the children go: right along a row, down a column.
        protected abstract Vector3 Along { get; }

        private void LateUpdate()
        {
            Transform last = null;
            foreach (Transform child in transform)
            {
                if (child.gameObject.activeSelf)
                {
                    child.position = last == null ? transform.position : last.position + Along * (Length(last) * 0.5f + spacing + Length(child) * 0.5f);
                    last = child;
                }
            }
        }

        private float Length(Transform child)
        {
            Vector2 size = ((RectTransform)child).rect.size;
            return Along.x != 0f ? size.x : size.y;
        }
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        protected override Vector3 Along => new Vector3(0f, -1f, 0f);
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        protected override Vector3 Along => new Vector3(1f, 0f, 0f);
    }

    // Lays its active children in cells of its cell size and spacing, constraintCount to a row,
    // the first at its own place, the rest right and down, each frame.
    public class GridLayoutGroup : UIBehaviour
    {
        public Vector2 cellSize { get; set; } = new Vector2(100f, 100f);
        public Vector2 spacing { get; set; }
        public int constraintCount { get; set; } = 1;

        private void LateUpdate()
        {
            int i = 0;
            foreach (Transform child in transform)
            {
                if (child.gameObject.activeSelf)
                {
                    child.position = transform.position + new Vector3(i % constraintCount * (cellSize.x + spacing.x), -(i / constraintCount) * (cellSize.y + spacing.y), 0f);
                    i++;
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
