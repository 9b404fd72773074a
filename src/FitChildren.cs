/*
 * Each frame, sets this RectTransform's height to span its children's vertical offsets, with 0
 * always inside the span.
 */
using UnityEngine;

public class FitChildren : MonoBehaviour
{
    void Start()
    {
        
    }

    void Update()
    {
        float min = 0, max = 0;
        // Every child must be a RectTransform. For example, children spanning -120 to -60 and -50
        // to 0 give min -120 and max 0, so the height becomes 120.
        foreach(RectTransform child in transform)
        {
            float offsetMin = child.offsetMin.y;
            if (offsetMin < min)
                min = offsetMin;
            float offsetMax = child.offsetMax.y;
            if (offsetMax > max)
                max = offsetMax;
        }

        ((RectTransform)transform).SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, max - min);
    }
}
