/*
 * Forwards each pointer click on this object to the PlayerScript on the object named Player,
 * passing the event data through unchanged.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class NPCTrigger : EventTrigger
{
    public Transform InteractionLocation;
    private GameData _gameData;
    
    public void Start()
    {
        
    }

    public override void OnPointerClick(PointerEventData eventData)
    {
        GameObject.Find("Player").GetComponent<PlayerScript>().OnNPCClick(eventData);
    }
}
