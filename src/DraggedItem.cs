/*
 * Holds image and text references for a dragged item; Start and Update are empty.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class DraggedItem : MonoBehaviour
{
    public Image FrontImage;
    public Image Image;
    public Image BackImage;
    
    public TextMeshProUGUI Text;

    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
