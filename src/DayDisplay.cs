using System.Globalization;
using TMPro;
using UnityEngine;

public class DayDisplay : MonoBehaviour
{
    private GameData _gameData;
    private TextMeshProUGUI _text;
    private void Start()
    {
        _gameData = FindObjectOfType<GameData>();
        _text = GetComponent<TextMeshProUGUI>();
    }

    void Update()
    {
        // Shows the raw day index with the localized word title-cased for the current culture.
        _text.text = $"{CultureInfo.CurrentCulture.TextInfo.ToTitleCase(GameData.GetLocalizedCommonToken("Day"))} {_gameData.CurrentSimulation.CurrentTime.GetDay()}";
    }
}
