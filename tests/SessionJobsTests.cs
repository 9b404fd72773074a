using System;
using System.IO;
using System.Linq;
using FMODUnity;
using Newtonsoft.Json;
using SocialSimulator.Data;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// Group A of the player's jobs: the session (save, load, continue, delete, autosave, pause, quit
// to title) and the settings changed from the options screens, each on a game started as the
// player starts one.
[Collection("Engine")]
public class SessionJobsTests
{
    private static int Coins(GameData game)
    {
        return game.PlayerCharacter.Inventory.Where(kvp => kvp.Key.BaseItem.Id == 1).Sum(kvp => kvp.Value);
    }

    // The pause menu's Save button opens the save window with a default name; its Save button
    // writes the game. Load lists the saves, the row is clicked, and Load starts the game again
    // from the file; the load window's Delete removes the file.
    [Fact]
    public void ASaveMadeFromThePauseMenuIsListedLoadedBackAndDeleted()
    {
        using (GameRun run = GameRun.NewGame())
        {
            GameData game = run.Game;
            run.RunFrames(300);
            game.AddToPlayerInventory(new Tuple<StaticItem, int>(new StaticItem(BaseItem.AllItemsById[1]), 37));
            int coins = Coins(game);
            long savedTime = game.CurrentSimulation.CurrentTime.CurrentTime;

            game.OpenMainMenu();
            MainMenu menu = game.MainMenu;
            Scenes.Press(menu.ButtonListParent, "Save");
            string name = menu.SaveSavesList.NewSaveName.text;
            Scenes.Press(menu.SaveWindow.transform, "Save");
            Assert.False(menu.SaveWindow.activeSelf);
            Assert.Equal(new[] { name }, GameData.FindSavedGames());

            game.CloseMenu();
            run.RunFrames(300);
            Assert.NotEqual(savedTime, game.CurrentSimulation.CurrentTime.CurrentTime);
            game.OpenMainMenu();
            Scenes.Press(menu.ButtonListParent, "Load");
            SaveSelect row = menu.LoadSaveList.GetComponentsInChildren<SaveSelect>().Single(r => r.Text.text == name);
            row.OnClick(null);
            Scenes.Press(menu.LoadWindow.transform, "Load");
            run.RunUntil(() => GameData.Instance != null && GameData.Instance != game && SceneManager.GetSceneByName(Scenes.FirstSection).isLoaded && !GameFade.Instance.FadeOut, 1000);

            GameData loaded = GameData.Instance;
            Assert.NotSame(game, loaded);
            Assert.Equal(savedTime, loaded.CurrentSimulation.CurrentTime.CurrentTime);
            Assert.Equal(coins, Coins(loaded));
            Assert.Equal(game.PlayerCharacter.FullName, loaded.PlayerCharacter.FullName);

            loaded.OpenMainMenu();
            menu = loaded.MainMenu;
            Scenes.Press(menu.ButtonListParent, "Load");
            menu.LoadSaveList.GetComponentsInChildren<SaveSelect>().Single(r => r.Text.text == name).OnClick(null);
            Scenes.Press(menu.LoadWindow.transform, "Delete");
            Assert.Empty(GameData.FindSavedGames());
            Assert.Empty(run.Thrown);
        }
    }

    // Each day's change autosaves to the first free slot of autosave0..2; once all three exist the
    // oldest is overwritten. The menu's Continue loads the newest save.
    [Fact]
    public void AutosavesFillThreeSlotsThenReplaceTheOldestAndContinueLoadsTheNewest()
    {
        using (GameRun run = GameRun.NewGame())
        {
            GameData game = run.Game;
            int day = game.CurrentSimulation.CurrentTime.GetTotalDay();
            run.RunUntil(() => game.CurrentSimulation.CurrentTime.GetTotalDay() > day, 6000);
            Assert.Equal(new[] { "autosave0" }, GameData.FindSavedGames());

            game.AutoSave();
            game.AutoSave();
            Assert.Equal(new[] { "autosave2", "autosave1", "autosave0" }, GameData.FindSavedGames());
            run.RunFrames(30);
            long savedTime = game.CurrentSimulation.CurrentTime.CurrentTime;
            game.AutoSave();
            Assert.Equal(new[] { "autosave0", "autosave2", "autosave1" }, GameData.FindSavedGames());

            run.RunFrames(30);
            game.OpenMainMenu();
            Assert.True(game.MainMenu.ContinueButton.gameObject.activeSelf);
            Scenes.Press(game.MainMenu.ButtonListParent, "Continue");
            run.RunUntil(() => GameData.Instance != null && GameData.Instance != game && SceneManager.GetSceneByName(Scenes.FirstSection).isLoaded && !GameFade.Instance.FadeOut, 1000);

            Assert.NotSame(game, GameData.Instance);
            Assert.Equal(savedTime, GameData.Instance.CurrentSimulation.CurrentTime.CurrentTime);
            Assert.Empty(run.Thrown);
        }
    }

