/*
 * Fades a full-screen black overlay in and out using unscaled time, with alpha equal to
 * _currentFade / FadeTime. Instance is set to the most recently started component.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class GameFade : MonoBehaviour
{
    public static GameFade Instance;

    public Image FadeOverlay;
    public bool FadeOut;

    public float FadeTime = 1;

    public Action OnFadeOut;
    public bool Faded;
    public bool InvokeNextFrame;

    public float _currentFade;

    void Start()
    {
        Instance = this;
    }

    
    void Update()
    {
        if (InvokeNextFrame)
        {
            // Once fully faded, OnFadeOut runs on the following frame and is then cleared, so it
            // fires once per assignment.
            OnFadeOut?.Invoke();
            OnFadeOut = null;
            InvokeNextFrame = false;
        }

        if (FadeOut)
        {
            FadeOverlay.enabled = true;
            // Faded turns true as soon as the fade starts and turns false only after the overlay
            // has fully cleared.
            Faded = true;
            _currentFade += Time.unscaledDeltaTime;
            if (_currentFade > FadeTime)
            {
                _currentFade = FadeTime;
                InvokeNextFrame = true;
            }
        }
        else
        {
            _currentFade -= Time.unscaledDeltaTime;
            if (_currentFade < 0)
            {
                _currentFade = 0;
                FadeOverlay.enabled = false;
                Faded = false;
            }
        }

        // With FadeTime 1, a quarter second into the fade gives alpha 0.25.
        FadeOverlay.color = new Color(0, 0, 0, _currentFade / FadeTime);
    }

    void InstantFadeIn()
    {
        // Skips the gradual fade back and hides the overlay at once.
        FadeOut = false;
        _currentFade = 0;
        FadeOverlay.enabled = false;
    }
}
