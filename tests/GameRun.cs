using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;

// A new game started the way the player starts one (Preroll, main menu, New Game), in a fresh
// player-data folder, with the frames run by the host's clock.
public sealed class GameRun : IDisposable
{
    public readonly List<Exception> Thrown = new List<Exception>();
    private readonly string playerData;
    // The player's config as the process's first start wrote it. The engine keeps the config it
    // read in a static, and reads it again only from a config file, so each later game is given
    // this file in its new folder: it starts as a first start does, and not with the options that
    // an earlier game chose.
    private static string firstStartConfig;

    private GameRun()
    {
        EngineLoop.Reset();
        // The engine clock starts again at zero for each game, while the time of the last speech
        // bubble is a static kept from an earlier game: left as it is, it would read as a bubble
        // just closed and the player's clicks would be ignored.
        SpeechBubble2.LastUpdate = float.NegativeInfinity;
        // The mouse is a static device too: each game starts with the pointer in a bare corner of
        // the screen, not over the box where an earlier game's click left it.
        UnityEngine.InputSystem.InputSystem.MovePointer(Vector2.zero);
        playerData = Path.Combine(Path.GetTempPath(), "game-run-" + Guid.NewGuid().ToString("N"));
        Application.persistentDataPath = playerData;
        if (firstStartConfig != null)
        {
            Directory.CreateDirectory(playerData);
            File.WriteAllText(Path.Combine(playerData, "config.json"), firstStartConfig);
        }
        EngineLoop.ExceptionThrown += OnException;
    }

    public GameData Game
    {
        get { return GameData.Instance; }
    }

    public MainMenu Menu { get; private set; }

    // The title menu, before any game is started.
    public static GameRun TitleMenu()
    {
        GameRun run = new GameRun();
        Scenes.RegisterStartChain();
        Scenes.CreatePreroll(1);
        run.RunUntil(() => SceneManager.GetSceneByName("MainMenu").isLoaded && MenuManager.Instance != null, 1000);
        run.Menu = UnityEngine.Object.FindObjectOfType<MainMenu>();
        firstStartConfig = firstStartConfig ?? File.ReadAllText(Path.Combine(run.playerData, "config.json"));
        return run;
    }

    // The new game's character creation opens; with the look it offers, the player is named
    // Robin Reed and walks on through London into the first section.
    public static GameRun NewGame()
    {
        GameRun run = CharacterCreation();
        Program.CreateCharacter(run.Game, "Robin", "Reed", run.RunUntil);
        return run;
    }

    public static GameRun CharacterCreation()
    {
        GameRun run = TitleMenu();
        Scenes.Press(run.Menu.ButtonListParent, "New Game");
        run.RunUntil(() => GameData.Instance != null && GameData.Instance.CharacterCreationOverlay.gameObject.activeInHierarchy && !GameFade.Instance.FadeOut, 1000);
        run.RunFrames(1);
        return run;
    }

    // The player quits and starts the program again: the engine starts afresh in the same
    // player-data folder, and the program comes to the title menu.
    public void StartAgain()
    {
        EngineLoop.Reset();
        SpeechBubble2.LastUpdate = float.NegativeInfinity;
        Scenes.RegisterStartChain();
        Scenes.CreatePreroll(1);
        RunUntil(() => SceneManager.GetSceneByName("MainMenu").isLoaded && MenuManager.Instance != null, 1000);
        Menu = UnityEngine.Object.FindObjectOfType<MainMenu>();
    }

    public void RunUntil(Func<bool> done, int maxFrames)
    {
        for (int frame = 0; frame < maxFrames && !done(); frame++)
        {
            EngineLoop.RunFrame(Program.FrameTime);
        }
    }

    // As above, in the form the host's steps take: the frames allowed are returned.
    public int RunUntil(Func<bool> done, int maxFrames, Action eachFrame)
    {
        RunUntil(done, maxFrames);
        return maxFrames;
    }

    public void RunFrames(int frames)
    {
        RunUntil(() => false, frames);
    }

    private void OnException(Exception e)
    {
        Thrown.Add(e);
    }

    public void Dispose()
    {
        EngineLoop.ExceptionThrown -= OnException;
        if (Directory.Exists(playerData))
        {
            Directory.Delete(playerData, true);
        }
    }
}