    // The pause menu stops the game's clock until it is closed. Quitting to the title from it
    // unloads the game's scenes and opens the title screen, from which a new game starts again.
    [Fact]
    public void PauseStopsTheClockAndQuittingToTheTitleLeavesNoGameBehind()
    {
        using (GameRun run = GameRun.NewGame())
        {
            GameData game = run.Game;
            game.OpenMainMenu();
            long pausedAt = game.CurrentSimulation.CurrentTime.CurrentTime;
            run.RunFrames(100);
            Assert.True(game.MainMenu.gameObject.activeSelf);
            Assert.Equal(pausedAt, game.CurrentSimulation.CurrentTime.CurrentTime);
            game.CloseMenu();
            run.RunFrames(100);
            Assert.True(game.CurrentSimulation.CurrentTime.CurrentTime > pausedAt);

            game.OpenMainMenu();
            UnityEngine.Object.FindObjectOfType<Game>().QuitToMainMenu();
            run.RunUntil(() => SceneManager.GetSceneByName("MainMenu").isLoaded, 1000);

            Assert.Null(GameData.Instance);
            Assert.False(SceneManager.GetSceneByName("Game").isLoaded);
            Assert.False(SceneManager.GetSceneByName(Scenes.FirstSection).isLoaded);
            Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
            Assert.Equal(1f, Time.timeScale);
            MainMenu title = UnityEngine.Object.FindObjectOfType<MainMenu>();
            Assert.False(title.ContinueButton.gameObject.activeSelf);

            Scenes.Press(title.ButtonListParent, "New Game");
            run.RunUntil(() => GameData.Instance != null && SceneManager.GetSceneByName(Scenes.FirstSection).isLoaded && !GameFade.Instance.FadeOut, 1000);
            Assert.NotNull(GameData.Instance);
            Assert.NotSame(game, GameData.Instance);
            Assert.Empty(run.Thrown);
        }
    }

    // The options screens are tabs of a TabbedMenu, which gives them its selectable list and its
    // tab buttons for controller navigation.
    private static TabbedMenu OptionsTabs()
    {
        GameObject tabs = new GameObject("Options");
        tabs.SetActive(false);
        return SceneObjects.Add<TabbedMenu>(tabs, menu =>
        {
            menu.Menu = SceneObjects.Add<SelectableMenu>(tabs);
            menu.TabButtons = new[] { "Gameplay", "Controls", "Audio" }.Select(name => Scenes.MakeButton(name, tabs.transform, () => { })).ToArray();
        });
    }

    private static TMP_Dropdown2 Dropdown(string name, Transform parent, int options)
    {
        return SceneObjects.Make<TMP_Dropdown2>(name, parent, d =>
        {
            d.options = Enumerable.Range(0, options).Select(i => new TMP_Dropdown2.OptionData(name + i)).ToList();
        });
    }

    private static PlayerConfig ConfigOnDisk()
    {
        return JsonConvert.DeserializeObject<PlayerConfig>(File.ReadAllText(Path.Combine(Application.persistentDataPath, "config.json")));
    }

    // Moving a volume slider stores the level in the player's config file and sets the FMOD bus;
    // music at zero is switched off and comes back with any other level.
    [Fact]
    public void AVolumeSliderSetsItsBusAndIsKeptInTheConfigFile()
    {
        using (GameRun run = GameRun.NewGame())
        {
            OptionsMenu options = SceneObjects.Make<OptionsMenu>("Audio", null, o =>
            {
                o.Parent = OptionsTabs();
                o.MasterSlider = SceneObjects.Make<SliderPointerUp>("Master", o.transform);
                o.MusicSlider = SceneObjects.Make<Slider>("Music", o.transform);
                o.SoundEffectSlider = SceneObjects.Make<SliderPointerUp>("SoundEffect", o.transform);
                o.AmbientSlider = SceneObjects.Make<Slider>("Ambient", o.transform);
                o.ButtonListParent = new GameObject("Buttons").transform;
                o.ButtonListParent.SetParent(o.transform);
                Scenes.MakeButton("Graphics", o.ButtonListParent, o.GraphicsClick);
                o.Graphics = new GameObject("Graphics");
            });
            run.RunFrames(1);
            Assert.Equal(FarmSceneManager.PlayerConfig.MusicVolume, options.MusicSlider.normalizedValue);

            options.MusicSlider.value = 0.2f;

            Assert.Equal(0.2f, FarmSceneManager.PlayerConfig.MusicVolume);
            Assert.Equal(0.2f, ConfigOnDisk().MusicVolume);
            RuntimeManager.GetBus("bus:/Music").getVolume(out float volume);
            Assert.Equal(Mathf.Pow(10f, Mathf.Lerp(-1f, 0f, 0.2f)), volume, 4);
            Assert.True(MusicManager.Instance._on);
            options.MusicSlider.value = 0f;
            Assert.False(MusicManager.Instance._on);
            options.MusicSlider.value = 0.6f;
            Assert.True(MusicManager.Instance._on);
            Assert.Equal(0.6f, ConfigOnDisk().MusicVolume);
            Assert.Empty(run.Thrown);
        }
    }

