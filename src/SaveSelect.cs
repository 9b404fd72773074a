/*
 * Forwards the UI events of one save entry to its SavesList. A click calls Parent.OnClick with
 * both flags true, and a selection calls it with the first flag false. Submit, cancel and scroll
 * go to the matching Parent methods.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class SaveSelect : MonoBehaviour
{
    private Image _image;
    public TextMeshProUGUI Text;
    public SavesList Parent;

    void Start()
    {
        _image = GetComponent<Image>();
    }

    void Update()
    {
    }

    public void OnClick(BaseEventData scrollEvent)
    {
        Parent.OnClick(this, true, true);
    }
    
    public void OnScroll(BaseEventData scrollEvent)
    {
        Parent.OnScroll(scrollEvent);
    }

    public void OnSelect(BaseEventData scrollEvent)
    {
        Parent.OnClick(this, false, true);
    }
    
    public void OnSubmit()
    {
        Parent.OnSubmit(this);
    }
    
    public void OnCanel()
    {
        Parent.OnCancel(this);
    }
}
