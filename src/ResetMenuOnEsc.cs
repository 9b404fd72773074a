/*
 * Resets the main menu when the close-menu input is pressed, or when the event system sends a
 * cancel to this object.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ResetMenuOnEsc : MonoBehaviour, ICancelHandler
{
    public MainMenu Menu;
    
    private void Start()
    {
        
    }

    void Update()
    {
        if (GameInputManager.CloseMenuPressed)
        {
            Menu.Reset();
        }
    }
    
    public void OnCancel(BaseEventData baseEventData)
    {
        Menu.Reset();
    }
}