    // The graphics screen's Apply sets the chosen window mode, resolution and frame limit (the
    // resolution list follows the mode: windowed offers its fixed 16:9 sizes); the cave brightness
    // slider is stored as a fraction of its range.
    [Fact]
    public void GraphicsChoicesAreAppliedToTheScreenAndKeptInTheConfig()
    {
        using (GameRun run = GameRun.NewGame())
        {
            GraphicsMenu graphics = SceneObjects.Make<GraphicsMenu>("Graphics", null, g =>
            {
                Transform t = g.transform;
                g.Parent = OptionsTabs();
                g.ModeDropdown = Dropdown("Mode", t, 0);
                g.ResolutionDropdown = Dropdown("Resolution", t, 0);
                g.VSyncDropdown = Dropdown("VSync", t, 0);
                g.CaveBrightness = SceneObjects.Make<Slider>("CaveBrightness", t, slider => slider.maxValue = 10f);
                g.SnowDropdown = Dropdown("Snow", t, 3);
                g.WaterDropdown = Dropdown("Water", t, 2);
                g.AntiAliasingDropdown = Dropdown("AntiAliasing", t, 3);
                g.SwitchBoostDropdown = Dropdown("SwitchBoost", t, 2);
                g.ButtonListParent = t;
                g.LeftColumn = new Selectable[] { g.ModeDropdown, g.ResolutionDropdown, g.VSyncDropdown };
            });
            int width = Screen.width, height = Screen.height, vSync = QualitySettings.vSyncCount;
            FullScreenMode mode = Screen.fullScreenMode;
            try
            {
                run.RunFrames(1);
                Assert.Equal(new[] { "1280x720", "1600x900", "1920x1080" }, graphics.ResolutionDropdown.options.Select(o => o.text));

                graphics.ModeDropdown.value = 3;
                graphics.ResolutionDropdown.value = 1;
                graphics.VSyncDropdown.value = 2;
                graphics.ApplyClicked();
                graphics.CaveBrightness.value = 4f;

                Assert.Equal(5, graphics.ResolutionDropdown.options.Count);
                Assert.Equal(FullScreenMode.Windowed, Screen.fullScreenMode);
                Assert.Equal(1600, Screen.width);
                Assert.Equal(900, Screen.height);
                Assert.Equal(2, QualitySettings.vSyncCount);
                PlayerConfig config = ConfigOnDisk();
                Assert.Equal(2, config.VSyncCount);
                Assert.Equal(0.4f, config.CaveBrightness, 4);
                Assert.Empty(run.Thrown);
            }
            finally
            {
                Screen.SetResolution(width, height, mode);
                QualitySettings.vSyncCount = vSync;
            }
        }
    }

