/*
 * Drives a graphics settings tab. Cave brightness, snow, water, anti-aliasing and switch boost go
 * to FarmSceneManager as soon as their controls change, while display mode, resolution and VSync
 * are applied only in ApplyClicked. The resolution list depends on the selected mode: a fixed list
 * for windowed, or the screen's 16:9 resolutions otherwise. OnEnable adds the active controls to
 * the parent tab menu with explicit two-column navigation and OnDisable removes them. Update keeps
 * the mode dropdown in step with fullscreen changes made outside this menu.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;

public class GraphicsMenu : MonoBehaviour
{
	public TabbedMenu Parent;
	public TMP_Dropdown2 ModeDropdown;
	public TMP_Dropdown2 ResolutionDropdown;
	public TMP_Dropdown2 VSyncDropdown;
	public Transform ButtonListParent;
	public Slider CaveBrightness;
	public TMP_Dropdown2 SnowDropdown;
	/// <summary>
	/// Dropdown values index these arrays directly, so each array's order decides which setting
	/// each option picks; UpdateModes inverts them to show the saved setting.
	/// </summary>
	public static SnowEffectsOptions[] SnowOptions = new SnowEffectsOptions[] { SnowEffectsOptions.HIGH, SnowEffectsOptions.LOW, SnowEffectsOptions.OFF };
	public TMP_Dropdown2 WaterDropdown;
	public static WaterQualityOptions[] WaterOptions = new WaterQualityOptions[] { WaterQualityOptions.HIGH, WaterQualityOptions.LOW };
	public TMP_Dropdown2 AntiAliasingDropdown;
	public static AntiAliasingMode[] AntiAliasingOptions = new AntiAliasingMode[] { AntiAliasingMode.OFF, AntiAliasingMode.FXAA, AntiAliasingMode.SMAA };
	public TMP_Dropdown2 SwitchBoostDropdown;
	public static SwitchBoost[] SwitchBoostOptions = new SwitchBoost[] { SwitchBoost.OFF, SwitchBoost.ON };
    public Selectable[] LeftColumn;
    public Selectable[] RightColumn;

	public GameObject[] DisableOnS;
	public GameObject[] EnableOnS;

	public GameObject[] DisableOnX;
	public GameObject[] EnableOnX;

	/// <summary>
	/// Set by ApplyClicked so that the next Update skips one sync of the mode dropdown from Screen.
	/// </summary>
	private bool _fullScreenChanged;
	/// <summary>
	/// Screen mode at the end of the last Update, used to spot mode changes made outside this menu.
	/// </summary>
	private FullScreenMode _oldMode;

	/// <summary>
	/// Resolutions behind ResolutionDropdown; option i is allResolutions[i].
	/// </summary>
	List<Tuple<int, int>> allResolutions = new List<Tuple<int, int>>();
	List<Tuple<int, int>> WindowedResolutions = new List<Tuple<int, int>>()
    {
        new Tuple<int, int>(1280, 720),
        new Tuple<int, int>(1600, 900),
        new Tuple<int, int>(1920, 1080),
        new Tuple<int, int>(2560, 1440),
        new Tuple<int, int>(3840, 2160),
    };
    /// <summary>
    /// VSync counts offered, each paired with its label; choosing option i applies Item1 of entry
    /// i.
    /// </summary>
    List<Tuple<int, string>> VSyncCounts = new List<Tuple<int, string>>()
    {
        new Tuple<int, string>(0, "0"),
        new Tuple<int, string>(1, "1"),
        new Tuple<int, string>(2, "2"),
        new Tuple<int, string>(3, "3"),
        new Tuple<int, string>(4, "4"),
    };
    /// <summary>
    /// Option i of ModeDropdown stands for Modes[i]; every conversion between dropdown value and
    /// screen mode uses IndexOf on this list.
    /// </summary>
    private static List<FullScreenMode> Modes = new List<FullScreenMode>()
    {
		FullScreenMode.ExclusiveFullScreen,
        FullScreenMode.FullScreenWindow,
		FullScreenMode.MaximizedWindow,
		FullScreenMode.Windowed,
	};
    private static Dictionary<FullScreenMode, string> ModeStrings = new Dictionary<FullScreenMode, string>()
    {
		{ FullScreenMode.ExclusiveFullScreen, "Fullscreen" },
		{ FullScreenMode.FullScreenWindow, "Windowed Fullscreen" },
		{ FullScreenMode.MaximizedWindow, "Maximized" },
		{ FullScreenMode.Windowed, "Windowed" },
	};

    /// <summary>
    /// Controls added to the parent menu by OnEnable, kept so OnDisable removes exactly those.
    /// </summary>
    List<Selectable> _selectables;

	private void Start()
	{
		CaveBrightness.onValueChanged.AddListener(OnCaveBrightnessChanged);
		SnowDropdown.onValueChanged.AddListener(OnSnowDropdownChanged);
		WaterDropdown.onValueChanged.AddListener(OnWaterDropdownChanged);
		AntiAliasingDropdown.onValueChanged.AddListener(OnAntiAliasingChanged);
		SwitchBoostDropdown.onValueChanged.AddListener(OnSwitchBoostChanged);

        ModeDropdown.options = ModeStrings.Values.Select(name => new TMP_Dropdown2.OptionData(GameData.GetLocalizedUIString(name), name)).ToList();
        ModeDropdown.value = Modes.IndexOf(Screen.fullScreenMode);
        // A mode change only rebuilds the resolution list; nothing is applied until Apply.
        ModeDropdown.onValueChanged.AddListener((value) => UpateResolutionsOnWindowedModeChanged());

        UpdateModes();

        _oldMode = Screen.fullScreenMode;
    }

	void OnCaveBrightnessChanged(float value)
	{
		// The slider holds the setting scaled by maxValue, so dividing here passes a fraction:
		// slider value 7 with maxValue 10 passes 0.7.
		FarmSceneManager.Singleton.SetCaveBrightness(value / CaveBrightness.maxValue);
	}

	private void OnSnowDropdownChanged(int value)
	{
		FarmSceneManager.Singleton.SetSnowOption(SnowOptions[value]);
	}

	private void OnWaterDropdownChanged(int value)
	{
		FarmSceneManager.Singleton.SetWaterOption(WaterOptions[value]);
	}

	void OnAntiAliasingChanged(int value)
	{
		FarmSceneManager.Singleton.SetAntiAliasingOption(AntiAliasingOptions[value]);
	}

	void OnSwitchBoostChanged(int value)
	{
		FarmSceneManager.Singleton.SetAndSaveSwitchBoost(SwitchBoostOptions[value]);
	}

	/// <summary>
	/// Only controls that are non-null, active and interactable join navigation, so hidden or
	/// disabled rows are skipped and the indexes close up.
	/// </summary>
	private void OnEnable()
	{
		_selectables = new List<Selectable>();
		var leftSelectables = new List<Selectable>();
		var rightSelectables = new List<Selectable>();

        foreach(var selectable in LeftColumn)
        {
            if (selectable && selectable.gameObject.activeInHierarchy && selectable.interactable)
            { 
                leftSelectables.Add(selectable);
                Parent.Menu.Add(selectable);
                _selectables.Add(selectable);
            }
        }
        foreach (var selectable in RightColumn)
        {
            if (selectable && selectable.gameObject.activeInHierarchy && selectable.interactable)
            {
                rightSelectables.Add(selectable);
                Parent.Menu.Add(selectable);
                _selectables.Add(selectable);
            }
        }

        for (int i = 0; i < leftSelectables.Count; ++i)
        {
            // The top item of each column leads up to the first tab button, and the last item has
            // no down link. Moving across goes to the next index in the other column, capped at
            // its end: left item 0 goes to right item 1, and left item 4 with three right items
            // goes to right item 2.
            leftSelectables[i].navigation = new Navigation
            {
                mode = Navigation.Mode.Explicit,
                selectOnUp = i == 0 ? Parent.TabButtons[0] : leftSelectables[i - 1],
                selectOnLeft = null,
                selectOnDown = i == leftSelectables.Count - 1 ? null : leftSelectables[i + 1],
                selectOnRight = rightSelectables.Count > 0 ? rightSelectables[Math.Min(rightSelectables.Count - 1, i + 1)] : null
            };
        }

        for (int i = 0; i < rightSelectables.Count; ++i)
        {
            rightSelectables[i].navigation = new Navigation
            {
                mode = Navigation.Mode.Explicit,
                selectOnUp = i == 0 ? Parent.TabButtons[0] : rightSelectables[i - 1],
                selectOnLeft = leftSelectables.Count > 0 ? leftSelectables[Math.Min(leftSelectables.Count - 1, i + 1)] : null,
                selectOnDown = i == rightSelectables.Count - 1 ? null : rightSelectables[i + 1],
                selectOnRight = null
            };
        }

        // Gives the first control to the tab bar as its down target; at least one control must
        // pass the filter, or the index throws.
        Parent.SetDownSelectable(_selectables[0]);
	}

    private void OnDisable()
    {
        // Hides any open dropdown list when the tab is left.
        ModeDropdown.Hide();
        ResolutionDropdown.Hide();
        VSyncDropdown.Hide();

		foreach(var selectable in _selectables)
		{
            Parent.Menu.Remove(selectable);
        }
    }

    private void OnDestroy()
    {
        // Clears the listeners added to the mode dropdown in Start.
        ModeDropdown.onValueChanged.RemoveAllListeners();
    }

	private void OnAwake()
    {
        UpdateModes();
    }

	private void UpdateModes()
    {
        // When not fullscreen the dropdown shows Windowed, whatever Screen.fullScreenMode says.
        ModeDropdown.value = Screen.fullScreen ? Modes.IndexOf(Screen.fullScreenMode) : Modes.IndexOf(FullScreenMode.Windowed);
		
		UpdateResolutions();
		UpdateFrameLimit();

        // The slider shows the stored fraction times maxValue: 0.5 with maxValue 10 shows 5.
        CaveBrightness.value = FarmSceneManager.PlayerConfig.CaveBrightness * CaveBrightness.maxValue;

        // Reverse maps from a setting to its dropdown index; a saved value missing from its array
        // throws on lookup.
        var SnowIndexMap = new Dictionary<SnowEffectsOptions, int>();
        var WaterIndexMap = new Dictionary<WaterQualityOptions, int>();
        var AntiAliasingIndexMap = new Dictionary<AntiAliasingMode, int>();
        var SwitchBoostIndexMap = new Dictionary<SwitchBoost, int>();
        for (int i = 0; i < SnowOptions.Length; ++i)
        {
            SnowIndexMap[SnowOptions[i]] = i;
        }
        for (int i = 0; i < WaterOptions.Length; ++i)
        {
            WaterIndexMap[WaterOptions[i]] = i;
        }
        for (int i = 0; i < AntiAliasingOptions.Length; ++i)
        {
            AntiAliasingIndexMap[AntiAliasingOptions[i]] = i;
        }
        for (int i = 0; i < SwitchBoostOptions.Length; ++i)
        {
            SwitchBoostIndexMap[SwitchBoostOptions[i]] = i;
        }

        SnowDropdown.value = SnowIndexMap[FarmSceneManager.PlayerConfig.SnowEffects];
        WaterDropdown.value = WaterIndexMap[FarmSceneManager.PlayerConfig.WaterQuality];
        AntiAliasingDropdown.value = AntiAliasingIndexMap[FarmSceneManager.PlayerConfig.AntiAliasing];
    }

    private void UpateResolutionsOnWindowedModeChanged()
    {
        // Rebuilds only when crossing between Windowed and another mode, tracked by _windowed;
        // switching between two non-windowed modes keeps the current list.
        if ((ModeDropdown.value == Modes.IndexOf(FullScreenMode.Windowed) && !_windowed)
            || (ModeDropdown.value != Modes.IndexOf(FullScreenMode.Windowed) && _windowed))
        {
            UpdateResolutions();
        }
    }

    bool _windowed = false;
    private void UpdateResolutions()
    {
        var resolutions = Screen.resolutions;
        var displayInfo = Screen.mainWindowDisplayInfo;

        var dropDownNames = new List<TMP_Dropdown2.OptionData>();
        allResolutions = new List<Tuple<int, int>>();

        // Stays 0, the first option, when the current screen size isn't in the list.
        int currentResolutionIndex = 0;
        if (ModeDropdown.value == Modes.IndexOf(FullScreenMode.Windowed))
        {
            allResolutions = WindowedResolutions;
            for (int i = 0; i < allResolutions.Count; ++i)
            {
                Tuple<int, int> res = allResolutions[i];
                if(Screen.width == res.Item1 && Screen.height == res.Item2)
                {
                    currentResolutionIndex = i;
                }
            }
            _windowed = true;
        }
        else
        {
            foreach (var resolution in resolutions)
            {
                // Keeps exact 16:9 sizes only. 1920x1080 gives 120 and 120 and is kept; 1280x1024
                // gives 80 and 113 and is dropped; 1366x768 fails the first test.
                if (resolution.width % 16 == 0 && resolution.height % 9 == 0 && resolution.width / 16 == resolution.height / 9)
                {
                    // In windowed fullscreen, sizes larger than the window's display are left out.
                    if (ModeDropdown.value == Modes.IndexOf(FullScreenMode.FullScreenWindow) && (displayInfo.width < resolution.width || displayInfo.height < resolution.height))
                    {
                        continue;
                    }
                    var newRes = new Tuple<int, int>(resolution.width, resolution.height);
                    // Screen.resolutions can list one size several times at different refresh
                    // rates; Tuple compares by value, so Contains keeps one entry per size.
                    if (!allResolutions.Contains(newRes))
                    {
                        allResolutions.Add(newRes);

                        if (Screen.height == resolution.height && Screen.width == resolution.width)
                        {
                            currentResolutionIndex = allResolutions.Count - 1;
                        }
                    }
                }
            }
            _windowed = false;
        }

        foreach (var res in allResolutions)
        {
            dropDownNames.Add(new TMP_Dropdown2.OptionData(string.Format("{0}x{1}", res.Item1, res.Item2)));
        }

        ResolutionDropdown.options = dropDownNames;
        ResolutionDropdown.value = currentResolutionIndex;
	}

	private void UpdateFrameLimit()
    {
        VSyncDropdown.options = VSyncCounts.Select(kvp => new TMP_Dropdown2.OptionData(kvp.Item2)).ToList();

        // Falls back to the first entry when the current vSyncCount isn't in VSyncCounts.
        var index = 0;
        for (int i = 0; i < VSyncCounts.Count; ++i)
        {
            if (VSyncCounts[i].Item1 == QualitySettings.vSyncCount)
            {
                index = i;
            }
        }

        VSyncDropdown.value = index;
	}

	void Update()
	{
		// After Apply, one Update only clears the flag, so the mode just requested isn't
		// overwritten from Screen before it takes effect; _oldMode is still refreshed below.
		if(_fullScreenChanged)
		{
			_fullScreenChanged = false;
		}
        else if (_oldMode != Screen.fullScreenMode)
        {
            ModeDropdown.value = Screen.fullScreen ? Modes.IndexOf(Screen.fullScreenMode) : Modes.IndexOf(FullScreenMode.Windowed);
        }

        _oldMode = Screen.fullScreenMode;
    }

    public void ApplyClicked()
    {
		SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);

        // With an empty resolution list the current window size is used, so Apply can still change
        // the mode alone.
        var newRes = allResolutions.Count > 0 ? allResolutions[ResolutionDropdown.value] : new Tuple<int, int>(Screen.width, Screen.height); 
        var mode = Modes[ModeDropdown.value];

        _fullScreenChanged = true;

        // Calls SetResolution only when the size or mode differs from the current screen.
        if (newRes.Item1 != Screen.width || newRes.Item2 != Screen.height || Screen.fullScreenMode != mode)
        {
            Screen.SetResolution(newRes.Item1, newRes.Item2, mode);
        }

        // VSync is applied on every Apply, whether or not the display changed.
        FarmSceneManager.Singleton.SetVSyncCount(VSyncCounts[VSyncDropdown.value].Item1);
	}

    public void UnstuckClicked()
    {
        // Works only when CutsceneMode is 0; otherwise the click does nothing.
        if (GameData.Instance.CutsceneMode == 0)
        {
            SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);
            // Asks for confirmation with a localized alert formatted with the player's gender
            // string; only a yes answer loads the scene.
            GameData.Instance.OpenYesNoDialog(GameData.GetLocalizedUIString(string.Format(new GameData.DialogFormat(), GameData.GetLocalizedUIString("Unstuck button alert"), GameData.GenderString[GameData.Instance.PlayerCharacter.Gender])), (yes, cancel) =>
            {
                if(yes)
                {
                    GameData.Instance.LoadScene("Section_03");
                }
            });
        }
    }

    public void BackClicked()
    {
        SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);
        // Deactivating runs OnDisable, which hides the dropdowns and removes this tab's controls
        // from the parent menu.
        gameObject.SetActive(false);
    }
}
