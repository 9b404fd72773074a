using SocialSimulator.Data;
using System;
using UnityEngine;

/// <summary>
/// Controls the ability and animation for showing whether a baby is hungry
/// </summary>
public class BabyStatus : MonoBehaviour
{
    /// <summary>
    /// Generic reference to the hungry child
    /// </summary>
    public GameObject Child;
    /// <summary>
    /// reference to interactable for the status of baby
    /// </summary>
    public InteractableData Data;
    /// <summary>
    /// the current baby
    /// </summary>
    private Character _baby;
    /// <summary>
    /// the period for the bobbing up and down
    /// </summary>
    public float Period = 5.0f;
    /// <summary>
    /// The amplitude for the bobbing up and down
    /// </summary>
    public float Amplitude = 1.0f;

    // Start is called before the first frame update
    void Start()
    {
        if (Data == null)
        {
            Data = GetComponentInParent<InteractableData>();
        }
        foreach (var key in GameData.Instance.CharacterToHouses)
        {
            if (key.Key.IsBaby() && key.Value == GameData.Instance.PlayerHouse)
            {
                _baby = key.Key;
                break;
            }
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (Data != null && Data.Entity.EntityState != null && _baby != null)
        {
            // The marker is hidden while the player is already working on this entity.
            if ((GameData.Instance.PlayerCharacter.CurrentTask == null || GameData.Instance.PlayerCharacter.CurrentTask.TargetEntity != Data.Entity))
            {
                // The single state is advanced first, so the hunger read below is current.
                GameData.Instance.CurrentSimulation.UpdateOnlySingleState(Data.Entity.EntityState);
                // A negative Hunger value means hungry, and the key must exist.
                if (Data.Entity.EntityState.Status["Hunger"] < 0)
                {
                    Child.SetActive(true);
                }
                else
                {
                    Child.SetActive(false);
                }
                Child.transform.localPosition = Vector3.up * (Mathf.Sin(Time.time * 2 * (float)Math.PI / Period) * Amplitude);
                return;
            }
        }
        Child.SetActive(false);
    }
}
