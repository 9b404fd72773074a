using System.IO;
using System.Linq;
using FMODUnity;
using Newtonsoft.Json;
using SocialSimulator.Data;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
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

    // The menu key (Esc) opens the pause menu, once the game's first day is laid out.
    private static MainMenu Pause(GameRun run)
    {
        run.RunUntil(() => !run.Game.NeedScheduleCalculate, 100);
        InputSystem.PressControl("<Keyboard>/escape");
        run.RunFrames(1);
        Assert.True(run.Game.MainMenu.gameObject.activeSelf);
        return run.Game.MainMenu;
    }

    // The pause menu's Options button, then the tab of the page (0 gameplay, 1 graphics, 2 audio,
    // 3 controls).
    private static T OptionsPage<T>(GameRun run, int tab) where T : Component
    {
        return OptionsPage<T>(run, Pause(run), tab);
    }

    // The same from the title menu's or the pause menu's Options button.
    private static T OptionsPage<T>(GameRun run, MainMenu menu, int tab) where T : Component
    {
        Scenes.Press(menu.ButtonListParent, "Options");
        run.RunFrames(1);
        JobSteps.Press(menu.OptionsMenu.TabButtons[tab]);
        run.RunFrames(2);
        T page = menu.OptionsMenu.Tabs[tab].GetComponent<T>();
        Assert.True(page.gameObject.activeInHierarchy);
        return page;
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
            JobSteps.Give(run, 1, 37);
            int coins = Coins(game);

            MainMenu menu = Pause(run);
            long savedTime = game.CurrentSimulation.CurrentTime.CurrentTime;
            Scenes.Press(menu.ButtonListParent, "Save");
            string name = menu.SaveSavesList.NewSaveName.text;
            Scenes.Press(menu.SaveWindow.transform, "Save");
            Assert.False(menu.SaveWindow.activeSelf);
            Assert.Equal(new[] { name }, GameData.FindSavedGames());

            JobSteps.Press("<Keyboard>/escape");
            run.RunFrames(300);
            Assert.NotEqual(savedTime, game.CurrentSimulation.CurrentTime.CurrentTime);
            Pause(run);
            Scenes.Press(menu.ButtonListParent, "Load");
            SaveSelect row = menu.LoadSaveList.GetComponentsInChildren<SaveSelect>().Single(r => r.Text.text == name);
            JobSteps.ClickRow(row);
            Scenes.Press(menu.LoadWindow.transform, "Load");
            run.RunUntil(() => GameData.Instance != null && GameData.Instance != game && SceneManager.GetSceneByName(Scenes.FirstSection).isLoaded && !GameFade.Instance.FadeOut, 1000);

            GameData loaded = GameData.Instance;
            Assert.NotSame(game, loaded);
            Assert.Equal(savedTime, loaded.CurrentSimulation.CurrentTime.CurrentTime);
            Assert.Equal(coins, Coins(loaded));
            Assert.Equal(game.PlayerCharacter.FullName, loaded.PlayerCharacter.FullName);

            menu = Pause(run);
            Scenes.Press(menu.ButtonListParent, "Load");
            JobSteps.ClickRow(menu.LoadSaveList.GetComponentsInChildren<SaveSelect>().Single(r => r.Text.text == name));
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
            JobSteps.RunToNextDay(run);
            Assert.Equal(new[] { "autosave0" }, GameData.FindSavedGames());
            JobSteps.RunToNextDay(run);
            JobSteps.RunToNextDay(run);
            Assert.Equal(new[] { "autosave2", "autosave1", "autosave0" }, GameData.FindSavedGames());
            JobSteps.RunToNextDay(run);
            Assert.Equal(new[] { "autosave0", "autosave2", "autosave1" }, GameData.FindSavedGames());
            int savedDay = game.CurrentSimulation.CurrentTime.GetTotalDay();

            run.RunFrames(30);
            MainMenu menu = Pause(run);
            Assert.True(menu.ContinueButton.gameObject.activeSelf);
            Scenes.Press(menu.ButtonListParent, "Continue");
            run.RunUntil(() => GameData.Instance != null && GameData.Instance != game && SceneManager.GetSceneByName(Scenes.FirstSection).isLoaded && !GameFade.Instance.FadeOut, 1000);

            Assert.NotSame(game, GameData.Instance);
            Assert.Equal(savedDay, GameData.Instance.CurrentSimulation.CurrentTime.GetTotalDay());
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
            MainMenu menu = Pause(run);
            long pausedAt = game.CurrentSimulation.CurrentTime.CurrentTime;
            run.RunFrames(100);
            Assert.True(menu.gameObject.activeSelf);
            Assert.Equal(pausedAt, game.CurrentSimulation.CurrentTime.CurrentTime);

            // Quit (clicked) asks first; a click beside the question closes it as No, and so does
            // Esc: the pause menu stays with the clock stopped. Esc again closes the pause menu.
            JobSteps.MouseClick(run, menu.QuitButton);
            Assert.True(game.YesNoDialog.gameObject.activeSelf);
            InputSystem.MovePointer(RectTransformUtility.WorldToScreenPoint(game.UICamera, game.YesNoDialog.DialogText.transform.position) + new Vector2(-400f, 0f));
            InputSystem.PressControl("<Mouse>/leftButton");
            run.RunFrames(1);
            Assert.False(game.YesNoDialog.gameObject.activeSelf);
            Assert.True(menu.gameObject.activeSelf);
            JobSteps.Press(menu.QuitButton);
            InputSystem.PressControl("<Keyboard>/escape");
            run.RunFrames(1);
            Assert.False(game.YesNoDialog.gameObject.activeSelf);
            Assert.True(menu.gameObject.activeSelf);
            Assert.Equal(0f, Time.timeScale);
            // Asked again, with the pad: Yes is selected, a move right selects No, and A on it
            // answers no.
            JobSteps.Press(menu.QuitButton);
            JobSteps.UsePad(run);
            run.RunFrames(1);
            Assert.Same(game.YesNoDialog.YesButton.gameObject, EventSystem.current.currentSelectedGameObject);
            JobSteps.PadMove(new Vector2(1f, 0f));
            Assert.Same(game.YesNoDialog.NoButton.gameObject, EventSystem.current.currentSelectedGameObject);
            InputSystem.PressControl("<Gamepad>/buttonSouth");
            run.RunFrames(1);
            Assert.False(game.YesNoDialog.gameObject.activeSelf);
            Assert.True(menu.gameObject.activeSelf);
            InputSystem.PressControl("<Keyboard>/escape");
            run.RunFrames(1);
            Assert.False(menu.gameObject.activeSelf);
            Assert.False(game.MenuOpen);
            Assert.Equal(1f, Time.timeScale);
            run.RunFrames(100);
            Assert.True(game.CurrentSimulation.CurrentTime.CurrentTime > pausedAt);

            Pause(run);
            Scenes.Press(menu.ButtonListParent, "Quit to Title");
            run.RunUntil(() => SceneManager.GetSceneByName("MainMenu").isLoaded, 1000);

            Assert.Null(GameData.Instance);
            Assert.False(SceneManager.GetSceneByName("Game").isLoaded);
            Assert.False(SceneManager.GetSceneByName(Scenes.FirstSection).isLoaded);
            Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
            Assert.Equal(1f, Time.timeScale);
            MainMenu title = UnityEngine.Object.FindObjectOfType<MainMenu>();
            Assert.False(title.ContinueButton.gameObject.activeSelf);
            // No question is asked: the pad selects one of the title's buttons.
            JobSteps.UsePad(run);
            run.RunFrames(1);
            Assert.Same(title.ButtonListParent, EventSystem.current.currentSelectedGameObject.transform.parent);

            Scenes.Press(title.ButtonListParent, "New Game");
            run.RunUntil(() => GameData.Instance != null && SceneManager.GetSceneByName(Scenes.FirstSection).isLoaded && !GameFade.Instance.FadeOut, 1000);
            Assert.NotNull(GameData.Instance);
            Assert.NotSame(game, GameData.Instance);
            Assert.Empty(run.Thrown);
        }
    }

    // A player who quits to the title from the pause menu while creating the character (the
    // bag already holding the new game's tools) and starts a new game again gets character
    // creation again, and from there the village.
    [Fact]
    public void QuittingToTheTitleFromCharacterCreationAndStartingAgainReachesTheVillage()
    {
        using (GameRun run = GameRun.CharacterCreation())
        {
            InputSystem.PressControl("<Keyboard>/escape");
            run.RunFrames(1);
            Scenes.Press(run.Game.MainMenu.ButtonListParent, "Quit to Title");
            run.RunUntil(() => SceneManager.GetSceneByName("MainMenu").isLoaded || run.Thrown.Count > 0, 1000);
            Scenes.Press(UnityEngine.Object.FindObjectOfType<MainMenu>().ButtonListParent, "New Game");
            run.RunUntil(() => GameData.Instance != null && GameData.Instance.CharacterCreationOverlay.gameObject.activeInHierarchy && !GameFade.Instance.FadeOut || run.Thrown.Count > 0, 1000);
            Assert.Empty(run.Thrown);
            Assert.True(run.Game.CharacterCreationOverlay.gameObject.activeInHierarchy);
            run.RunFrames(1);
            Program.CreateCharacter(run.Game, "Robin", "Reed", run.RunUntil);
            Assert.True(JobSteps.Loaded(run, Scenes.FirstSection));
            Assert.Empty(run.Thrown);
        }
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
            OptionsMenu options = OptionsPage<OptionsMenu>(run, 2);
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

            // The master and ambient sliders set their buses the same way.
            options.MasterSlider.value = 50f;
            RuntimeManager.GetBus("bus:/").getVolume(out volume);
            Assert.Equal(Mathf.Pow(10f, -0.5f), volume, 4);
            options.AmbientSlider.value = 0.3f;
            RuntimeManager.GetBus("bus:/Ambient").getVolume(out volume);
            Assert.Equal(Mathf.Pow(10f, -0.7f), volume, 4);
            Assert.Equal(0.3f, ConfigOnDisk().AmbientVolume);
            Assert.Empty(run.Thrown);
        }
    }

    // With the pad alone: Start opens the pause menu, down to Options and A; right along the
    // options' tabs to the audio one and A; down to the master slider (at full), and a left move
    // takes it down a step of 5 of its 100; down to the music slider, and a right move takes it
    // up a tenth.
    [Fact]
    public void ThePadReachesTheVolumeSlidersAndStepsThem()
    {
        using (GameRun run = GameRun.NewGame())
        {
            run.RunUntil(() => !run.Game.NeedScheduleCalculate, 100);
            JobSteps.UsePad(run);
            InputSystem.PressControl("<Gamepad>/start");
            run.RunFrames(1);
            MainMenu menu = run.Game.MainMenu;
            for (int i = 0; i < 8 && EventSystem.current.currentSelectedGameObject.name != "Options"; i++)
            {
                JobSteps.PadMove(new Vector2(0f, -1f));
            }
            InputSystem.PressControl("<Gamepad>/buttonSouth");
            run.RunFrames(1);
            JobSteps.PadMove(new Vector2(1f, 0f));
            JobSteps.PadMove(new Vector2(1f, 0f));
            Assert.Same(menu.OptionsMenu.TabButtons[2].gameObject, EventSystem.current.currentSelectedGameObject);
            InputSystem.PressControl("<Gamepad>/buttonSouth");
            run.RunFrames(2);
            OptionsMenu options = menu.OptionsMenu.Tabs[2].GetComponent<OptionsMenu>();
            Assert.True(options.gameObject.activeInHierarchy);

            JobSteps.PadMove(new Vector2(0f, -1f));
            Assert.Same(options.MasterSlider.gameObject, EventSystem.current.currentSelectedGameObject);
            Assert.Equal(1f, FarmSceneManager.PlayerConfig.MasterVolume);
            JobSteps.PadMove(new Vector2(-1f, 0f));
            Assert.Equal(0.95f, FarmSceneManager.PlayerConfig.MasterVolume, 4);
            JobSteps.PadMove(new Vector2(0f, -1f));
            Assert.Same(options.MusicSlider.gameObject, EventSystem.current.currentSelectedGameObject);
            Assert.Equal(0.5f, FarmSceneManager.PlayerConfig.MusicVolume);
            JobSteps.PadMove(new Vector2(1f, 0f));
            Assert.Equal(0.6f, FarmSceneManager.PlayerConfig.MusicVolume, 4);
            Assert.Empty(run.Thrown);
        }
    }

    // The graphics page's Apply sets the chosen window mode, resolution and frame limit (the
    // resolution list follows the mode: windowed offers its fixed 16:9 sizes); the cave brightness
    // slider is stored as a fraction of its range.
    [Fact]
    public void GraphicsChoicesAreAppliedToTheScreenAndKeptInTheConfig()
    {
        int width = Screen.width, height = Screen.height, vSync = QualitySettings.vSyncCount;
        FullScreenMode mode = Screen.fullScreenMode;
        try
        {
            using (GameRun run = GameRun.NewGame())
            {
                GraphicsMenu graphics = OptionsPage<GraphicsMenu>(run, 1);
                Assert.Equal(new[] { "1280x720", "1600x900", "1920x1080" }, graphics.ResolutionDropdown.options.Select(o => o.text));

                graphics.ModeDropdown.value = 3;
                graphics.ResolutionDropdown.value = 1;
                graphics.VSyncDropdown.value = 2;
                Scenes.Press(graphics.ButtonListParent, "Apply");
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
        }
        finally
        {
            Screen.SetResolution(width, height, mode);
            QualitySettings.vSyncCount = vSync;
        }
    }

    // In a game the gameplay choices are applied when the options close: aging set to fast halves
    // the villagers' ages, and hunger off gives the player the NoHunger condition. The player's
    // config (the defaults for new games) is left as it was. The credits open from this page.
    [Fact]
    public void GameplayChoicesMadeInAGameApplyToItWhenTheOptionsClose()
    {
        using (GameRun run = GameRun.NewGame())
        {
            GameData game = run.Game;
            Character villager = game.CurrentSimulation.Characters.First(c => c != game.PlayerCharacter && c.Type == AnimalType.HUMAN && c.HasStat("Age") && c.GetStat("Age") > 1);
            long age = villager.GetStat("Age");
            Assert.Equal(AgingMode.NORMAL, game.AgingMode);
            Assert.False(game.PlayerCharacter.HasCondition(Condition.NoHunger));

            GameplayMenu gameplay = OptionsPage<GameplayMenu>(run, 0);
            Assert.Equal(1, gameplay.AgingDropdown.value);
            Assert.True(gameplay.RedeemCodeParent.activeSelf);
            JobSteps.Press(gameplay.CreditsButton);
            Assert.True(gameplay.Credits.activeSelf);
            Scenes.Press(gameplay.Credits.transform, "Close");
            Assert.False(gameplay.Credits.activeSelf);

            gameplay.AgingDropdown.value = 0;
            gameplay.HungerDropdown.value = 1;
            Assert.Equal(age, villager.GetStat("Age"));
            JobSteps.Press(game.MainMenu.OptionsMenu.CloseButtons[0]);

            Assert.False(gameplay.gameObject.activeInHierarchy);
            Assert.Equal(AgingMode.FAST, game.AgingMode);
            Assert.Equal(age / 2, villager.GetStat("Age"));
            Assert.True(game.HungerOff);
            Assert.True(game.PlayerCharacter.HasCondition(Condition.NoHunger));
            Assert.Equal(AgingMode.NORMAL, FarmSceneManager.PlayerConfig.Aging);
            Assert.False(FarmSceneManager.PlayerConfig.HungerOff);
            Assert.Empty(run.Thrown);
        }
    }

    // On the title screen the gameplay choices are kept for the next new game, which starts with
    // them: taxes off (at the week's start the mayor asks for no tax) and hunger off.
    [Fact]
    public void GameplayChoicesMadeOnTheTitleAreTheNextNewGamesRules()
    {
        using (GameRun run = GameRun.TitleMenu())
        {
            Scenes.Press(run.Menu.ButtonListParent, "Options");
            run.RunFrames(1);
            JobSteps.Press(run.Menu.OptionsMenu.TabButtons[0]);
            run.RunFrames(2);
            GameplayMenu gameplay = run.Menu.OptionsMenu.Tabs[0].GetComponent<GameplayMenu>();
            // A click opens the taxes' list, in English; a click on Off chooses it.
            JobSteps.Click(gameplay.TaxesDropdown);
            Assert.Equal(new[] { "On", "Off" }, JobSteps.ListItems(gameplay.TaxesDropdown).Select(item => item.GetComponentInChildren<TMP_Text>().text));
            JobSteps.Click(JobSteps.ListItem(gameplay.TaxesDropdown, "Off"));
            run.RunFrames(1);
            Assert.Equal("Off", gameplay.TaxesDropdown.captionText.text);
            Assert.Empty(JobSteps.ListItems(gameplay.TaxesDropdown));
            gameplay.HungerDropdown.value = 1;
            // Esc closes the options, once a click on the tab has taken the selection from the
            // dropdown (which takes Esc as its own cancel).
            JobSteps.Press(run.Menu.OptionsMenu.TabButtons[0]);
            InputSystem.PressControl("<Keyboard>/escape");
            run.RunFrames(1);
            Assert.False(run.Menu.OptionsMenu.gameObject.activeSelf);

            Scenes.Press(run.Menu.ButtonListParent, "New Game");
            run.RunUntil(() => GameData.Instance != null && GameData.Instance.CharacterCreationOverlay.gameObject.activeInHierarchy && !GameFade.Instance.FadeOut || run.Thrown.Count > 0, 1000);
            run.RunFrames(1);
            GameData game = run.Game;
            Program.CreateCharacter(game, "Robin", "Reed", run.RunUntil);
            do
            {
                JobSteps.RunToNextDay(run);
            }
            while (game.CurrentSimulation.CurrentTime.GetDay() != 0 && run.Thrown.Count == 0);
            run.RunFrames(5);
            Assert.True(game.TaxesOff);
            Assert.DoesNotContain(game.Quests, quest => quest.BaseId == 8);
            Assert.True(game.HungerOff);
            Assert.True(game.PlayerCharacter.HasCondition(Condition.NoHunger));
            Assert.Empty(run.Thrown);
        }
    }

    // Unstuck on the graphics page, once the player says yes, takes the player to Section_03,
    // whose way out leads back to the village.
    [Fact]
    public void UnstuckTakesThePlayerToSection03WhoseWayOutLeadsBackToTheVillage()
    {
        using (GameRun run = GameRun.NewGame())
        {
            GameData game = run.Game;
            GraphicsMenu graphics = OptionsPage<GraphicsMenu>(run, 1);
            Scenes.Press(graphics.ButtonListParent, "Unstuck");
            run.RunFrames(1);
            JobSteps.Press(game.YesNoDialog.YesButton);
            run.RunUntil(() => JobSteps.Loaded(run, "Section_03") || run.Thrown.Count > 0, 600);
            Assert.Empty(run.Thrown);
            Assert.Equal("Section_03", game._atlas.CurrentScene);
            // Esc closes the options, and again the pause menu.
            InputSystem.PressControl("<Keyboard>/escape");
            run.RunFrames(1);
            Assert.False(game.MainMenu.OptionsMenu.gameObject.activeSelf);
            Assert.True(game.MainMenu.gameObject.activeSelf);
            InputSystem.PressControl("<Keyboard>/escape");
            run.RunFrames(1);
            Assert.False(game.MenuOpen);

            Vector3 exit = GameObject.Find("Section_00_Transition").transform.position;
            JobSteps.ClickGround(exit);
            run.RunUntil(() => JobSteps.Loaded(run, Scenes.FirstSection) || run.Thrown.Count > 0, 600);
            Assert.Empty(run.Thrown);
            Assert.Equal(Scenes.FirstSection, game._atlas.CurrentScene);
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
            int coins = Coins(game);
            GameplayMenu gameplay = OptionsPage<GameplayMenu>(run, 0);
            JobSteps.Press(gameplay.RedeemCode);
            RedeemOverlay redeem = game.MainMenu.RedeemOverlay;
            run.RunFrames(1);
            Assert.True(redeem.gameObject.activeInHierarchy);

            redeem.Input.text = " THANKYOU ";
            JobSteps.Press(redeem.RedeemButton);
            Assert.Equal(coins + 25, Coins(game));
            Assert.Equal(new[] { "THANKYOU" }, game.RedeemedCodes);
            Assert.Equal(GameData.GetLocalizedUIString("Options - Redeem - Success"), redeem.Message.text);

            JobSteps.Press(redeem.RedeemButton);
            Assert.Equal(coins + 25, Coins(game));
            Assert.Equal(GameData.GetLocalizedUIString("Options - Redeem - Fail - Duplicate"), redeem.Message.text);
            redeem.Input.text = "NOTACODE";
            JobSteps.Press(redeem.RedeemButton);
            Assert.Equal(coins + 25, Coins(game));
            Assert.Equal(GameData.GetLocalizedUIString("Options - Redeem - Fail - Unknown"), redeem.Message.text);
            Assert.Empty(run.Thrown);
        }
    }

    // A rebind (its button clicked by the mouse) takes the next key pressed: the Inventory
    // action's first key becomes K, the row shows it, and the controls file keeps it, from which
    // the program started again reads it back. Reset (here on the title menu's options) puts the
    // defaults back.
    [Fact]
    public void ARebindTakesTheNextKeyPressedAndIsKeptInTheControlsFile()
    {
        using (GameRun run = GameRun.NewGame())
        {
            ControlsMenu controls = OptionsPage<ControlsMenu>(run, 3);
            RebindControl row = controls.Infos.Single(info => info.ActionKeyboard0 == "Inventory").RebindControl;
            InputAction inventory = GameInputManager.Instance.PlayerInput.actions["Inventory"];
            string shown = row.ButtonKeyboard0Text.text;
            Assert.Equal("Inventory", row.Title.text);
            Assert.Equal("<Keyboard>/tab", inventory.bindings[0].effectivePath);

            JobSteps.MouseClick(run, row.ButtonKeyboard0Rebind);
            InputSystem.PressControl("<Keyboard>/k");

            Assert.Equal("<Keyboard>/k", inventory.bindings[0].effectivePath);
            Assert.NotEqual(shown, row.ButtonKeyboard0Text.text);
            string file = File.ReadAllText(Path.Combine(Application.persistentDataPath, "controls", "controls.json"));
            Assert.Contains("<Keyboard>/k", file);
            string rebound = row.ButtonKeyboard0Text.text;

            run.StartAgain();
            controls = OptionsPage<ControlsMenu>(run, run.Menu, 3);
            row = controls.Infos.Single(info => info.ActionKeyboard0 == "Inventory").RebindControl;
            inventory = GameInputManager.Instance.PlayerInput.actions["Inventory"];
            Assert.Equal("<Keyboard>/k", inventory.bindings[0].effectivePath);
            Assert.Equal(rebound, row.ButtonKeyboard0Text.text);

            JobSteps.Press(controls.ResetBindingsButton);
            Assert.Equal("<Keyboard>/tab", inventory.bindings[0].effectivePath);
            Assert.Equal(shown, row.ButtonKeyboard0Text.text);
            Assert.DoesNotContain("<Keyboard>/k", File.ReadAllText(Path.Combine(Application.persistentDataPath, "controls", "controls.json")));
            Assert.Empty(run.Thrown);
        }
    }

    // A hat the player drew (a PNG in the mods folder's cosmetics/hats) is loaded when a game
    // starts; the "mods" code then gives it, as often as asked.
    [Fact]
    public void TheModsCodeGivesTheHatsInThePlayersModsFolder()
    {
        using (GameRun run = GameRun.NewGame())
        {
            string hats = Path.Combine(Application.persistentDataPath, "mods", "cosmetics", "hats");
            Directory.CreateDirectory(hats);
            byte[] png = new byte[33];
            new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10, 0, 0, 0, 13, (byte)'I', (byte)'H', (byte)'D', (byte)'R', 0, 0, 0, 64, 0, 0, 0, 32 }.CopyTo(png, 0);
            File.WriteAllBytes(Path.Combine(hats, "cap.png"), png);
            MainMenu menu = Pause(run);
            Scenes.Press(menu.ButtonListParent, "Quit to Title");
            run.RunUntil(() => SceneManager.GetSceneByName("MainMenu").isLoaded, 1000);
            Scenes.Press(UnityEngine.Object.FindObjectOfType<MainMenu>().ButtonListParent, "New Game");
            run.RunUntil(() => GameData.Instance != null && SceneManager.GetSceneByName(Scenes.FirstSection).isLoaded && !GameFade.Instance.FadeOut, 1000);

            GameData game = run.Game;
            GameplayMenu gameplay = OptionsPage<GameplayMenu>(run, 0);
            JobSteps.Press(gameplay.RedeemCode);
            RedeemOverlay redeem = game.MainMenu.RedeemOverlay;
            run.RunFrames(1);
            redeem.Input.text = "mods";
            JobSteps.Press(redeem.RedeemButton);
            JobSteps.Press(redeem.RedeemButton);

            Assert.Equal(GameData.GetLocalizedUIString("Options - Redeem - Success"), redeem.Message.text);
            Assert.Equal(2, game.PlayerCharacter.Inventory.Where(kvp => kvp.Key.BaseItem.Name == "cap" && kvp.Key.BaseItem.Tags.Contains("Hat")).Sum(kvp => kvp.Value));
            Assert.Empty(run.Thrown);
        }
    }
}
