/*
 * Applies the static flag _is to two object lists: ToActivate objects take its value and
 * ToDeactivate objects take the opposite.
 */
using UnityEngine;

public class SActivate : MonoBehaviour
{
    static bool _is = false;
    public GameObject[] ToActivate;
    public GameObject[] ToDeactivate;

    bool _oldState = false;
    bool _once = false;

    void Start()
    {
        Update();
    }

    void Update()
    {
        SetActiveState(_is);
    }

    void OnEnable()
    {
        Update();
    }
    void SetActiveState(bool setActive)
    {
        // Writes on the first call, and after that only when the flag differs from the last value
        // applied.
        if (!_once || _oldState != setActive)
        {
            _once = true;
            _oldState = setActive;
            foreach (var item in ToActivate)
            {
                item.SetActive(setActive);
            }

            foreach (var item in ToDeactivate)
            {
                item.SetActive(!setActive);
            }
        }
    }
}
