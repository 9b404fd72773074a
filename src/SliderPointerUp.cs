/*
 * Extends the UI slider to report its value on pointer release and to scale horizontal navigation
 * moves by PerTick.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class SliderPointerUp : Slider
{
    public float PerTick = 5f;

    public SliderEvent onPointerUp;

    public override void OnPointerUp(PointerEventData eventData)
    {
        base.OnPointerUp(eventData);

        onPointerUp?.Invoke(value);
    }

    public override void OnMove(AxisEventData eventData)
    {
        if (Mathf.Abs(eventData.moveVector.x) > 0f)
        {
            // Horizontal moves change the value by PerTick times the input, while vertical moves
            // keep the default handling.
            value += eventData.moveVector.x * PerTick;
        }
        else
        {
            base.OnMove(eventData);
        }
    }
}
