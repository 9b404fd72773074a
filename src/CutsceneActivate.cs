/*
 * Mirrors GameData's StumpHouseOpen flag onto two object lists: ToActivate follows the flag and
 * ToDeactivate follows its inverse.
 */
using UnityEngine;

public class CutsceneActivate : MonoBehaviour
{
    public GameObject[] ToActivate;
    public GameObject[] ToDeactivate;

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
        if (GameData.Instance != null)
        {
            bool newState = GameData.Instance.StumpHouseOpen;
            SetActiveState(newState);
        }
    }

    private void SetActiveState(bool setActive)
    {
        // _once forces the first application. After that, objects are touched only when the flag
        // flips, not every frame.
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
        }
    }
}
