using SocialSimulator.Data;
using System;
using UnityEngine;

/// <summary>
/// Controls the fill appearance of the composter
/// </summary>
public class Composter : MonoBehaviour
{
    /// <summary>
    /// Generic reference to the interactable to grab the entity data status
    /// </summary>
    public InteractableData EntityData;
    /// <summary>
    /// Generic reference to fill that moves up and down in the composter
    /// </summary>
    public GameObject Fill;
    /// <summary>
    /// Min fill position
    /// </summary>
    public float MinFill;
    /// <summary>
    /// Max fill position
    /// </summary>
    public float MaxFill;
    /// <summary>
    /// Number of rots until the fill is at the max
    /// </summary>
    public int RotForMaxFill;

    // Start is called before the first frame update
    void Start()
    {
        if(EntityData == null)
        {
            EntityData = GetComponentInParent<InteractableData>();
        }        
    }

    // Update is called once per frame
    void Update()
    {
        if(EntityData != null && EntityData.Entity != null) 
        {
            var rot = EntityData.Entity.EntityState.Status.ContainsKey("StoredRot") ? EntityData.Entity.EntityState.Status["StoredRot"] : 0;
            // Rot is clamped so the fill never rises past MaxFill, and with none stored the fill
            // is hidden.
            rot = Math.Min(rot, RotForMaxFill);
            if(rot == 0)
            {
                Fill.SetActive(false);
                return;
            }
            else
            {
                Fill.SetActive(true);
            }
            // Linear interpolation from MinFill at rot 1 to MaxFill at RotForMaxFill. Example:
            // RotForMaxFill 5 and rot 3 gives (MinFill*2 + MaxFill*2)/4. RotForMaxFill must be
            // greater than 1.
            Fill.transform.localPosition = new Vector3(0, (MinFill * (RotForMaxFill - rot) / (RotForMaxFill - 1)) + (MaxFill * (rot - 1) / (RotForMaxFill - 1)), 0);
        }
    }
}
