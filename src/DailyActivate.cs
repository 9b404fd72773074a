/*
 * Shows ToActivate and hides ToDeactivate on the days selected in ActivateDays, and does the
 * reverse on other days. Each frame the cosmetic day is checked, but objects change only on the
 * first pass or when the result flips.
 */
using SocialSimulator.Data;
using UnityEngine;

public class DailyActivate : MonoBehaviour
{
    public FLAGGED_DAY_OF_WEEK ActivateDays;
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
            long day = GameData.Instance.GetCosmeticDay();
            // Maps the cosmetic day index to its weekday flag.
            FLAGGED_DAY_OF_WEEK dayOfWeek = FarmTime.FlaggedDaysOfWeek[day];
            // Masks out every other flag. For example, if ActivateDays holds two day flags and
            // today's flag is one of them, the result equals today's flag.
            if ((ActivateDays & dayOfWeek) == dayOfWeek)
            {
                SetActiveState(true);
            }
            else
            {
                SetActiveState(false);
            }
        }
    }

    private void SetActiveState(bool setActive)
    {
        // _once forces the first application. After that, objects are touched only when the result
        // changes.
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
