using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Icon and its rect, used by MoodletContainer to set the sprite and hit-test the mouse.
/// </summary>
public class MoodletIcon : MonoBehaviour
{
    public Image Icon;
    public RectTransform IconRectTransform;

    // Start is called before the first frame update
    void Start()
    {
       
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
