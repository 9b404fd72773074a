using UnityEngine;

/// <summary>
/// For controlling the different states of the refinery processing facility
/// </summary>
public class Refinery : MonoBehaviour
{
    /// <summary>
    /// Generic reference to the interactable to grab the entity data status
    /// </summary>
    public InteractableData EntityData;
    /// <summary>
    /// Object to show when the machine is empty.
    /// 
    /// Note: there can be more than one object to set active for simple particle systems.
    /// </summary>
    public GameObject[] Empty;

    /// <summary>
    /// Object to show when the machine is working.
    /// 
    /// Note: there can be more than one object to set active for simple particle systems.
    /// </summary>
    public GameObject[] Working;

    /// <summary>
    /// Object to show when the machine is full.
    /// 
    /// Note: there can be more than one object to set active for simple particle systems.
    /// </summary>
    public GameObject[] Full;

    // Start is called before the first frame update
    void Start()
    {
        if (EntityData == null)
        {
            EntityData = GetComponentInParent<InteractableData>();
        }
    }

    /// <summary>
    /// -1 forces the first real state to apply its visuals.
    /// </summary>
    int _oldState = -1;
    // Update is called once per frame
    void Update()
    {
        if (EntityData != null && EntityData.Entity != null)
        {
            // The state is 0 when empty, 1 while full and working, and 2 when full and done;
            // "Done" is only read when "Full" is 1.
            var state = EntityData.Entity.EntityState.Status.ContainsKey("Full") && EntityData.Entity.EntityState.Status["Full"] == 1 ?
                EntityData.Entity.EntityState.Status.ContainsKey("Done") && EntityData.Entity.EntityState.Status["Done"] == 1 ? 2 : 1 : 0;
            // Visuals are switched only when the state changes, so particle systems are not
            // restarted every frame.
            if(_oldState != state)
            {
                // In each branch, objects are hidden before the new state's objects are shown, so
                // an object listed in two arrays ends up active.
                if(state == 0)
                {
                    foreach(var working in Working)
                    {
                        working.SetActive(false);
                    }
                    foreach (var full in Full)
                    {
                        full.SetActive(false);
                    }
                    foreach (var empty in Empty)
                    {
                        empty.SetActive(true);
                    }
                } else if (state == 1)
                {
                    foreach (var empty in Empty)
                    {
                        empty.SetActive(false);
                    }
                    foreach (var full in Full)
                    {
                        full.SetActive(false);
                    }
                    foreach (var working in Working)
                    {
                        working.SetActive(true);
                    }
                }
                else if (state == 2)
                {
                    foreach (var empty in Empty)
                    {
                        empty.SetActive(false);
                    }
                    foreach (var working in Working)
                    {
                        working.SetActive(false);
                    }
                    foreach (var full in Full)
                    {
                        full.SetActive(true);
                    }
                }
                _oldState = state;
            }
        }
    }
}
