/*
 * Shows the simulation clock as TextMeshPro rich text. Update rebuilds the text only when the
 * minute count changes or the player's 12/24-hour setting flips. The static Format method does the
 * conversion and can be called from elsewhere; with spacing, it uses monospace tags so the digits
 * keep a fixed width.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Localization.Settings;

public class TimeDisplay : MonoBehaviour
{
    public TextMeshProUGUI text;
    private GameData _gameData;
    /// <summary>
    /// -1 cannot equal a real minute count, so the first Update always writes the text.
    /// </summary>
    private long _oldMinute = -1;
    private bool _oldClock24 = false;

    void Start()
    {
        _gameData = FindObjectOfType<GameData>();
    }

    void Update()
    {
        bool forceUpdate = false;
        bool clock24 = FarmSceneManager.PlayerConfig.Clock24;

        if (_oldClock24 != clock24)
        {
            _oldClock24 = clock24;
            forceUpdate = true;
        }

        // This is the minute count that decides redraws, and it matches the minute step used in
        // Format.
        long currentMinute = _gameData.CurrentSimulation.CurrentTime.CurrentTime / 60;

        if (!forceUpdate)
        {
            if (_oldMinute == currentMinute)
            {
                return;
            }
        }

        _oldMinute = currentMinute;
        text.text = Format(_gameData.CurrentSimulation.CurrentTime.CurrentTime, true);
    }

    public static string Format(long time, bool spacing = false)
    {
        bool clock24 = FarmSceneManager.PlayerConfig.Clock24;
        // Hours wrap at 24, so times past one day still show as a clock hour.
        long hours = (time / SocialSimulator.Data.FarmTime.TICKS_IN_HOUR) % 24;
        bool pm = false;
        string hhText;

        if (clock24)
        {
            hhText = $"{hours}";
        } else 
        {
            // The 12-hour conversion works like this: 0 becomes 12 AM, 12 stays 12 PM, and 13
            // becomes 1 PM.
            if (hours >= 12)
            {
                pm = true;
            }
       
            if (hours > 12)
            {
                hours = hours - 12;
            }

            if (hours == 0) 
            {
                hours = 12;
            }
            
            hhText = $"{hours}";
        }
        
        // With spacing, single-digit hours get a leading space so the colon does not shift.
        if (spacing && hhText.Length < 2) hhText = " " + hhText;
        string mmText = $"{(time / 60) % 60}";
        // Minutes are zero-padded, so 5 shows as "05".
        if (mmText.Length == 1) mmText = "0" + mmText;

        // The AM/PM suffix comes from localized UI strings. It is added only on the 12-hour clock,
        // and with spacing it also gets extra spacing tags.
        string gameTimeFormat = spacing ?
                (clock24 ? "<mspace=.6em>" + hhText + "</mspace>:<mspace=.6em>" + mmText : "<mspace=.6em>" + hhText + "</mspace>:<mspace=.6em>" + mmText + "<mspace=1em><cspace=-0.2em>" + (pm ? GameData.GetLocalizedUIString("Time - PM") : GameData.GetLocalizedUIString("Time - AM")) + "</cspace>") : 
                (clock24 ? hhText + ":" + mmText : hhText + ":" + mmText + " " + (pm ? GameData.GetLocalizedUIString("Time - PM") : GameData.GetLocalizedUIString("Time - AM")));

        return gameTimeFormat;
    }
}
