// The start: a console program that plays the Unity player's part. It builds the first scene
// (Preroll) as the player would and runs frames: Preroll loads "Persistant", which opens the main
// menu; the host presses New Game, runs the game for the days asked (printing what each villager
// did that day), then saves the game and loads it back through the menu's Save and Load.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ScriptableObjects;
using SocialSimulator.Data;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

public static class Program
{
    // One frame's time: Unity's largest step (Time.maximumDeltaTime), so a game day (1440 s of
    // scaled time at 60 ticks per second) takes 4320 frames.
    public const float FrameTime = 1f / 3f;

    static int exceptions;
    static TextWriter output;

    public static int Main(string[] args)
    {
        int days = args.Length > 0 ? int.Parse(args[0]) : 2;
        // The player's own folder, next to the binary (outside the sources, as Unity's is).
        Application.persistentDataPath = Path.Combine(AppContext.BaseDirectory, "player-data");
        Directory.CreateDirectory(Application.persistentDataPath);
        // The engine's log (Debug.Log, warnings, errors) goes to Player.log, as Unity's player
        // writes it; the host's report goes to the console.
        output = Console.Out;
        StreamWriter log = new StreamWriter(Path.Combine(Application.persistentDataPath, "Player.log")) { AutoFlush = true };
        Console.SetOut(log);
        Console.SetError(log);
        EngineLoop.ExceptionThrown += e =>
        {
            exceptions++;
            output.WriteLine($"  exception: {e.GetType().Name}: {e.Message} {FirstGameFrame(e)}");
        };

        Scenes.RegisterStartChain();
        Scenes.CreatePreroll(2);
        int frames = RunUntil(() => SceneManager.GetSceneByName("MainMenu").isLoaded && MenuManager.Instance != null, 10000);
        output.WriteLine($"frame {frames,6}: main menu open ({LoadedScenes()})");

        MainMenu menu = UnityEngine.Object.FindObjectOfType<MainMenu>();
        Scenes.Press(menu.ButtonListParent, "New Game");
        frames += RunUntil(CreationOpen, 10000) + RunUntil(() => false, 1);
        if (!CreationOpen())
        {
            output.WriteLine("character creation did not open");
            return 1;
        }
        GameData game = GameData.Instance;
        output.WriteLine($"frame {frames,6}: New Game -> {LoadedScenes()}; character creation open");

        // The player's look: red hair, on the outfit page the overalls; then the name.
        CharacterCreationOverlay creation = game.CharacterCreationOverlay;
        creation.HairPage.HairColors.First(option => option.Ink == InkType.RED).SelectButton.onClick.Invoke();
        creation.Tabs[2].onClick.Invoke();
        creation.OutfitPage.Outfits.Last().ItemBox.ThisButton.onClick.Invoke();
        frames += CreateCharacter(game, "Wren", "Hollis", RunUntil);
        if (!GameRunning())
        {
            output.WriteLine("the game did not start");
            return 1;
        }
        output.WriteLine($"frame {frames,6}: created {game.PlayerCharacter.FullName} -> {LoadedScenes()} at {Clock(game)}");

        // The player leaves the game to run by itself, and so first turns hunger, taxes and their
        // own ageing off in the gameplay options (a player who never eats starves on the fifth
        // day, one who leaves the mayor's weekly tax unpaid loses the game when it falls due, and
        // one with no heir who dies of old age, in the second year, ends it).
        frames += RunUntil(() => !game.NeedScheduleCalculate, 100);
        frames += TurnHungerAndTaxesOff(game, RunUntil);
        output.WriteLine($"frame {frames,6}: hunger, taxes and the player's ageing turned off in the gameplay options");

        DayLog dayLog = new DayLog(game);
        int lastDay = Day(game) + days;
        int maxFrames = frames + (days + 1) * 6000;
        while ((Day(game) < lastDay || game.Sleeping || game.Fading) && !game.GameOver && exceptions < 100 && frames < maxFrames)
        {
            EngineLoop.RunFrame(FrameTime);
            frames++;
            dayLog.Watch();
        }
        // A player who dies with no heir ends the game.
        if (game.GameOver)
        {
            dayLog.Print(false);
            output.WriteLine($"frame {frames,6}: game over at {Clock(game)}: {game.PlayerCharacter.FullName} died");
        }

        // Save through the pause menu: its Save button opens the save window, whose name field
        // the menu fills in (the player's name and the day), then the window's Save button
        // writes it.
        MainMenu pause = game.MainMenu;
        pause.gameObject.SetActive(true);
        Scenes.Press(pause.ButtonListParent, "Save");
        string saveName = pause.SaveSavesList.NewSaveName.text;
        Scenes.Press(pause.SaveWindow.transform, "Save");
        output.WriteLine($"frame {frames,6}: saved \"{saveName}\" at {Clock(game)}");
        string before = Snapshot(game);

        // Load through the same menu: Load lists the saves, the row is clicked, then Load.
        Scenes.Press(pause.ButtonListParent, "Load");
        SaveSelect row = pause.LoadSaveList.GetComponentsInChildren<SaveSelect>().First(r => r.Text.text == saveName);
        row.GetComponent<EventTrigger>().OnPointerClick(new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left });
        Scenes.Press(pause.LoadWindow.transform, "Load");
        frames += RunUntil(() => GameData.Instance != null && GameData.Instance != game && GameRunning(), 10000);
        if (GameData.Instance == game || !GameRunning())
        {
            output.WriteLine("the save did not load");
            return 1;
        }
        game = GameData.Instance;
        string after = Snapshot(game);
        output.WriteLine($"frame {frames,6}: loaded \"{saveName}\" -> {LoadedScenes()}; {game.PlayerCharacter.FullName} at {Clock(game)}");
        output.WriteLine(before == after ? "  the loaded game matches the saved one" : $"  saved:  {before}\n  loaded: {after}");

