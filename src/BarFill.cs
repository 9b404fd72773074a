/*
 * Resizes its RectTransform along one axis each frame to CurrentValue times the size it had at
 * Start. For example, a width of 200 at a value of 0.25 gives 50.
 */
using UnityEngine;

public class BarFill : MonoBehaviour
{
    [Range(0f, 1f)]
    public float CurrentValue = 1f;
    public bool Vertical;

    private float MaxLength;
    private RectTransform rectTransform;

    private void Start()
    {
        rectTransform = GetComponent<RectTransform>();
        MaxLength = Vertical ? rectTransform.rect.height : rectTransform.rect.width;
    }

    private void Update()
    {
        rectTransform.SetSizeWithCurrentAnchors(Vertical?RectTransform.Axis.Vertical:RectTransform.Axis.Horizontal,MaxLength*CurrentValue);
    }
}
