/*
 * Follows FarmSceneManager's DemoMode flag. ToActivate objects and ComponentToActivate colliders
 * are on in demo mode, and the other two lists are on outside it. Changes are applied only on the
 * first pass or when the flag flips.
 */
using UnityEngine;

public class DemoActivate : MonoBehaviour
{
    public GameObject[] ToActivate;
    public GameObject[] ToDeactivate;
    public BoxCollider[] ComponentToActivate;
    public BoxCollider[] ComponentToDeactivate;

    private bool _once;
    private bool _oldState;

    // Start is called before the first frame update
    void Start()
    {
        // Applies the state right away rather than waiting for the first frame.
        Update();
    }

    // Update is called once per frame
    void Update()
    {
        if (FarmSceneManager.Singleton != null)
        {
            bool newState = FarmSceneManager.Singleton.DemoMode;
            SetActiveState(newState);
        }
    }

    private void SetActiveState(bool setActive)
    {
        // _once forces the first application. After that, changes apply only when the flag flips.
        if (!_once || _oldState != setActive)
        {
            _once = true;
            _oldState = setActive;

            foreach (var current in ToActivate)
            {
                current.SetActive(setActive);
            }

            foreach (var current in ToDeactivate)
            {
                current.SetActive(!setActive);
            }

            // The collider lists may be null and are then skipped.
            if (ComponentToActivate != null)
            {
                foreach (var component in ComponentToActivate)
                {
                    // Toggles each collider's enabled flag, not its GameObject's active state.
                    component.enabled = setActive;
                }
            }
                
            if (ComponentToDeactivate != null)
            {
                foreach (var component in ComponentToDeactivate)
                {
                    component.enabled = !setActive;
                }
            }
        }
    }
}
