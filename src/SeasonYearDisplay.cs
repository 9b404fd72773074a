/*
 * Each frame, writes the current simulation month and year into a text label as month, dash, year,
 * with the month looked up in a four-entry season table and localized.
 */
using TMPro;

using UnityEngine;

public class SeasonYearDisplay : MonoBehaviour
{
    public static string[] Months = new string[] { "Spring", "Summer", "Fall", "Winter" };

    public TextMeshProUGUI text;

    private GameData _gameData;

    private void Start()
    {
        _gameData = FindObjectOfType<GameData>();
    }

    public static string GetLocalizedMonth(long month)
    {
        // The month value indexes Months directly, so it must be 0 to 3.
        return GameData.GetLocalizedCommonToken(Months[month]);
    }

    private void Update()
    {
        string month = GetLocalizedMonth(_gameData.CurrentSimulation.CurrentTime.GetMonth());
        string year = _gameData.CurrentSimulation.CurrentTime.GetYear().ToString();
        text.text = month + " - " + year;
    }
}
