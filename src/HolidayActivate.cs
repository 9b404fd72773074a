/*
 * Shows or hides two sets of objects by a daily time window plus either a named holiday or a blood
 * moon. Each frame Update checks the cosmetic time of day, then the day condition, and passes the
 * result to SetActiveState, which touches the objects only on its first call or when the result
 * flips.
 */
using UnityEngine;

public class HolidayActivate : MonoBehaviour
{
    private long _oldDay = -1;

    public bool BloodMoon;
    public string Holiday;
    public long ActivateTime;
    public long DeactivateTime;
    public GameObject[] ToActivate;
    public GameObject[] ToDeactivate;

    private bool _once;
    private bool _oldState;
    private bool _dayMatches;

    // Start is called before the first frame update
    void Start()
    {
        // Running Update here applies the right state during Start, before the first regular
        // Update.
        Update();
    }

    // Update is called once per frame
    void Update()
    {
        if (GameData.Instance != null)
        {
            long timeOfDay = GameData.Instance.GetCosmeticTimeOfDay();
            bool timeWorks;
            // With ActivateTime 20 and DeactivateTime 4 the else branch wraps past midnight: 22
            // and 2 pass, 10 fails. Equal bounds also take the else branch and pass at every time.
            if (ActivateTime < DeactivateTime)
            {
                timeWorks = ActivateTime <= timeOfDay && timeOfDay <= DeactivateTime;
            } else
            {
                timeWorks = ActivateTime <= timeOfDay || timeOfDay <= DeactivateTime;
            }
            if (timeWorks || BloodMoon)
            {
                long dayOfYear = GameData.Instance.CurrentSimulation.CurrentTime.GetDayOfYear();
                // The holiday result is cached per day of year, while a blood moon is checked
                // again every frame.
                if (dayOfYear != _oldDay || BloodMoon)
                {
                    if (BloodMoon)
                    {
                        _dayMatches = GameData.Instance.BloodMoonActive();
                    } else
                    {
                        _dayMatches = Holiday == GameData.Instance.IsHoliday();
                    }
                    _oldDay = dayOfYear;
                }
                SetActiveState(_dayMatches);
            }
            else
            {
                SetActiveState(false);
            }
            
        }
    }

    private void SetActiveState(bool setActive)
    {
        // _once makes the first call write every object even when setActive is false.
        if (!_once || _oldState != setActive)
        {
            _once = true;
            _oldState = setActive;
            foreach (GameObject gameObject in ToActivate)
            {
                gameObject.SetActive(setActive);
            }
            foreach (GameObject gameObject in ToDeactivate)
            {
                gameObject.SetActive(!setActive);
            }
        }
    }

    

}