        // The loaded game runs on.
        dayLog = new DayLog(game);
        frames += RunUntil(() => game.CurrentSimulation.CurrentTime.GetTimeOfDay() >= 9 * 3600 || exceptions >= 100, 10000, dayLog.Watch);
        dayLog.Print(false);
        output.WriteLine($"frame {frames,6}: exceptions: {exceptions}");
        return exceptions == 0 && before == after ? 0 : 1;
    }

    // The creation overlay's look confirmed, the name typed into the name overlay and confirmed:
    // the player walks out of the tailor shop to London, and through London's door into the
    // first section; runFrames as below.
    public static int CreateCharacter(GameData game, string firstName, string lastName, Func<Func<bool>, int, Action, int> runFrames)
    {
        return NameCharacter(game, firstName, lastName, runFrames) + WalkThroughLondon(game, runFrames);
    }

    // The look confirmed and the name typed and confirmed, after which the game goes to London.
    public static int NameCharacter(GameData game, string firstName, string lastName, Func<Func<bool>, int, Action, int> runFrames)
    {
        game.CharacterCreationOverlay.ConfirmButton.onClick.Invoke();
        CharacterCreationNameOverlay names = game.NameOverlay;
        // Typing takes the player a moment, in which the day's schedule is worked out.
        int frames = runFrames(() => !game.NeedScheduleCalculate, 100, null);
        names.FirstName.text = firstName;
        names.LastName.text = lastName;
        names.ConfirmButton.onClick.Invoke();
        return frames;
    }

    // Once London has loaded, the player points the mouse at the ground halfway to its door and
    // clicks (the ground's pointer handler takes it from the UI input module; the hotbar lies over
    // the door at first), walks there, then clicks the door and walks through it into the first
    // section.
    public static int WalkThroughLondon(GameData game, Func<Func<bool>, int, Action, int> runFrames)
    {
        int frames = runFrames(() => SceneManager.GetSceneByName("Intro_London").isLoaded && !game.UnloadingScene && !game.Fading, 1000, null);
        Vector3 door = GameObject.Find("Section_00_Transition").transform.position;
        Transform player = UnityEngine.Object.FindObjectOfType<PlayerScript>().transform;
        Vector3 halfway = Vector3.Lerp(player.position, door, 0.5f);
        InputSystem.MovePointer(HideBlocking.CurrentCamera.WorldToScreenPoint(halfway));
        InputSystem.PressControl("<Mouse>/leftButton");
        frames += runFrames(() => Vector3.Distance(player.position, halfway) < 0.5f, 1000, null);
        InputSystem.MovePointer(HideBlocking.CurrentCamera.WorldToScreenPoint(door));
        InputSystem.PressControl("<Mouse>/leftButton");
        return frames + runFrames(GameRunning, 1000, null);
    }

    // The pause menu's Options, its gameplay page's hunger, taxes and player ageing choices set to
    // off, and the menu closed again, through the menu key; runFrames runs frames until its
    // condition holds (at most the number given) and returns how many it ran.
    public static int TurnHungerAndTaxesOff(GameData game, Func<Func<bool>, int, Action, int> runFrames)
    {
        InputSystem.PressControl("<Keyboard>/escape");
        int frames = runFrames(() => false, 1, null);
        MainMenu menu = game.MainMenu;
        Scenes.Press(menu.ButtonListParent, "Options");
        frames += runFrames(() => false, 1, null);
        menu.OptionsMenu.TabButtons[0].onClick.Invoke();
        frames += runFrames(() => false, 2, null);
        menu.OptionsMenu.Tabs[0].GetComponent<GameplayMenu>().HungerDropdown.value = 1;
        menu.OptionsMenu.Tabs[0].GetComponent<GameplayMenu>().TaxesDropdown.value = 1;
        menu.OptionsMenu.Tabs[0].GetComponent<GameplayMenu>().PlayerAgingDropdown.value = 1;
        menu.OptionsMenu.CloseButtons[0].onClick.Invoke();
        InputSystem.PressControl("<Keyboard>/escape");
        return frames + runFrames(() => false, 1, null);
    }

    // What each villager does through the day: their simulation task each time it changes.
    sealed class DayLog
    {
        readonly GameData game;
        readonly Dictionary<Character, List<string>> done = new Dictionary<Character, List<string>>();
        readonly Dictionary<Character, string> last = new Dictionary<Character, string>();
        int day;
        string date;

        public DayLog(GameData game)
        {
            this.game = game;
            Begin();
        }

        void Begin()
        {
            day = Day(game);
            date = Date(game.CurrentSimulation.CurrentTime) + ", " + game.CurrentSimulation.Weather.ToString().ToLowerInvariant().Replace('_', ' ');
            done.Clear();
            Watch();
        }

        public void Watch()
        {
            if (Day(game) != day && !game.Sleeping)
            {
                Print();
                Begin();
            }
            foreach (Character c in Villagers(game))
            {
                // A task's end and the next task's start are a moment apart: only a new
                // activity is written down.
                string doing = Doing(c);
                if (doing != "idle" && (!last.TryGetValue(c, out string was) || was != doing))
                {
                    last[c] = doing;
                    if (!done.ContainsKey(c))
                    {
                        done[c] = new List<string>();
                    }
                    done[c].Add(Clock(game) + " " + doing);
                }
            }
        }

        public void Print(bool wholeDay = true)
        {
            output.WriteLine(date + (wholeDay ? "" : " (until " + Clock(game) + ")"));
            foreach (Character c in Villagers(game))
            {
                Profession job = game.Professions.ContainsKey(c) ? game.Professions[c] : null;
                string items = string.Join(", ", c.Inventory.Where(kvp => kvp.Value > 0).Select(kvp => kvp.Value + " " + kvp.Key.BaseItem.Name));
                output.WriteLine($"  {c.FullName} ({(job != null ? job.name : "-")}): {string.Join("; ", done.ContainsKey(c) ? done[c] : new List<string>())}" + (items.Length > 0 ? $" [has {items}]" : ""));
            }
        }
    }

    // The village's working people (the ghost in limbo and the player are left out).
    static IEnumerable<Character> Villagers(GameData game)
    {
        return game.CurrentSimulation.Characters.Where(c => c != game.PlayerCharacter && game.Professions.ContainsKey(c));
    }

    static string Doing(Character c)
    {
        CurrentTask task = c.CurrentTask;
        if (task == null)
        {
            return "idle";
        }
        if (task.BaseTask == BaseTask.Move && task.Destination != null)
        {
            return "walks to " + task.Destination.Name;
        }
        return task.BaseTask.Name;
    }

    // The game's state that a save holds, in short: the time and weather, and each character's
    // task and place.
    static string Snapshot(GameData game)
    {
        return Clock(game) + " day " + Day(game) + " " + game.CurrentSimulation.Weather + "; "
            + string.Join("; ", game.CurrentSimulation.AllCharacters.Select(c => c.FullName + ": " + Doing(c) + " @ " + (c.Location?.First?.Name ?? "-")));
    }

    static int Day(GameData game)
    {
        return game.CurrentSimulation.CurrentTime.GetTotalDay();
    }

    static string Clock(GameData game)
    {
        int t = game.CurrentSimulation.CurrentTime.GetTimeOfDay();
        return $"{t / 3600:00}:{t / 60 % 60:00}";
    }

    static string Date(FarmTime time)
    {
        string[] seasons = { "spring", "summer", "fall", "winter" };
        return $"Year {time.GetYear()}, {seasons[time.GetMonth()]}, week {time.GetWeek() + 1}, {FarmTime._dayOfWeek[time.GetDay()]}";
    }

    static bool CreationOpen()
    {
        return GameData.Instance != null && GameData.Instance.CharacterCreationOverlay.gameObject.activeInHierarchy && !GameFade.Instance.FadeOut;
    }

    public static bool GameRunning()
    {
        GameData game = GameData.Instance;
        return game != null && game.CurrentSimulation != null && SceneManager.GetSceneByName(Scenes.FirstSection).isLoaded && !game.Fading && !GameFade.Instance.FadeOut;
    }

    static int RunUntil(Func<bool> done, int maxFrames, Action eachFrame = null)
    {
        int frames = 0;
        while (!done() && frames < maxFrames)
        {
            EngineLoop.RunFrame(FrameTime);
            frames++;
            eachFrame?.Invoke();
        }
        return frames;
    }

    static string LoadedScenes()
    {
        return string.Join(", ", Enumerable.Range(0, SceneManager.sceneCount).Select(i => SceneManager.GetSceneAt(i).name));
    }

    static string FirstGameFrame(Exception e)
    {
        string[] trace = (e.StackTrace ?? "").Split('\n');
        return (trace.FirstOrDefault(l => l.Contains("/src/")) ?? trace.FirstOrDefault() ?? "").Trim();
    }
}
