using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SocialSimulator.Data;
using Steamworks;
using UnityEngine;

public partial class GameData : MonoBehaviour
{
    /// <summary>
    /// Day length in simulation ticks, the same as the simulation's own.
    /// </summary>
    public const int SECONDS_IN_A_DAY = FarmTime.TICKS_IN_DAY;

    /// <summary>
    /// Perk ids read through GetMultiplier.
    /// </summary>
    public static class BonusEffect
    {
        public const int CookTime = 501;
    }

    /// <summary>
    /// Set when the player accepts a fast travel, just before the scene loads.
    /// </summary>
    public bool InstantTraveling = false;

    #region Saves

    /// <summary>
    /// The shared save folder, used before saves were kept per Steam user. It is a full path ending
    /// with a separator, so a save name can be appended to it.
    /// </summary>
    internal static string GetOldSaveSubdirectory()
    {
        return Path.Combine(FarmSceneManager.GetSavePath(), "saves/");
    }

    /// <summary>
    /// Like the config file, each Steam account gets its own save folder; without Steam the shared
    /// folder is used. Path.Combine with GetSavePath() leaves this full path as it is.
    /// </summary>
    internal static string GetSaveSubdirectory()
    {
        return SteamManager.Initialized
            ? Path.Combine(FarmSceneManager.GetSavePath(), $"saves{SteamUser.GetSteamID()}/")
            : GetOldSaveSubdirectory();
    }

    string MakeSavePath(string file)
    {
        return GetSaveSubdirectory() + file + ".json";
    }

    string MakeCompressedSavePath(string file)
    {
        return GetSaveSubdirectory() + file + ".gz";
    }

    /// <summary>
    /// Names of the saves in the save folder, without extension, newest first. Only files with the
    /// extension that SAVE_COMPRESSION writes are listed, since only those can be loaded.
    /// </summary>
    internal static string[] FindSavedGames()
    {
        string directory = GetSaveSubdirectory();
        if (!Directory.Exists(directory))
        {
            return new string[0];
        }
        return new DirectoryInfo(directory).GetFiles("*" + (SAVE_COMPRESSION ? ".gz" : ".json"))
            .OrderByDescending(file => file.LastWriteTimeUtc)
            .Select(file => Path.GetFileNameWithoutExtension(file.Name))
            .ToArray();
    }

    #endregion

    #region Menus

    /// <summary>
    /// Opens the tabbed menu on the given tab. TabbedMenu.OpenTab plays the open sound, and asking
    /// again for the tab that is already showing closes the menu.
    /// </summary>
    public void OpenTabbedMenu(int tab)
    {
        bool menuWasOpen = TabbedMenu.gameObject.activeInHierarchy;
        MenuOpen = true;
        Time.timeScale = 0;
        TabbedMenu.gameObject.SetActive(true);
        Overlay.SetActive(false);
        TabbedMenu.OpenTab(tab, menuWasOpen);
    }

