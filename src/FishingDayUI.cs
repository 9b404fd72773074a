/*
 * Shows a countdown panel on the fishing holiday while fishing has been accepted and the hour is
 * before 16, and hides it otherwise. The holiday lookup is repeated only when the day of year
 * changes. SetActive touches the GameObject only on its first call or when the state flips.
 */
using TMPro;
using UnityEngine;

using SocialSimulator;

public class FishingDayUI : MonoBehaviour
{
    public TextMeshProUGUI TimerText;
    public GameObject ToActivate;

    private long _cachedDayOfYear;
    private bool _isFishingHoliday;
    private bool _init = false;
    private bool _active = false;

    private void Start()
    {
        
    }

    private void Update()
    {
        if (GameData.Instance)
        {
            long dayOfYear = GameData.Instance.CurrentSimulation.CurrentTime.GetDayOfYear();
            if (dayOfYear != _cachedDayOfYear)
            {
                _isFishingHoliday = GameData.Instance.IsHoliday() == "FishingDay";
                _cachedDayOfYear = dayOfYear;
            }

            if (_isFishingHoliday && GameData.Instance.FishingData.Accepted && GameData.Instance.CurrentSimulation.CurrentTime.GetHour() < 16)
            {
                SetActive(true);
                if (_active)
                {
                    // Remaining time is the constant 57600 minus the current time of day, split
                    // into whole hours by TICKS_IN_HOUR, with the remainder divided by 60 for
                    // minutes.
                    int timeOfDay = 57600 - GameData.Instance.CurrentSimulation.CurrentTime.GetTimeOfDay();
                    int hour = timeOfDay / SocialSimulator.Data.FarmTime.TICKS_IN_HOUR;

                    string minute = ((timeOfDay % SocialSimulator.Data.FarmTime.TICKS_IN_HOUR) / 60).ToString();
                    // Pads single-digit minutes: a value of 7 is shown as "07".
                    minute = minute.Length == 1 ? "0" + minute : minute;
                    TimerText.text = string.Format("<mspace=.6em>{0}</mspace>:<mspace=.6em>{1}", hour, minute);

                }
            }
            else
            {
                SetActive(false);
            }
        }
    }

    private void SetActive(bool active)
    {
        // The _init flag forces the first call through, so ToActivate gets a defined state even
        // when the request matches the default _active of false.
        if (!_init || active != _active)
        {
            ToActivate.SetActive(active);
            _init = true;
            _active = active;
        }
    }
}
