using UnityEngine;

/// <summary>
/// Holds the rect transforms for a triangle drawn with three corner circles and three edge lines.
/// </summary>
public class StrokeTriangle : MonoBehaviour
{
    public RectTransform ThisRectTransform;
    public RectTransform SisterRectTransform;

    public RectTransform Triangle;
    public RectTransform Circle0;
    public RectTransform Circle1;
    public RectTransform Circle2;


    public RectTransform Line0;
    public RectTransform Line1;
    public RectTransform Line2;

    /// <summary>
    /// Stroke width used for the lines and circles.
    /// </summary>
    public float Stroke = 5f;
    // Start is called before the first frame update
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }
}