    // In a game the gameplay choices are applied when the screen closes: aging set to fast halves
    // the villagers' ages, and hunger off gives the player the NoHunger condition. The player's
    // config (the defaults for new games) is left as it was.
    [Fact]
    public void GameplayChoicesMadeInAGameApplyToItWhenTheScreenCloses()
    {
        using (GameRun run = GameRun.NewGame())
        {
            GameData game = run.Game;
            Character villager = game.CurrentSimulation.Characters.First(c => c != game.PlayerCharacter && c.Type == AnimalType.HUMAN && c.HasStat("Age") && c.GetStat("Age") > 1);
            long age = villager.GetStat("Age");
            Assert.Equal(AgingMode.NORMAL, game.AgingMode);
            Assert.False(game.PlayerCharacter.HasCondition(Condition.NoHunger));

            GameplayMenu gameplay = SceneObjects.Make<GameplayMenu>("Gameplay", null, g =>
            {
                Transform t = g.transform;
                g.Parent = OptionsTabs();
                g.Credits = new GameObject("Credits");
                g.RedeemCodeParent = new GameObject("Redeem");
                g.RedeemCode = Scenes.MakeButton("RedeemCode", g.RedeemCodeParent.transform, () => { });
                g.CreditsButton = Scenes.MakeButton("CreditsButton", t, () => { });
                g.ScrollRect = SceneObjects.Make<ScrollRect>("Scroll", t);
                g.Clock24Dropdown = Dropdown("Clock", t, 2);
                g.FishingDropdown = Dropdown("Fishing", t, 2);
                g.LanguageDropdown = Dropdown("Language", t, 1);
                g.AgingDropdown = Dropdown("Aging", t, 4);
                g.TaxesDropdown = Dropdown("Taxes", t, 2);
                g.PlayerAgingDropdown = Dropdown("PlayerAging", t, 2);
                g.HungerDropdown = Dropdown("Hunger", t, 2);
                g.EnergyDropdown = Dropdown("Energy", t, 2);
                g.DiseasesDropdown = Dropdown("Diseases", t, 3);
                g.ToolDurabilityDropdown = Dropdown("ToolDurability", t, 2);
                g.ItemDecayDropdown = Dropdown("ItemDecay", t, 2);
                g.VisiblePregnancyDropdown = Dropdown("VisiblePregnancy", t, 3);
                g.BackerContentDropdown = Dropdown("BackerContent", t, 2);
                g.PetMenuDropdown = Dropdown("PetMenu", t, 2);
                g.SmallpoxVisibleDropdown = Dropdown("SmallpoxVisible", t, 2);
                g.TopLeftColumn = new Selectable[] { g.Clock24Dropdown };
                g.LeftColumn = new Selectable[] { g.AgingDropdown, g.HungerDropdown };
                g.RightColumn = new Selectable[] { g.TaxesDropdown };
            });
            run.RunFrames(1);
            Assert.Equal(1, gameplay.AgingDropdown.value);
            Assert.True(gameplay.RedeemCodeParent.activeSelf);

            gameplay.AgingDropdown.value = 0;
            gameplay.HungerDropdown.value = 1;
            Assert.Equal(age, villager.GetStat("Age"));
            gameplay.gameObject.SetActive(false);

            Assert.Equal(AgingMode.FAST, game.AgingMode);
            Assert.Equal(age / 2, villager.GetStat("Age"));
            Assert.True(game.HungerOff);
            Assert.True(game.PlayerCharacter.HasCondition(Condition.NoHunger));
            Assert.Equal(AgingMode.NORMAL, FarmSceneManager.PlayerConfig.Aging);
            Assert.False(FarmSceneManager.PlayerConfig.HungerOff);
            Assert.Empty(run.Thrown);
        }
    }

    // A code from the game's redeem list puts its items in the player's inventory once; the
    // same code again is refused as a duplicate, and an unknown code gives nothing.
    [Fact]
    public void ARedeemedCodeGivesItsItemsOnlyOnce()
    {
        using (GameRun run = GameRun.NewGame())
        {
            GameData game = run.Game;
            StartingInventory gift = ScriptableObject.CreateInstance<StartingInventory>();
            gift.Items = new[] { new StartingInventory.InventoryInfo { Item = 1, Amount = 25 } };
            game.ConfigData.RedeemCodes.All = new[] { new RedeemCode { Code = "THANKYOU", Items = gift } };
            int coins = Coins(game);

            RedeemOverlay redeem = SceneObjects.Make<RedeemOverlay>("Redeem", null, r =>
            {
                r.RedeemButton = Scenes.MakeButton("Redeem", r.transform, () => { });
                r.CloseButtons = new[] { Scenes.MakeButton("Close", r.transform, () => { }) };
                r.Message = SceneObjects.Make<TextMeshProUGUI>("Message", r.transform);
                r.Input = SceneObjects.Make<TMP_InputField2>("Code", r.transform);
            });
            run.RunFrames(1);
            redeem.Input.text = " THANKYOU ";
            redeem.RedeemButton.onClick.Invoke();

            Assert.Equal(coins + 25, Coins(game));
            Assert.Equal(new[] { "THANKYOU" }, game.RedeemedCodes);
            Assert.Equal(GameData.GetLocalizedUIString("Options - Redeem - Success"), redeem.Message.text);

            redeem.RedeemButton.onClick.Invoke();
            Assert.Equal(coins + 25, Coins(game));
            Assert.Equal(GameData.GetLocalizedUIString("Options - Redeem - Fail - Duplicate"), redeem.Message.text);
            redeem.Input.text = "NOTACODE";
            redeem.RedeemButton.onClick.Invoke();
            Assert.Equal(coins + 25, Coins(game));
            Assert.Equal(GameData.GetLocalizedUIString("Options - Redeem - Fail - Unknown"), redeem.Message.text);
            Assert.Empty(run.Thrown);
        }
    }
}