    public void CloseTabbedMenu()
    {
        MenuOpen = false;
        TabbedMenu.gameObject.SetActive(false);
        FindObjectOfType<ContextMenu>()?.ContextMenuParent.gameObject.SetActive(false);
        Time.timeScale = SpeedMultiplier;
        Overlay.SetActive(true);
        SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.MENU_CLOSE);
    }

    /// <summary>
    /// Building categories are the building menu's tab indexes.
    /// </summary>
    public void OpenBuildingMenu(BuildingCategory category)
    {
        OpenBuildingMenu((int)category, 0f);
    }

    /// <summary>
    /// Like the shop, the building menu is opened from a conversation, which already stopped time,
    /// and CloseBuildingMenu leaves time alone.
    /// </summary>
    public void OpenBuildingMenu(int tab, float scroll)
    {
        MenuOpen = true;
        BuildingMenu.gameObject.SetActive(true);
        Overlay.SetActive(false);
        BuildingMenu.OpenTab(tab, false, scroll);
    }

    public void OpenButcherMenu()
    {
        MenuOpen = true;
        SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.MENU_OPEN);
        ButcherMenu.gameObject.SetActive(true);
        Overlay.SetActive(false);
    }

    public void CloseButcherMenu()
    {
        SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.MENU_CLOSE);
        MenuOpen = false;
        ButcherMenu.gameObject.SetActive(false);
        Overlay.SetActive(true);
        if (_speechBubbles.Count > 0)
        {
            SpeechBubble2 currentSpeechBubble = _speechBubbles.First().Value;
            currentSpeechBubble.SetTextWithName(GetLocalizedUIString("Dialogue - Anything Else"));
            currentSpeechBubble.UpdateButtons();
        }
    }

    public void OpenRepairMenu()
    {
        MenuOpen = true;
        SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.MENU_OPEN);
        RepairMenu.gameObject.SetActive(true);
        Overlay.SetActive(false);
    }

    /// <summary>
    /// RepairScreen plays its own close sound.
    /// </summary>
    public void CloseRepairMenu()
    {
        MenuOpen = false;
        RepairMenu.gameObject.SetActive(false);
        Overlay.SetActive(true);
        if (_speechBubbles.Count > 0)
        {
            SpeechBubble2 currentSpeechBubble = _speechBubbles.First().Value;
            currentSpeechBubble.SetTextWithName(GetLocalizedUIString("Dialogue - Anything Else"));
            currentSpeechBubble.UpdateButtons();
        }
    }

    /// <summary>
    /// With canChoose null the player's own animals are listed. The chooser opens over a
    /// conversation or over the building chooser, so the overlay and time are left as they are.
    /// </summary>
    public void OpenAnimalChooser(Action<Character> onChoose, List<Character> canChoose)
    {
        MenuOpen = true;
        SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.MENU_OPEN);
        AnimalChooserOverlay.OnChoose = onChoose;
        AnimalChooserOverlay.CanChoose = canChoose;
        AnimalChooserOverlay.gameObject.SetActive(true);
    }

    /// <summary>
    /// A pick has already been passed to OnChoose by the overlay. Without a pick OnChoose gets
    /// null, so callers can answer a cancel.
    /// </summary>
    public void CloseAnimalChooser(bool chosen)
    {
        MenuOpen = false;
        AnimalChooserOverlay.gameObject.SetActive(false);
        if (!chosen)
        {
            SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.MENU_CLOSE);
            if (AnimalChooserOverlay.OnChoose != null)
            {
                AnimalChooserOverlay.OnChoose(null);
            }
        }
    }

    /// <summary>
    /// Steps back from a ring to the first ring of the radial menu, or closes it from there.
    /// </summary>
    public void CloseRadialMenu()
    {
        SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.MENU_CLOSE);
        if (RadialMenu.CurrentMenu != 0)
        {
            RadialMenu.Initialize(0);
        }
        else
        {
            CloseRadialMenuFull();
        }
    }

    public void CloseRadialMenuFull()
    {
        MenuOpen = false;
        RadialMenu.gameObject.SetActive(false);
        Time.timeScale = SpeedMultiplier;
        Overlay.SetActive(true);
    }

    /// <summary>
    /// Closes the open menu: the main menu if it shows, restoring the time scale OpenMainMenu
    /// saved; otherwise the screen opened from an interactable (cooking, crafting, magic or
    /// pillar), or the bag whose item's menu was chosen from. An item's menu closes either way.
    /// </summary>
    public void CloseMenu(bool playSound = true)
    {
        if (MainMenu && MainMenu.gameObject.activeInHierarchy)
        {
            MainMenu.gameObject.SetActive(false);
            Time.timeScale = _cutsceneTimeScale;
        }
        else
        {
            if (CookingScreen && CookingScreen.gameObject.activeInHierarchy)
                CookingScreen.gameObject.SetActive(false);
            if (CraftingScreen && CraftingScreen.gameObject.activeInHierarchy)
                CraftingScreen.gameObject.SetActive(false);
            if (MagicScreen && MagicScreen.gameObject.activeInHierarchy)
                MagicScreen.gameObject.SetActive(false);
            if (PillarScreen && PillarScreen.gameObject.activeInHierarchy)
                PillarScreen.gameObject.SetActive(false);
            if (TabbedMenu && TabbedMenu.gameObject.activeInHierarchy)
                TabbedMenu.gameObject.SetActive(false);
            Time.timeScale = SpeedMultiplier;
            Overlay.SetActive(true);
        }
        FindObjectOfType<ContextMenu>()?.ContextMenuParent.gameObject.SetActive(false);
        MenuOpen = false;
        if (playSound)
        {
            SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.MENU_CLOSE);
        }
    }

    #endregion

    /// <summary>
    /// Called from the main menu's button during a skippable cutscene: the menu closes and a dialog
    /// cutscene's line moves past its last piece, so the cutscene ends on its next step.
    /// </summary>
    public void SkipCutscene()
    {
        CloseMenu(false);
        if (CutsceneMode == CutsceneMode.TOTAL)
        {
            CurrentCutscene.Line = CurrentCutscene.DialogCutscene.Pieces.Count;
        }
    }
}
