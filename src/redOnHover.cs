/*
 * Tints the Image on this object red while the pointer is over it, and white after the pointer
 * leaves.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class redOnHover : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{

    void Start()
    {

    }

    void Update()
    {

    }

    public void OnPointerEnter(PointerEventData pointerEventData)
    {
        GetComponent<Image>().color = Color.red;
    }

    public void OnPointerExit(PointerEventData pointerEventData)
    {
        // Sets white, not the color the Image had before.
        GetComponent<Image>().color = Color.white;
    }
}
