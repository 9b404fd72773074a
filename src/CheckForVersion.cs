/*
 * Plays a chain of timed fades, one PrerollInfo entry at a time, then loads the persistent scene
 * through Addressables. Each entry fades its Image from FadeOutColor to FadeInColor, holds it, and
 * fades back, and its TurnOn object is active only during that entry. Update drives all of it from
 * _currentTime, which returns to zero whenever _index advances.
 */
using FMOD.Studio;
using FMODUnity;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SocialSimulator.Data;
using System;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

[System.Serializable]
public class PrerollInfo
{
    public float FadeInTime;
    public float BetweenFadeTime;
    public float FadeOutTime;
    public Image Image;
    public GameObject TurnOn;
    public Color FadeOutColor;
    public Color FadeInColor;
}
public class Preroll : MonoBehaviour
{
    public PrerollInfo[] Infos;
    float _currentTime = 0f;
    int _index = 0;

    void Start()
    {
        // Keeps the fades and the scene load running while the window lacks focus.
        Application.runInBackground = true;
        _currentTime = 0f;
        _index = 0;
        // Start needs Infos to hold at least one entry, since index 0 is read without a check.
        if (Infos[_index].TurnOn)
            Infos[_index].TurnOn.SetActive(true);
    }
    bool once = false;
    void Update()
    {
        _currentTime += Time.deltaTime;
        // The phase is chosen by comparing elapsed time with running totals. With FadeInTime 1,
        // BetweenFadeTime 2 and FadeOutTime 1, time 3.5 falls in the fade-out at Lerp factor 0.5.
        // A phase of zero length is skipped, so its division never runs.
        if (_currentTime < Infos[_index].FadeInTime)
        {
            if (Infos[_index].Image)
                Infos[_index].Image.color = Color.Lerp(Infos[_index].FadeOutColor, Infos[_index].FadeInColor, _currentTime / Infos[_index].FadeInTime);
        } else
        if (_currentTime < Infos[_index].FadeInTime+ Infos[_index].BetweenFadeTime)
        {
            if (Infos[_index].Image)
                Infos[_index].Image.color = Infos[_index].FadeInColor;
        } else
        if (_currentTime < Infos[_index].FadeInTime + Infos[_index].BetweenFadeTime + Infos[_index].FadeOutTime)
        {
            if (Infos[_index].Image)
                Infos[_index].Image.color = Color.Lerp(Infos[_index].FadeInColor, Infos[_index].FadeOutColor, (_currentTime - Infos[_index].FadeInTime - Infos[_index].BetweenFadeTime) / Infos[_index].FadeOutTime);
        }  else if (_index + 1 == Infos.Length)
        {
            // The last entry's timeline has ended, and the flag stops the load from being
            // requested again on later frames.
            if (!once)
            {
                once = true;
                Addressables.LoadSceneAsync("Assets/Persistant.unity", LoadSceneMode.Single, true, 100);
            }
        } else
        {
            if (Infos[_index].Image)
                Infos[_index].Image.color = Infos[_index].FadeOutColor;
            if (Infos[_index].TurnOn)
                Infos[_index].TurnOn.SetActive(false);
            _index++;
            _currentTime = 0f;
            if (Infos[_index].TurnOn)
                Infos[_index].TurnOn.SetActive(true);
            if (Infos[_index].Image)
                Infos[_index].Image.color = Infos[_index].FadeOutColor;
     
        }
    }
}
