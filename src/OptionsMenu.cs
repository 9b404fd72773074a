/*
 * Options tab. Awake loads the saved volume levels into four sliders, and Start hooks each slider
 * so changes go both to FarmSceneManager's settings and to the matching live audio manager.
 * OnEnable builds explicit keyboard and gamepad navigation for the button list and registers it
 * with the parent TabbedMenu until the tab is disabled. The buttons play the select sound and
 * toggle music or show and hide the graphics subpanel.
 */
using FMODUnity;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class OptionsMenu : MonoBehaviour
{
    public TabbedMenu Parent;
    public GameObject Graphics;
    public SliderPointerUp MasterSlider;
    public Slider MusicSlider;
    public SliderPointerUp SoundEffectSlider;
    public Slider AmbientSlider;
    public Transform ButtonListParent;
    public Selectable[] LeftColumn;
    public Selectable[] RightColumn;

    /// <summary>
    /// The _prev fields hold the last normalized value pushed for each slider, and the listeners
    /// compare against them so an unchanged value is not sent again.
    /// </summary>
    public float _prevMusic = 0f;
    public float _prevSoundEffect = 0f;
    public float _prevAmbient = 0f;
    public float _prevMaster = 0f;
    
    // Start is called before the first frame update
    void Start()
    {
        // Listeners read normalizedValue rather than the raw argument, so the 0-1 level sent on
        // does not depend on each slider's min and max. Master volume goes to both the scene
        // settings and the ambient manager's master level.
        MasterSlider.onValueChanged.AddListener((value) =>
        {
            if (MasterSlider.normalizedValue != _prevMaster)
            {
                _prevMaster = MasterSlider.normalizedValue;
                FarmSceneManager.Singleton.SetMasterVolume(_prevMaster);
                AmbientManager.Instance.ChangeMasterVolume(_prevMaster);
            }
        });
        MusicSlider.onValueChanged.AddListener((value) =>
        {
            if (MusicSlider.normalizedValue != _prevMusic)
            {
                _prevMusic = MusicSlider.normalizedValue;
                FarmSceneManager.Singleton.SetMusicVolume(_prevMusic);
                MusicManager.Instance.ChangeVolume(_prevMusic);
            }
        });
        SoundEffectSlider.onValueChanged.AddListener((value) =>
        {
            if (SoundEffectSlider.normalizedValue != _prevSoundEffect)
            {
                _prevSoundEffect = SoundEffectSlider.normalizedValue;
                FarmSceneManager.Singleton.SetSoundEffectVolume(_prevSoundEffect);
                SoundEffectManager.Instance.ChangeVolume(_prevSoundEffect);
            }
        });
        AmbientSlider.onValueChanged.AddListener((value) =>
        {
            if (AmbientSlider.normalizedValue != _prevAmbient)
            {
                _prevAmbient = AmbientSlider.normalizedValue;
                FarmSceneManager.Singleton.SetAmbientVolume(_prevAmbient);
                AmbientManager.Instance.ChangeVolume(_prevAmbient);
            }
        });
        

        // The select sound plays on pointer release rather than on each value change, so a drag
        // sounds once instead of once per step.
        MasterSlider.onPointerUp.AddListener((value) =>
        {
            SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);
        });

        SoundEffectSlider.onPointerUp.AddListener((value) =>
        {
            SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);
        });
    }

    // Update is called once per frame
    void Update()
    {

    }

    /// <summary>
    /// Awake runs before Start, so these slider assignments happen before any listener is attached
    /// and do not echo the saved values back to the audio managers.
    /// </summary>
    void Awake()
    {
        _prevMusic = FarmSceneManager.PlayerConfig.MusicVolume;
        MusicSlider.normalizedValue = _prevMusic;
        _prevSoundEffect = FarmSceneManager.PlayerConfig.SoundEffectVolume;
        SoundEffectSlider.normalizedValue = _prevSoundEffect;
        _prevMaster = FarmSceneManager.PlayerConfig.MasterVolume;
        MasterSlider.normalizedValue = _prevMaster;
        _prevAmbient = FarmSceneManager.PlayerConfig.AmbientVolume;
        AmbientSlider.normalizedValue = _prevAmbient;
    }

    private List<Selectable> _selectables;
    /// <summary>
    /// Rebuilt on every enable because which children are interactable may change. Only the first
    /// Selectable under each direct child of ButtonListParent is taken.
    /// </summary>
    void OnEnable()
    {
        _selectables = new List<Selectable>();

        foreach (Transform child in ButtonListParent)
        {
            Selectable selectable = child.gameObject.GetComponentInChildren<Selectable>();
            if (selectable && selectable.interactable)
            {
                _selectables.Add(selectable);
                Parent.Menu.Add(selectable);
            }
        }
        
        for (int i = 0; i < _selectables.Count; i++)
        {
            // The modulo terms never wrap here, because the first entry goes up to TabButtons[2]
            // and the last entry has no down target. With three entries the order is tab, 0, 1, 2,
            // then nothing.
            _selectables[i].navigation = new Navigation
            {
                mode = Navigation.Mode.Explicit,
                selectOnUp = i == 0 ? Parent.TabButtons[2] : _selectables[(i - 1 + _selectables.Count) % _selectables.Count],
                selectOnDown = i == _selectables.Count - 1 ? null : _selectables[(i + 1 + _selectables.Count) % _selectables.Count]
            };
        }

        // Assumes at least one interactable entry was found; the first one becomes the tab's down
        // target.
        Parent.SetDownSelectable(_selectables[0]);
    }

    void OnDisable()
    {
        foreach (Selectable selectable in _selectables)
        {
            Parent.Menu.Remove(selectable);
        }
    }

    public void MusicClick()
    {
        SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);
        MusicManager.Instance.ToggleMusic();
    }

    public void GraphicsClick()
    {
        SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);
        Graphics.SetActive(true);
    }

    public void BackClicked()
    {   
        SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);
        gameObject.SetActive(false);
    }

    public void OnSoundPointerUp()
    {
        SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);
    }

    public void Reset()
    {
        Graphics.SetActive(false);
    }
}
