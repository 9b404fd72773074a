/*
 * Holds inspector references for a calendar hover panel's texts, boxes and flip state, with no
 * behaviour of its own.
 */
using TMPro;
using UnityEngine;

public class CalendarInfoHover : MonoBehaviour
{
    public TextMeshProUGUI Description;
    public TextMeshProUGUI Tags;
    public TextMeshProUGUI Title;

    public RectTransform TestBox;

    public RectTransform Flip;
    public RectTransform SecondFlip;
    public bool IsFlipped;
}
