/*
 * Each frame, turns the ToActivate objects on when the current day index has an entry in Funerals,
 * and off otherwise. Objects are only touched on the first call or when that result changes.
 */
using UnityEngine;

public class FuneralActivate : MonoBehaviour
{
    public GameObject[] ToActivate;
    bool _oldState;
    bool _once;
    void Start()
    {
        Update();
    }

    void Update()
    {
        if(GameData.Instance != null)
        {
            // The day index is the current time divided by TICKS_IN_DAY.
            SetActiveState(GameData.Instance.Funerals.ContainsKey(GameData.Instance.CurrentSimulation.CurrentTime.CurrentTime / SocialSimulator.Data.FarmTime.TICKS_IN_DAY));
        }
    }

    void SetActiveState(bool setActive)
    {
        // _once forces the first call to apply its state even when it matches _oldState's default
        // of false.
        if (!_once || _oldState != setActive)
        {
            _once = true;
            _oldState = setActive;
            foreach(GameObject gm in ToActivate)
            {
                gm.SetActive(setActive);
            }
        }
    }
}
