using UnityEngine;
using TMPro;
using UnityEngine.EventSystems;

public class MakeHyperlinksClickable : MonoBehaviour, IPointerClickHandler
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    /// <summary>
    /// Opens the link only when the click lands on link index 0; clicks on any other link or on
    /// plain text do nothing.
    /// </summary>
    public void OnPointerClick(PointerEventData eventData)
    {
        if (GameData.Instance != null)
        {
            // Hit-testing uses the UI camera; with no GameData instance nothing is tested at all.
            int linkIndex = TMP_TextUtilities.FindIntersectingLink(Text, eventData.position, GameData.Instance.UICamera);
            if (linkIndex == 0)
            {
                Application.OpenURL("https://twitter.com/ExampleStudio");
            }
        }
    }

    public TextMeshProUGUI Text;
}
