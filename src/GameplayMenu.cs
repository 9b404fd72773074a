/*
 * Settings tab that mirrors gameplay options in dropdowns and writes them back, either to the
 * player config saved through FarmSceneManager or to GameData.Instance when that object exists.
 * OnEnable loads every dropdown from whichever store applies, and the value-changed listeners
 * wired in Start save config changes at once. With GameData present most of those handlers do
 * nothing, and OnDisable pushes all values into GameData in one pass. OnEnable also turns the
 * three column arrays into explicit gamepad navigation registered with the parent TabbedMenu,
 * OnDisable unregisters them, and Update keeps the gamepad selection scrolled into view.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.Localization.Settings;

public class GameplayMenu : MonoBehaviour
{
    public TabbedMenu Parent;
    public GameObject Credits;
    public GameObject RedeemCodeParent;
    public Button RedeemCode;
    public Button CreditsButton;
    public TMP_Dropdown2 Clock24Dropdown;
    public TMP_Dropdown2 FishingDropdown;
    public TMP_Dropdown2 LanguageDropdown;
    public TMP_Dropdown2 AgingDropdown;
    public TMP_Dropdown2 TaxesDropdown;
    public TMP_Dropdown2 PlayerAgingDropdown;
    public TMP_Dropdown2 HungerDropdown;
    public TMP_Dropdown2 EnergyDropdown;
    public TMP_Dropdown2 DiseasesDropdown;
    public TMP_Dropdown2 ToolDurabilityDropdown;
    public TMP_Dropdown2 ItemDecayDropdown;
    public TMP_Dropdown2 VisiblePregnancyDropdown;
    public TMP_Dropdown2 BackerContentDropdown;
    public TMP_Dropdown2 PetMenuDropdown;
    public TMP_Dropdown2 SmallpoxVisibleDropdown;
    public ScrollRect ScrollRect;
    public Selectable[] TopLeftColumn;
    public Selectable[] LeftColumn;
    public Selectable[] RightColumn;

    /// <summary>
    /// Dropdown option index for each aging mode; IntToAging is its exact inverse, so the
    /// dropdown's options must stay in the order fast, normal, slow, off. A mode or index missing
    /// from these maps throws KeyNotFoundException on lookup.
    /// </summary>
    private static Dictionary<AgingMode, int> AgingToInt = new Dictionary<AgingMode, int>()
    {
        { AgingMode.FAST, 0 },
        { AgingMode.NORMAL, 1 },
        { AgingMode.SLOW, 2 },
        { AgingMode.OFF, 3 },
    };
    private static Dictionary<int, AgingMode> IntToAging = new Dictionary<int, AgingMode>()
    {
        { 0, AgingMode.FAST },
        { 1, AgingMode.NORMAL },
        { 2, AgingMode.SLOW },
        { 3, AgingMode.OFF },
    };
    /// <summary>
    /// Same pairing for diseases: option 0 is ON, 1 is NPC_ONLY, 2 is OFF, with IntToDiseases as
    /// the inverse.
    /// </summary>
    private static Dictionary<DiseasesMode, int> DiseasesToInt = new Dictionary<DiseasesMode, int>()
    {
        { DiseasesMode.ON, 0 },
        { DiseasesMode.NPC_ONLY, 1 },
        { DiseasesMode.OFF, 2 },
    };
    private static Dictionary<int, DiseasesMode> IntToDiseases = new Dictionary<int, DiseasesMode>()
    {
        { 0, DiseasesMode.ON },
        { 1, DiseasesMode.NPC_ONLY },
        { 2, DiseasesMode.OFF },
    };

    /// <summary>
    /// Last selected object seen by Update, so scrolling reacts only when the gamepad selection
    /// changes.
    /// </summary>
    private GameObject _old;
    /// <summary>
    /// Selectables that OnEnable added to Parent.Menu, kept so OnDisable removes exactly those.
    /// </summary>
    private List<Selectable> _selectables;

    private void Start()
    {
        // Position of the active locale in the available list; IndexOf gives -1 when it is not
        // listed, which falls back to option 0.
        int locale = LocalizationSettings.AvailableLocales.Locales.IndexOf(LocalizationSettings.SelectedLocale);
        LanguageDropdown.value = (locale == -1) ? 0 : locale;

        // Listeners are attached only after the language value above is set, so that assignment
        // runs none of these handlers.
        Clock24Dropdown.onValueChanged.AddListener(new UnityAction<int> (value => 
        {
            UpdateClock();
        }));
        FishingDropdown.onValueChanged.AddListener(new UnityAction<int> (value => 
        {
            UpdateFishing();
        }));
        LanguageDropdown.onValueChanged.AddListener(new UnityAction<int> (value => 
        {
            UpdateLanguage();
        }));
        AgingDropdown.onValueChanged.AddListener(new UnityAction<int> (value => 
        {
            UpdateAging();
        }));
        TaxesDropdown.onValueChanged.AddListener(new UnityAction<int> (value => 
        {
            UpdateTaxes();
        }));
        PlayerAgingDropdown.onValueChanged.AddListener(new UnityAction<int> (value => 
        {
            UpdatePlayerAging();
        }));
        HungerDropdown.onValueChanged.AddListener(new UnityAction<int> (value => 
        {
            UpdateHunger();
        }));
        EnergyDropdown.onValueChanged.AddListener(new UnityAction<int> (value => 
        {
            UpdateEnergy();
        }));
        DiseasesDropdown.onValueChanged.AddListener(new UnityAction<int> (value => 
        {
            UpdateDiseases();
        }));
        ToolDurabilityDropdown.onValueChanged.AddListener(new UnityAction<int> (value =>
        {
            UpdateToolDurability();
        }));
        ItemDecayDropdown.onValueChanged.AddListener(new UnityAction<int> (value =>
        {
            UpdateItemDecay();
        }));
        VisiblePregnancyDropdown.onValueChanged.AddListener(new UnityAction<int> (value =>
        {
            UpdateVisiblePregnancy();
        }));
        BackerContentDropdown.onValueChanged.AddListener(new UnityAction<int> (value =>
        {
            UpdateBackerContent();
        }));
        PetMenuDropdown.onValueChanged.AddListener(new UnityAction<int> (value =>
        {
            UpdatePetMenu();
        }));
        SmallpoxVisibleDropdown.onValueChanged.AddListener(new UnityAction<int> (value =>
        {
            UpdateSmallpoxVisible();
        }));

        this.RedeemCode.onClick.AddListener(new UnityAction(() =>
        {
            RedeemCodeClicked();
        }));
        CreditsButton.onClick.AddListener(new UnityAction(() =>
        {
            CreditsClick();
        }));
    }


    /// <summary>
    /// Shows the second entry of the parent's SubMenus after the select sound; the redeem controls
    /// are only visible when GameData.Instance exists (see OnEnable).
    /// </summary>
    private void RedeemCodeClicked()
    {
        SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);
        Parent.SubMenus[1].SetActive(true);
    }

    private void Update()
    {
        // Works only under gamepad input and only when the selection differs from the one last
        // seen, so the scroll happens once per selection change rather than every frame.
        if (GameInputManager.GamepadActive &&
            this._old != EventSystem.current.currentSelectedGameObject)
        {
            // Recorded even when null, so selecting an item again after focus was lost still
            // counts as a change.
            this._old = EventSystem.current.currentSelectedGameObject;

            if (this._old != null)
            {
                RectTransform asRect = this._old.GetComponent<RectTransform>();
                // Objects outside the scroll view are left alone; only descendants of ScrollRect
                // are brought into its viewport.
                if (asRect && this._old.transform.IsChildOf(ScrollRect.transform))
                {
                    GameData.PutItemInContentInView(asRect, ScrollRect.content, ScrollRect.viewport);
                }
            }
        }
    }

    void Awake()
    {
    }

    private void UpdateClock()
    {
        // Option 1 means 24-hour clock. Saved to player config whether or not GameData exists,
        // unlike most settings here.
        FarmSceneManager.PlayerConfig.Clock24 = Clock24Dropdown.value == 1;
        FarmSceneManager.SavePlayerConfig();
    }

    private void UpdateFishing()
    {
        // With GameData present the fishing mode goes straight into it, which is why OnDisable
        // does not apply fishing.
        if (GameData.Instance)
        {
            GameData.Instance.FishingMode = FishingDropdown.value;
        }
        else
        {
            FarmSceneManager.PlayerConfig.FishingMode = FishingDropdown.value;
            FarmSceneManager.SavePlayerConfig();
        }
    }

    private void UpdateLanguage()
    {
        // After the language change the backer-content dropdown is reloaded from the stored value
        // (0 = on, 1 = off), from the same store OnEnable reads.
        FarmSceneManager.Singleton.SetLanguage(LanguageDropdown.value);
        if (GameData.Instance)
        {
            BackerContentDropdown.value = GameData.Instance.BackerContent ? 0 : 1;
        }
        else
        {
            BackerContentDropdown.value = FarmSceneManager.PlayerConfig.BackerContent ? 0 : 1;
        }
    }

    private void OnEnable()
    {
        // A value of 1 puts the scroll view back at the top each time the tab opens.
        ScrollRect.verticalNormalizedPosition = 1;
        // On the first enable this runs before Start, so no listeners exist yet; on later enables
        // these assignments happen with Start's listeners attached.
        Clock24Dropdown.value = FarmSceneManager.PlayerConfig.Clock24 ? 1 : 0;
        if (GameData.Instance)
        {
            FishingDropdown.value = GameData.Instance.FishingMode;
        }
        else
        {
            FishingDropdown.value = FarmSceneManager.PlayerConfig.FishingMode;
        }
        // Encodings: for the ...Off flags index 1 means off; for BackerContent, PetMenu and
        // SmallpoxVisible index 0 means on; visible pregnancy maps OFF to 0, FAMILY_ONLY to 1 and
        // any other mode to 2.
        if (GameData.Instance)
        {
            AgingDropdown.value = AgingToInt[GameData.Instance.AgingMode];
            TaxesDropdown.value = GameData.Instance.TaxesOff ? 1 : 0;
            PlayerAgingDropdown.value = GameData.Instance.PlayerAgingOff ? 1 : 0;
            HungerDropdown.value = GameData.Instance.HungerOff ? 1 : 0;
            EnergyDropdown.value = GameData.Instance.EnergyOff ? 1 : 0;
            DiseasesDropdown.value = DiseasesToInt[GameData.Instance.DiseasesMode];
            ToolDurabilityDropdown.value = GameData.Instance.ToolDurabilityOff ? 1 : 0;
            ItemDecayDropdown.value = GameData.Instance.ItemDecayOff ? 1 : 0;
            VisiblePregnancyDropdown.value = GameData.Instance.VisiblePregnancy == VisiblePregnancy.OFF ? 0 : (GameData.Instance.VisiblePregnancy == VisiblePregnancy.FAMILY_ONLY) ? 1 : 2;
            BackerContentDropdown.value = (GameData.Instance.BackerContent ? 0 : 1);
            PetMenuDropdown.value = GameData.Instance.PetMenu ? 0 : 1;
            SmallpoxVisibleDropdown.value = GameData.Instance.SmallpoxVisible ? 0 : 1;

        }
        else
        {
            // No GameData: the same dropdowns and encodings, read from the saved player config.
            AgingDropdown.value = AgingToInt[FarmSceneManager.PlayerConfig.Aging];
            TaxesDropdown.value = FarmSceneManager.PlayerConfig.TaxesOff ? 1 : 0;
            PlayerAgingDropdown.value = FarmSceneManager.PlayerConfig.PlayerAgingOff ? 1 : 0;
            HungerDropdown.value = FarmSceneManager.PlayerConfig.HungerOff ? 1 : 0;
            EnergyDropdown.value = FarmSceneManager.PlayerConfig.EnergyOff ? 1 : 0;
            DiseasesDropdown.value = DiseasesToInt[FarmSceneManager.PlayerConfig.DiseasesMode];
            ToolDurabilityDropdown.value = FarmSceneManager.PlayerConfig.ToolDurabilityOff ? 1 : 0;
            ItemDecayDropdown.value = FarmSceneManager.PlayerConfig.ItemDecayOff ? 1 : 0;
            VisiblePregnancyDropdown.value = FarmSceneManager.PlayerConfig.VisiblePregnancy == VisiblePregnancy.OFF ? 0 : (FarmSceneManager.PlayerConfig.VisiblePregnancy == VisiblePregnancy.FAMILY_ONLY) ? 1 : 2;
            BackerContentDropdown.value = (FarmSceneManager.PlayerConfig.BackerContent ? 0 : 1);
            PetMenuDropdown.value = FarmSceneManager.PlayerConfig.PetMenu ? 0 : 1;
            SmallpoxVisibleDropdown.value = FarmSceneManager.PlayerConfig.SmallpoxVisible ? 0 : 1;

        }
        // Set before the column filters below, so their activeInHierarchy check already reflects
        // whether the redeem controls are shown.
        RedeemCodeParent.SetActive(GameData.Instance != null);
        // Each column keeps only entries that are assigned, active in the hierarchy and
        // interactable; those are registered with Parent.Menu and remembered for OnDisable, in
        // top-left, left, right order.
        this._selectables = new List<Selectable>();
        var array1 = new List<Selectable>();
        var array2 = new List<Selectable>();
        var array3 = new List<Selectable>();
        foreach (var t in this.TopLeftColumn)
        {
            if (t && t.gameObject.activeInHierarchy && t.interactable)
            {
                array1.Add(t);
                Parent.Menu.Add(t);
                this._selectables.Add(t);
            }
        }
        foreach (var t in this.LeftColumn)
        {
            if (t && t.gameObject.activeInHierarchy && t.interactable)
            {
                array2.Add(t);
                Parent.Menu.Add(t);
                this._selectables.Add(t);
            }
        }
        foreach (var t in this.RightColumn)
        {
            if (t && t.gameObject.activeInHierarchy && t.interactable)
            {
                array3.Add(t);
                Parent.Menu.Add(t);
                this._selectables.Add(t);
            }
        }
        // The top-left row chains left to right, its last item wrapping right into the first
        // right-column item; every item goes up to the first tab button and down to the first
        // left-column item. All three filtered lists must be non-empty or the [0] lookups throw.
        for (int i = 0; i < array1.Count; i++)
        {
            array1[i].navigation = new Navigation
            {
                mode = Navigation.Mode.Explicit,
                selectOnUp = Parent.TabButtons[0],
                selectOnLeft = (i == 0) ? null : array1[i - 1],
                selectOnDown = array2[0],
                selectOnRight = (i == array1.Count - 1) ? array3[0] : array1[i + 1]
            };
        }
        // The left column chains top to bottom, its first item going up to array1[0]. Right
        // targets the right-column item one row lower, clamped to the last: with three right
        // items, left item 2 goes to array3[2] rather than array3[3].
        for (int i = 0; i < array2.Count; i++)
        {
            array2[i].navigation = new Navigation
            {
                mode = Navigation.Mode.Explicit,
                selectOnUp = (i == 0) ? array1[0] : array2[i - 1],
                selectOnLeft = null,
                selectOnDown = (i == array2.Count - 1) ? null : array2[i + 1],
                selectOnRight = array3[System.Math.Min(array3.Count - 1, i + 1)]
            };
        }
        // The right column sits one row higher than the left: its first item goes left to the last
        // top-left item and item i goes left to array2[i-1], so the left column needs at least
        // array3.Count - 1 entries.
        for (int i = 0; i < array3.Count; i++)
        {
            array3[i].navigation = new Navigation
            {
                mode = Navigation.Mode.Explicit,
                selectOnUp = (i == 0) ? Parent.TabButtons[0] : array3[i - 1],
                selectOnLeft = (i == 0) ? array1[array1.Count - 1] : array2[i - 1],
                selectOnDown = (i == array3.Count - 1) ? null : array3[i + 1],
                selectOnRight = null
            };
        }

        // The first kept selectable, which is the first surviving top-left item, becomes the
        // parent's down target.
        this.Parent.SetDownSelectable(this._selectables[0]);
    }

    private void OnDisable()
    {
        // Unregisters what OnEnable added, so the next enable does not register the same
        // selectables twice.
        foreach (var b in this._selectables)
        {
            Parent.Menu.Remove(b);
        }
        // With GameData present the dropdown values are applied here in one batch, decoded with
        // the same encodings OnEnable used.
        if (GameData.Instance)
        {
            GameData.Instance.UpdateAging(IntToAging[AgingDropdown.value]);
            GameData.Instance.UpdateTaxes(TaxesDropdown.value == 1);
            GameData.Instance.UpdatePlayerAging(PlayerAgingDropdown.value == 1);
            GameData.Instance.UpdateHunger(HungerDropdown.value == 1);
            GameData.Instance.UpdateEnergy(EnergyDropdown.value == 1);
            GameData.Instance.UpdateDiseaseMode(IntToDiseases[DiseasesDropdown.value]);
            GameData.Instance.UpdateToolDurability(ToolDurabilityDropdown.value == 1);
            GameData.Instance.UpdateItemDecay(ItemDecayDropdown.value == 1);
            GameData.Instance.UpdateVisiblePregnancy(VisiblePregnancyDropdown.value == 0 ? VisiblePregnancy.OFF : (VisiblePregnancyDropdown.value == 1) ? VisiblePregnancy.FAMILY_ONLY : VisiblePregnancy.ALL);
            GameData.Instance.UpdatePetMenu(PetMenuDropdown.value == 0);
            GameData.Instance.UpdateBackerContent(BackerContentDropdown.value == 0);
            GameData.Instance.UpdateSmallpoxVisible(SmallpoxVisibleDropdown.value == 0);

        }
    }

    public void CreditsClick()
    {
        SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);
        Credits.SetActive(true);
    }

    public void CreditsClose()
    {
        SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);
        Reset();
    }

    /// <summary>
    /// Unity also calls a MonoBehaviour method named Reset in the editor when the component is
    /// added or reset, so this runs there too.
    /// </summary>
    public void Reset()
    {
        this.Credits.SetActive(false);
    }

    /// <summary>
    /// With GameData present this does nothing and OnDisable applies the dropdown instead; without
    /// it the choice is saved to player config at once. The handlers below follow the same pattern.
    /// </summary>
    public void UpdateAging()
    {
        if (!GameData.Instance)
        {
            FarmSceneManager.PlayerConfig.Aging = IntToAging[AgingDropdown.value];
            FarmSceneManager.SavePlayerConfig();
        }    
    }
    

    public void UpdateTaxes()
    {
        if (!GameData.Instance)
        {
            FarmSceneManager.PlayerConfig.TaxesOff = TaxesDropdown.value == 1;
            FarmSceneManager.SavePlayerConfig();
        }    
    }
    

    public void UpdatePlayerAging()
    {
        if (!GameData.Instance)
        {
            FarmSceneManager.PlayerConfig.PlayerAgingOff = PlayerAgingDropdown.value == 1;
            FarmSceneManager.SavePlayerConfig();
        }   
    }
    

    public void UpdateHunger()
    {
        if (!GameData.Instance)
        {
            FarmSceneManager.PlayerConfig.HungerOff = HungerDropdown.value == 1;
            FarmSceneManager.SavePlayerConfig();
        }    
    }
    

    public void UpdateEnergy()
    {
        if (!GameData.Instance)
        {
            FarmSceneManager.PlayerConfig.EnergyOff = EnergyDropdown.value == 1;
            FarmSceneManager.SavePlayerConfig();
        }   
    }
    

    /// <summary>
    /// Decoded through IntToDiseases, so an index above 2 throws.
    /// </summary>
    public void UpdateDiseases()
    {
        if (!GameData.Instance)
        {
            FarmSceneManager.PlayerConfig.DiseasesMode = IntToDiseases[DiseasesDropdown.value];
            FarmSceneManager.SavePlayerConfig();
        }    
    }

    public void UpdateToolDurability()
    {
        if (!GameData.Instance)
        {
            FarmSceneManager.PlayerConfig.ToolDurabilityOff = ToolDurabilityDropdown.value == 1;
            FarmSceneManager.SavePlayerConfig();
        }    
    }

    public void UpdateItemDecay()
    {
        if (!GameData.Instance)
        {
            FarmSceneManager.PlayerConfig.ItemDecayOff = ItemDecayDropdown.value == 1;
            FarmSceneManager.SavePlayerConfig();
        }    
    }

    /// <summary>
    /// Any index other than 0 or 1 is stored as ALL.
    /// </summary>
    public void UpdateVisiblePregnancy()
    {
        if (!GameData.Instance)
        {
            FarmSceneManager.PlayerConfig.VisiblePregnancy = VisiblePregnancyDropdown.value == 0 ? VisiblePregnancy.OFF : (VisiblePregnancyDropdown.value == 1) ? VisiblePregnancy.FAMILY_ONLY : VisiblePregnancy.ALL;
            FarmSceneManager.SavePlayerConfig();
        }    
    }

    /// <summary>
    /// Index 0 means backer content on; PetMenu and SmallpoxVisible below use the same inverted
    /// encoding.
    /// </summary>
    public void UpdateBackerContent()
    {
        if (!GameData.Instance)
        {
            FarmSceneManager.PlayerConfig.BackerContent = BackerContentDropdown.value == 0;
            FarmSceneManager.SavePlayerConfig();
        }    
    }

    public void UpdatePetMenu()
    {
        if (!GameData.Instance)
        {
            FarmSceneManager.PlayerConfig.PetMenu = PetMenuDropdown.value == 0;
            FarmSceneManager.SavePlayerConfig();
        }    
    }

    public void UpdateSmallpoxVisible()
    {
        if (!GameData.Instance)
        {
            FarmSceneManager.PlayerConfig.SmallpoxVisible = SmallpoxVisibleDropdown.value == 0;
            FarmSceneManager.SavePlayerConfig();
        }    
    }
}
