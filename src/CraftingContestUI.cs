/*
 * Shows a countdown while a crafting contest is running on the current day, the player has
 * accepted it, and the hour is before 15. It caches the holiday check per day of year, and it
 * toggles the ToActivate object only when its visibility actually changes.
 */
using TMPro;
using UnityEngine;
using SocialSimulator.Data;

public class CraftingContestUI : MonoBehaviour
{
    public TextMeshProUGUI TimerText;
    public GameObject ToActivate;

    private long _cachedDayOfYear;
    private bool _isCraftingContest;
    private bool _init;
    private bool _active;

    private void Start()
    {
    }

    private void Update()
    {
        if(GameData.Instance)
        {
            var dayOfYear = GameData.Instance.CurrentSimulation.CurrentTime.GetDayOfYear();
            // GameData.Instance.IsHoliday() is queried once per new day of year and reused on
            // every other frame.
            if(dayOfYear != _cachedDayOfYear)
            {
                _isCraftingContest = GameData.Instance.IsHoliday() == "CraftingContest";
                _cachedDayOfYear = dayOfYear;
            }

            if(_isCraftingContest && GameData.Instance.CraftingContestData.Accepted && 
                GameData.Instance.CurrentSimulation.CurrentTime.GetHour() < 15)
            {
                SetActive(true);
                if(_active)
                {
                    // The remaining ticks run until a time of day of 54000. Whole hours come from
                    // integer division by TICKS_IN_HOUR, and minutes from the remainder divided by
                    // 60.
                    var totalTime = 54000 - GameData.Instance.CurrentSimulation.CurrentTime.GetTimeOfDay();
                    int hours = totalTime / FarmTime.TICKS_IN_HOUR;
                    string minutes = (totalTime % FarmTime.TICKS_IN_HOUR / 60).ToString();
                    // Pads single-digit minutes, so 5 is shown as "05".
                    minutes = minutes.Length == 1 ? "0" + minutes : minutes;
                    TimerText.text = $"<mspace=.6em>{hours}</mspace>:<mspace=.6em>{minutes}";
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
        // The _init flag forces the first call to apply its state even when it equals the default
        // false of _active.
        if(!_init || active != _active)
        {
            ToActivate.SetActive(active);
            _init = true;
            _active = active;
        }
    }
}
