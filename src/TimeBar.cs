/*
 * Fills a bar image with the current simulation's time of day, which it reads through the scene's
 * GameData.
 */
using SocialSimulator.Data;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TimeBar : MonoBehaviour
{
    public Image FilledImage;

    private GameData _gameData;

    void Start()
    {
        _gameData = FindObjectOfType<GameData>();
    }

    private void Update()
    {
        // The value is shifted by 18 × 3600, wrapped to one 86400-long day and scaled to 0–1. A
        // time of 21600 gives 0, and 64800 gives (64800 + 64800) % 86400 / 86400 = 0.5.
        FilledImage.fillAmount = ((_gameData.CurrentSimulation.CurrentTime.GetTimeOfDay() + (18 * 60 * 60)) % (24 * 60 * 60)) / ((float)(24 * 60 * 60));
    }
}
