/*
 * Opens the game's menu boards, overlays and dialogs, and reads, picks and deletes save files for
 * the GameData partial class. Most open methods share one sequence: set MenuOpen, play a sound,
 * pause by setting Time.timeScale to 0, then activate and initialize the panel and hide the main
 * Overlay. The dialog callbacks shown here undo this by clearing MenuOpen and setting
 * Time.timeScale back to SpeedMultiplier. Save files are read as plain or gzip-compressed JSON
 * depending on SAVE_COMPRESSION, and AutoSave rotates among three autosave slot names.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using FMODUnity;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SocialSimulator;
using SocialSimulator.Data;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceProviders;
using UnityEngine.UI;
using Time = UnityEngine.Time;

public partial class GameData : MonoBehaviour
{
    public void OpenQuestBoard()
    {
        // Opening the board clears the BoardNew flag. This is the same flag the fishing and animal
        // boards clear.
        BoardNew = false;
        MenuOpen = true;
        SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.MENU_OPEN);
        // Time.timeScale stays 0 until something sets it back, as the callbacks below do with
        // SpeedMultiplier.
        Time.timeScale = 0;
        // The quest board is initialized before it is activated, while the fishing and animal
        // boards are activated first.
        QuestBoard.Initialize();
        QuestBoard.gameObject.SetActive(true);
        Overlay.SetActive(false);
    }
    
    /// <summary>
    /// The calendar neither pauses time nor sets MenuOpen, so the game keeps running behind it.
    /// </summary>
    public void OpenCalendarOverlay()
    {
        SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.MENU_OPEN);
        CalenderOverlay.gameObject.SetActive(true);
        CalenderOverlay.Initialize();
    }
    public void CloseCalendarOverlay()
    {
        SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.MENU_CLOSE);
        CalenderOverlay.gameObject.SetActive(false);
    }
    /// <summary>
    /// Once the player has accepted fishing day, this opens the board. Otherwise the hour picks a
    /// dialog: before 8 an "early" alert, from 15 on a "closed" alert, and in between a yes/no
    /// sign-up. For example, at hour 12 with Accepted false, the sign-up dialog opens.
    /// </summary>
    public void OpenFishingBoard()
    {
        if (FishingData.Accepted)
        {
            // From hour 16 on, tokens are hidden on the board. This check runs before Initialize,
            // so the board sees the flag.
            if (CurrentSimulation.CurrentTime.GetHour() >= 16)
            {
                FishingData.HideTokens = true;
            }
            BoardNew = false;
            MenuOpen = true;
            SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.MENU_OPEN);
            Time.timeScale = 0;
            FishingBoard.gameObject.SetActive(true);
            FishingBoard.Initialize();
            Overlay.SetActive(false);
        }
        else
        {
            if (CurrentSimulation.CurrentTime.GetHour() < 8)
            {
                Time.timeScale = 0;
                // The callback ignores both dialog arguments and only unpauses. It clears MenuOpen
                // even though this branch never set it.
                OpenAlertDialog(GetLocalizedUIString("Fishing Day - Early"), (_, _) =>
                {
                    MenuOpen = false;
                    Time.timeScale = SpeedMultiplier;
                });
            }
            else if (CurrentSimulation.CurrentTime.GetHour() >= 15)
            {
                Time.timeScale = 0;
                OpenAlertDialog(GetLocalizedUIString("Fishing Day - Closed"), (_, _) =>
                {
                    MenuOpen = false;
                    Time.timeScale = SpeedMultiplier;
                });
            }
            else
            {
                Time.timeScale = 0;
                // The sign-up answer is handled in OnFishingDialogClosed, which restores the time
                // scale.
                OpenYesNoDialog(GetLocalizedUIString("Fishing Day - Signup"), OnFishingDialogClosed);
            }
        }
    }
    public void OpenAnimalBoard(Entity entity)
    {
        BoardNew = false;
        MenuOpen = true;
        SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.MENU_OPEN);
        Time.timeScale = 0;
        AnimalBoard.gameObject.SetActive(true);
        AnimalBoard.Initialize(entity);
        Overlay.SetActive(false);
    }
    public void OpenAnimalOverlay(Character c)
    {
        MenuOpen = true;
        SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.MENU_OPEN);
        Time.timeScale = 0;
        AnimalOverlay.gameObject.SetActive(true);
        AnimalOverlay.Initialize(c);
        Overlay.SetActive(false);
    }
    /// <summary>
    /// The building chooser hides the Overlay but does not pause or set MenuOpen.
    /// </summary>
    public void OpenBuildingChooser(Character c)
    {
        SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.MENU_OPEN);
        BuildingChooser.gameObject.SetActive(true);
        BuildingChooser.Initialize(c);
        Overlay.SetActive(false);
    }
    /// <summary>
    /// Shows the fishing minigame with a rod sprite. The default rod is loaded first, and it is
    /// replaced if the player's current task has a target under key 1 whose item has a valid
    /// "Image" path. The method ends by switching CutsceneMode to FISHING.
    /// </summary>
    public void OpenFishingOverlay(int difficulty)
    {
        MenuOpen = true;
        SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.MENU_OPEN);
        Time.timeScale = 0;
        Sprite rodSprite = null;
        // Load returns a tuple: Item1 is a directly available sprite, and Item2 is an optional
        // Addressables handle that must be released when no longer used.
        var rod = SpriteReferences.Load("Assets/Items/Tools/Fishing_Rod.tga");
        if (rod != null)
        {
            if (rod.Item2 != null)
            {
                // Only one handle is held in _spriteHandle, so any earlier one is released before
                // a new one is kept.
                if (_spriteHandle is not null)
                {
                    Addressables.Release(_spriteHandle.Value);
                    _spriteHandle = null;
                }
                if (rod.Item2.Value.Status == AsyncOperationStatus.Succeeded)
                {
                    _spriteHandle = rod.Item2;
                    rodSprite = rod.Item2.Value.Result;
                }
                else
                {
                    // When the load fails, its handle is released at once and rodSprite keeps its
                    // previous value.
                    Addressables.Release(rod.Item2.Value);
                }
            }
            else
            {
                rodSprite = rod.Item1;
            }
        }
        if (PlayerCharacter.CurrentTask != null && PlayerCharacter.CurrentTask.Targets.ContainsKey(1)
                                                && PlayerCharacter.CurrentTask.Targets[1].BaseItem.Values.ContainsKey("Image")
                                                && SpriteReferences.ValidPath(PlayerCharacter.CurrentTask.Targets[1].BaseItem.Values["Image"])
           )
        {
            // The task's own item image overrides the default rod, using the same handle
            // bookkeeping as above.
            rod = SpriteReferences.Load(PlayerCharacter.CurrentTask.Targets[1].BaseItem.Values["Image"]);
            if (rod != null)
            {
                if (rod.Item2 != null)
                {
                    if (_spriteHandle is not null)
                    {
                        Addressables.Release(_spriteHandle.Value);
                        _spriteHandle = null;
                    }
                    if (rod.Item2.Value.Status == AsyncOperationStatus.Succeeded)
                    {
                        _spriteHandle = rod.Item2;
                        rodSprite = rod.Item2.Value.Result;
                    }
                    else
                    {
                        Addressables.Release(rod.Item2.Value);
                    }
                }
                else
                {
                    rodSprite = rod.Item1;
                }
            }
        }
        Overlay.SetActive(false);
        // Initialize runs before SetActive, so the overlay has its difficulty and sprite when it
        // becomes active.
        FishingOverlay.Initialize(difficulty, rodSprite);
        FishingOverlay.gameObject.SetActive(true);
        CutsceneMode = CutsceneMode.FISHING;
    }
    /// <summary>
    /// HideSignup is set on any answer, including no and cancel, so the sign-up is not offered
    /// again. The cancel flag is not read. Accepting starts the event with Credits reset to 0.
    /// </summary>
    public void OnFishingDialogClosed(bool yes, bool cancel)
    {
        Instance.FishingData.HideSignup = true;
        if (yes)
        {
            FishingData.Accepted = true;
            FishingData.Credits = 0L;
            SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.FISH_EVENT_ACCEPT);
        }
        MenuOpen = false;
        Time.timeScale = SpeedMultiplier;
    }
    public void OpenMail()
    {
        MenuOpen = true;
        // The mailbox plays its own open sound instead of MENU_OPEN.
        SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.MAILBOX_OPEN);
        Time.timeScale = 0;
        MailboxOverlay.gameObject.SetActive(true);
        MailboxOverlay.Initialize();
        Overlay.SetActive(false);
    }
    public void OpenQuestDescriptionOverlay(BoardQuest quest)
    {
        MenuOpen = true;
        SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.MENU_OPEN);
        Time.timeScale = 0;
        QuestDescriptionOverlay.gameObject.SetActive(true);
        QuestDescriptionOverlay.Initialize(quest);
        Overlay.SetActive(false);
    }

    /// <summary>
    /// Returns null when no file exists. The extension comes from the current SAVE_COMPRESSION
    /// value, so "autosave0" with compression on reads "&lt;subdirectory&gt;autosave0.gz" and will
    /// not find a ".json" file.
    /// </summary>
    internal static SaveData Load(string text)
    {
        var serializer = new JsonSerializer();
        SaveData save = null;
        // GetSaveSubdirectory() is already a full path under FarmSceneManager.GetSavePath().
        string pathTest = GetSaveSubdirectory() + text + (GameData.SAVE_COMPRESSION ? ".gz" : ".json");
        if (File.Exists(pathTest))
        {
            // Each using chain is a single statement, so the if/else pairs without braces.
            if (!GameData.SAVE_COMPRESSION)
                using (StreamReader readFile = new StreamReader(pathTest))
                using (JsonTextReader jsonReader = new JsonTextReader(readFile))
                {
                    save = serializer.Deserialize<SaveData>(jsonReader);
                }
            else
                using (FileStream fs = File.Open(pathTest, System.IO.FileMode.Open))
                using (GZipStream gz = new GZipStream(fs, CompressionMode.Decompress))
                using (StreamReader readFile = new StreamReader(gz))
                using (JsonTextReader jsonReader = new JsonTextReader(readFile))
                {
                    save = serializer.Deserialize<SaveData>(jsonReader);
                }
        }
        return save;
    }
    
    /// <summary>
    /// Save data from a TextAsset is always read as uncompressed JSON text.
    /// </summary>
    internal static SaveData Load(TextAsset game)
    {
        var serializer = new JsonSerializer();
        SaveData save = null;
        using (StringReader stringReader = new StringReader(game.text))
        using (JsonTextReader jsonReader = new JsonTextReader(stringReader))
        {
            save = serializer.Deserialize<SaveData>(jsonReader);
        }
        return save;
    }
    /// <summary>
    /// Tries the names autosave0, autosave1 and autosave2 in order and writes to the first one that
    /// is missing. If all three exist, it overwrites the one found at the highest position in
    /// FindSavedGames. For example, with ["Farm","autosave1","autosave0","autosave2"], autosave2 at
    /// index 3 wins.
    /// </summary>
    internal void AutoSave()
    {
        var saveList = FindSavedGames();
        string toSaveLoc = string.Empty;
        int nextLoc = -1;
        string oldestSaveName = string.Empty;
        for (int i = 0; i < 3; i++)
        {
            string autosaveName = $"autosave{i}";
            // When nothing matches, FirstOrDefault gives a default tuple with a null name. The
            // null/whitespace check below detects that. Only the listed name is lower-cased before
            // comparing.
            var matchingIndex = saveList.Select((name, index) => (name, index)).FirstOrDefault(nameAndIndex => nameAndIndex.name.ToLower() == autosaveName);
            if (string.IsNullOrWhiteSpace(matchingIndex.name))
            {
                toSaveLoc = autosaveName;
                break;
            }

            if (nextLoc < matchingIndex.index)
            {
                oldestSaveName = matchingIndex.name;
                nextLoc = matchingIndex.index;
            }
        }

        if (!string.IsNullOrWhiteSpace(toSaveLoc))
            SaveGame(toSaveLoc);
        else
            SaveGame(oldestSaveName);
    }

    internal static void DeleteSave(string text)
    {
        // If GetSaveSubdirectory returns a rooted path, Path.Combine yields that path alone. In
        // that case the result equals the path Load builds.
        string pathTest = System.IO.Path.Combine(FarmSceneManager.GetSavePath(), GetSaveSubdirectory() + text + (SAVE_COMPRESSION ? ".gz" : ".json"));
        if (File.Exists(pathTest))
        {
            File.Delete(pathTest);
        }
    }
}
