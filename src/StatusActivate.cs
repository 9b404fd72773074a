/*
 * Shows or hides objects depending on whether the linked entity's status entry named Condition
 * equals Value, checked in Start and every Update. With FindInteractableData set, a missing
 * InteractableData is looked up on the parents at each check until one is found.
 */
using UnityEngine;

public class StatusActivate : MonoBehaviour
{
    public InteractableData InteractableData;

    public string Condition;
    public long Value;
    public bool FindInteractableData;

    public GameObject ToActivate;

    private bool _once;
    private bool _previous;

    // Use this for initialization
    private void Start()
    {
        Check();
    }

    // Update is called once per frame
    private void Update()
    {
        Check();
    }

    private void Check()
    {
        if (FindInteractableData && InteractableData == null)
        {
            InteractableData = GetComponentInParent<InteractableData>();
        }
        // A missing data component, entity or status key all count as inactive.
        bool isActive = InteractableData != null && InteractableData.Entity != null && InteractableData.Entity.EntityState.Status.ContainsKey(Condition) && InteractableData.Entity.EntityState.Status[Condition] == Value;
        // Writes happen only on the first check or when the result changes. ToActivate is toggled
        // if set; otherwise every direct child is.
        if (!_once || isActive != _previous)
        {
            _once = true;
            _previous = isActive;
            if (ToActivate != null)
            {
                ToActivate.SetActive(isActive);
            }
            else
            {
                foreach (Transform child in transform)
                {
                    child.gameObject.SetActive(isActive);
                }
            }
        }
    }
}
