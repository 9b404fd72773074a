/*
 * Shows ToToggle only while the parent entity's ToGenerate status is above zero, checking again
 * every frame.
 */
using SocialSimulator.Data;
using UnityEngine;

public class HasOreRemaining : MonoBehaviour
{
    public GameObject ToToggle;
    public InteractableData EntityData;

    void Start()
    {
        if (!EntityData) {
            EntityData = GetComponentInParent<InteractableData>();
        }

        Update();
    }

    void Update()
    {
        // Missing data, a null entity or an absent ToGenerate key all hide the object.
        if (EntityData && EntityData.Entity != null && EntityData.Entity.EntityState.Status.ContainsKey("ToGenerate") && EntityData.Entity.EntityState.Status["ToGenerate"] > 0) {
            ToToggle.SetActive(true);
        }
        else {
            ToToggle.SetActive(false);
        }
    }
}
