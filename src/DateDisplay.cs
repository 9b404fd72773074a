/*
 * Every frame shows the localized weekday name and a running day number for the current simulation
 * time.
 */
using SocialSimulator.Data;
using TMPro;
using UnityEngine;

public class DateDisplay : MonoBehaviour
{
    public TextMeshProUGUI text;
    private GameData _gameData;
    private void Start()
    {
        _gameData = FindObjectOfType<GameData>();
    }

    void Update()
    {
        string date = GameData.GetLocalizedCommonToken(FarmTime._dayOfWeek[_gameData.CurrentSimulation.CurrentTime.GetDay()]);
        // The count starts at one and adds seven per week, so day 2 of week 1 shows as 10.
        int number = _gameData.CurrentSimulation.CurrentTime.GetDay() +
                     _gameData.CurrentSimulation.CurrentTime.GetWeek() * 7 + 1;
        // ReSharper disable once StringLiteralTypo
        text.text = $"{date} {number}";
    }
}
