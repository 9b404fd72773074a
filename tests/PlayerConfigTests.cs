using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

// The player's settings and key bindings live in files under Application.persistentDataPath
// (Steam is not running, so the shared config.json and controls/controls.json are used).
[Collection("Engine")]
public class PlayerConfigTests : IDisposable
{
    private readonly string folder = Path.Combine(Path.GetTempPath(), "config-tests-" + Guid.NewGuid().ToString("N"));
    private readonly string oldFolder = Application.persistentDataPath;
    private readonly CultureInfo oldCulture = CultureInfo.CurrentCulture;
    private readonly FarmSceneManager manager;

    public PlayerConfigTests()
    {
        EngineLoop.Reset();
        Application.persistentDataPath = folder;
        manager = new GameObject("Persistant").AddComponent<FarmSceneManager>();
        manager.StaticFonts = new TMP_FontAsset[0];
        FarmSceneManager.Singleton = manager;
        StartProgram();
    }

    public void Dispose()
    {
        StartProgram();
        FarmSceneManager.Singleton = null;
        Application.persistentDataPath = oldFolder;
        // Loading the config sets the thread's culture from the locale.
        CultureInfo.CurrentCulture = oldCulture;
        CultureInfo.CurrentUICulture = oldCulture;
        if (Directory.Exists(folder))
        {
            Directory.Delete(folder, true);
        }
    }

    // A new run of the program has not read the config yet.
    private static void StartProgram()
    {
        typeof(FarmSceneManager).GetField("_cachedPlayerConfig", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
    }

    [Fact]
    public void ASettingChangedInOneRunIsReadBackInTheNextWithTheSameUser()
    {
        FarmSceneManager.LoadPlayerConfig();
        Guid user = FarmSceneManager.PlayerConfig.UserId;
        Assert.NotEqual(Guid.Empty, user);
        manager.SetMusicVolume(0.25f);
        FarmSceneManager.PlayerConfig.SoundEffectVolume = 0.75f;

        StartProgram();
        FarmSceneManager.LoadPlayerConfig();

        Assert.Equal(0.25f, FarmSceneManager.PlayerConfig.MusicVolume);
        Assert.Equal(0.5f, FarmSceneManager.PlayerConfig.SoundEffectVolume);
        Assert.Equal(user, FarmSceneManager.PlayerConfig.UserId);
    }

    [Fact]
    public void AnUnreadableConfigIsReplacedByDefaults()
    {
        Directory.CreateDirectory(folder);
        string file = Path.Combine(folder, "config.json");
        File.WriteAllText(file, "{ \"MusicVolume\": ");

        FarmSceneManager.LoadPlayerConfig();

        Assert.Equal(0.5f, FarmSceneManager.PlayerConfig.MusicVolume);
        PlayerConfig written = JsonConvert.DeserializeObject<PlayerConfig>(File.ReadAllText(file));
        Assert.Equal(FarmSceneManager.PlayerConfig.UserId, written.UserId);
        Assert.NotEqual(Guid.Empty, written.UserId);
    }

    [Fact]
    public void RebindingsSavedAreLoadedIntoTheNextRunsControls()
    {
        PlayerInput input = new GameObject("Input").AddComponent<PlayerInput>();
        input.actions.FindAction("Interact").AddBinding("<Keyboard>/e");
        FarmSceneManager.LoadKeyBindings(input);
        Assert.Equal("<Keyboard>/e", input.actions.FindAction("Interact").bindings[0].effectivePath);
        input.actions.FindAction("Interact").ApplyBindingOverride(0, "<Keyboard>/f");

        FarmSceneManager.SaveKeyBindings(input);
        PlayerInput next = new GameObject("Input").AddComponent<PlayerInput>();
        next.actions.FindAction("Interact").AddBinding("<Keyboard>/e");
        FarmSceneManager.LoadKeyBindings(next);

        Assert.Equal("<Keyboard>/f", next.actions.FindAction("Interact").bindings[0].effectivePath);
    }
}
