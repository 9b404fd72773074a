/*
 * Keeps one scene-flow and settings manager alive and publishes it through Singleton when Start
 * runs. Start checks the loaded scenes for MainMenu, loads the menu additively when only one scene
 * is present, then loads the player config. Game and menu transitions unload scenes from the top
 * of the scene list until the scene named at index 1 of SceneNames is on top, then load the next
 * scene through Addressables. Player settings live in a static, lazily loaded JSON cache stored
 * per Steam user. Loading that cache also applies locale, culture, fallback fonts, vsync and a
 * one-time save-folder copy, then raises PlayerConfigChanged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.InputSystem;
using UnityEngine.Localization.Settings;
using UnityEngine.Rendering;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceProviders;
using UnityEngine.SceneManagement;
using UnityEngine.Serialization;
using Debug = UnityEngine.Debug;

public class FarmSceneManager : MonoBehaviour
{
    /// <summary>
    /// Assigned in Start. The static entry points such as NewGame, ContinueGame and LoadGame
    /// dereference it, so they must not run before Start.
    /// </summary>
    public static FarmSceneManager Singleton;
    /// <summary>
    /// Set by NewGame, ContinueGame or LoadGame just before SingletonNewGame loads the Game scene,
    /// marking either a new game or the save data to use.
    /// </summary>
    public SaveDescription SaveDescription;
    public bool IsMainMenu;

    public TextAsset NewGameSave;
    public TextAsset DemoGameSave;
    public bool DemoGame;
    public bool DemoMode;
    public bool BetaMode;

    public bool RecalculateSchedule;

    [FormerlySerializedAs("SwitchDemoMode")]
    public bool SteamDeckTest;

    /// <summary>
    /// Resolved once, so UpdateWater can set the shader global every frame by ID.
    /// </summary>
    private static readonly int CustomTimeID = Shader.PropertyToID("_CustomTime");

    public TMP_FontAsset[] StaticFonts;
    public TMP_FontAsset ChineseFont;
    public TMP_FontAsset KoreanFont;
    public TMP_FontAsset JapaneseFont;
    public TMP_FontAsset BackupFont;
    
    /// <summary>
    /// Only index 1 matters here: the transition loops unload scenes until the scene with that name
    /// is the last one loaded.
    /// </summary>
    public string[] SceneNames;
    
    public static event PropertyChangedEventHandler PlayerConfigChanged;

    /// <summary>
    /// The sender is Singleton. The default empty property name is the PropertyChanged convention
    /// for "everything may have changed".
    /// </summary>
    protected static void OnPlayerConfigChanged(string propertyName = "")
    {
        PlayerConfigChanged?.Invoke(Singleton, new PropertyChangedEventArgs(propertyName));
    }
    
    

    public static bool IsSteamDeck()
    {
        // The null check lets this be called before any manager has started.
        return SteamUtils.IsSteamInBigPictureMode() || (Singleton != null && Singleton.SteamDeckTest);
    }

    public static bool IsSmallScreen()
    {
        return IsSteamDeck();
    }

    void Start()
    {
        DebugManager.instance.enableRuntimeUI = false;
        if (Environment.GetCommandLineArgs().Any(args => args == "-recalculateSchedule"))
        {
            RecalculateSchedule = true;
        }
        // Check if we're in the main menu for any button presses
        IsMainMenu = false;
        // ORs over every loaded scene, so a MainMenu scene at any position counts.
        for (int i = 0; i < SceneManager.sceneCount; i++)
        {
            IsMainMenu |= (SceneManager.GetSceneAt(i).name == "MainMenu");
        }
        // Set before LoadPlayerConfig below, because the font update inside it reads Singleton's
        // font fields.
        Singleton = this;

        // Load the main menu for quick iteration
        if (SceneManager.sceneCount == 1)
        {
            // The coroutine runs asynchronously, so LoadPlayerConfig below runs before the menu
            // has finished loading.
            StartCoroutine(LoadMainMenu());
        }

        if (IsMainMenu)
        {
            // The menu is already present here, so the fade is cleared straight away.
            GameFade.Instance.FadeOut = false;
        }

        // Load the languages and update the player
        LoadPlayerConfig();
    }

    private static void SetLocale(UnityEngine.Localization.Locale newLocale)
    {
        LocalizationSettings.SelectedLocale = newLocale;
        // Keeps .NET number and date formatting in step with the Unity locale.
        UpdateThreadLanguage(newLocale);
    }

    private static void UpdateThreadLanguage(UnityEngine.Localization.Locale newLocale)
    {
        // Turns a locale code into a specific culture. Any unlisted code falls back to en-US; for
        // example "it" gives en-US.
        CultureInfo info = newLocale.Identifier.Code switch
        {
            "de" => new CultureInfo("de-DE"),
            "es" => new CultureInfo("es-ES"),
            "zh" => new CultureInfo("zh-CN"),
            "pt-BR" => new CultureInfo("pt-BR"),
            "ko" => new CultureInfo("ko-KR"),
            "ja" => new CultureInfo("ja-JP"),
            "fr-FR" => new CultureInfo("fr-FR"),
            "en-US" => new CultureInfo("en-US"),
            _ => new CultureInfo("en-US"),
        };
        // Both culture and UI culture are set, so formatting and resource lookups agree.
        System.Threading.Thread.CurrentThread.CurrentCulture = info;
        System.Threading.Thread.CurrentThread.CurrentUICulture = info;
    }

    public IEnumerator CloseAllAndLoadMainMenu()
    {
        if (GameFade.Instance)
        {
            GameFade.Instance.FadeOut = true;
            GameFade.Instance.OnFadeOut = null;
        }

        // Makes scene 0 active first, so the active scene is not one of those about to be
        // unloaded.
        SceneManager.SetActiveScene(SceneManager.GetSceneAt(0));
        // Pops the last loaded scene until SceneNames[1] is on top. For example, with scenes A, B,
        // C loaded and SceneNames[1] equal to B, only C is unloaded. A name missing from
        // SceneNames gives IndexOf -1, so that scene is always unloaded.
        while (Singleton.SceneNames.ToList().IndexOf(SceneManager.GetSceneAt(SceneManager.sceneCount-1).name) != 1)
        {
            
            yield return UnloadSceneAsync(SceneManager.GetSceneAt(SceneManager.sceneCount-1).name);
        }

        // Any time scale left by the game, such as 0, would otherwise carry into the menu.
        Time.timeScale = 1;
        GameData.Instance = null;
        yield return LoadMainMenu();
    }

    /// <summary>
    /// Holds the handles of scenes loaded through LoadSceneAsync, keyed by scene key.
    /// UnloadSceneAsync uses it to decide between Addressables and SceneManager unloading.
    /// </summary>
    Dictionary<string, AsyncOperationHandle<SceneInstance>> SceneHandles =
        new Dictionary<string, AsyncOperationHandle<SceneInstance>>();

    public IEnumerator LoadSceneAsync(string key, LoadSceneMode mode = LoadSceneMode.Single)
    {
        // The key "Game" becomes "Assets/Game.unity". There is no yield here, so the load starts
        // on call. The handle is returned as the enumerator that callers yield on. Loading the
        // same key again replaces the stored handle.
        AsyncOperationHandle<SceneInstance> handle = Addressables.LoadSceneAsync("Assets/" + key + ".unity", mode);
        SceneHandles[key] = handle;
        return handle;
    }

    public IEnumerator UnloadSceneAsync(string key)
    {
        // Scenes not loaded through LoadSceneAsync, such as those present at startup, are unloaded
        // by name through SceneManager. A tracked handle is removed before its unload begins.
        if (SceneHandles.ContainsKey(key))
        {
            AsyncOperationHandle<SceneInstance> sceneHandle = SceneHandles[key];
            SceneHandles.Remove(key);
            yield return Addressables.UnloadSceneAsync(sceneHandle);
        }
        else
        {
            yield return SceneManager.UnloadSceneAsync(key);
        }
    }

    public void SetMusicVolume(float volume)
    {
        // Each setter stores the value and immediately rewrites the whole config file. None of
        // them raises PlayerConfigChanged.
        PlayerConfig.MusicVolume = volume;
        SavePlayerConfig();
    }

    public void SetMasterVolume(float volume)
    {
        PlayerConfig.MasterVolume = volume;
        SavePlayerConfig();
    }

    public void SetSoundEffectVolume(float volume)
    {
        PlayerConfig.SoundEffectVolume = volume;
        SavePlayerConfig();
    }

    public void SetAmbientVolume(float volume)
    {
        PlayerConfig.AmbientVolume = volume;
        SavePlayerConfig();
    }

    public void SetVSyncCount(int limit)
    {
        // Vsync is the only setting here that is applied at once as well as stored.
        QualitySettings.vSyncCount = limit;
        PlayerConfig.VSyncCount = limit;
        SavePlayerConfig();
    }

    public void SetCaveBrightness(float brightness)
    {
        PlayerConfig.CaveBrightness = brightness;
        SavePlayerConfig();
    }

    public void SetSnowOption(SnowEffectsOptions value)
    {
        PlayerConfig.SnowEffects = value;
        SavePlayerConfig();
    }
    
    public void SetWaterOption(WaterQualityOptions value)
    {
        PlayerConfig.WaterQuality = value;
        SavePlayerConfig();
    }
    
    public void SetAntiAliasingOption(AntiAliasingMode value)
    {
        PlayerConfig.AntiAliasing = value;
        SavePlayerConfig();
    }

    public void SetAndSaveSwitchBoost(SwitchBoost value)
    {
    }

    public static void SetSwitchBoost(SwitchBoost value)
    {
    }

    public void SetLanguage(int language)
    {
        PlayerConfig.Language = language;
        // -1 is stored without changing the locale. Any other value indexes AvailableLocales, so
        // it must be in range. After the locale changes, the backer flag and fallback fonts are
        // updated for the new language.
        if(language != -1)
        {
            SetLocale(LocalizationSettings.AvailableLocales.Locales[language]);
            UpdateConfigBasedOnLanguage(_cachedPlayerConfig);
        }
        SavePlayerConfig();
    }

    private static string GetOldConfigPath()
    {
        // The legacy config path, which has no Steam ID in the file name.
        return Path.Combine(GetSavePath(), "config.json");
    }

    private static string GetConfigPath()
    {
        // Gives one file per Steam user, such as config<steamid>.json. Without Steam it falls back
        // to the legacy path.
        return SteamManager.Initialized 
            ? Path.Combine(GetSavePath(), $"config{SteamUser.GetSteamID()}.json")
            : GetOldConfigPath();
    }

    /// <summary>
    /// Reads the per-user file first, or else migrates the legacy file. If neither loads, including
    /// when an exception is logged, it builds defaults. It then applies locale, vsync, user ID and
    /// the save-folder copy, and notifies listeners.
    /// </summary>
    internal static void LoadPlayerConfig()
    {
        string path = GetConfigPath();
        JsonSerializer serializer = new JsonSerializer();
        try
        {
            if (File.Exists(path))
            {
                using (StreamReader sr = new StreamReader(path))
                using (JsonTextReader reader = new JsonTextReader(sr))
                {
                    _cachedPlayerConfig = serializer.Deserialize<PlayerConfig>(reader);
                }
            }
            else
            {
                string oldPath = GetOldConfigPath();
                if (File.Exists(oldPath))
                {
                    using (StreamReader sr = new StreamReader(oldPath))
                    using (JsonTextReader reader = new JsonTextReader(sr))
                    {
                        _cachedPlayerConfig = serializer.Deserialize<PlayerConfig>(reader);
                        // The cache is already set at this point, so saving does not recurse into
                        // loading. Saving writes the legacy contents under the per-user path; the
                        // old file is left in place.
                        SavePlayerConfig();
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // Only the stack trace is logged. The cache stays null, so the defaults branch below
            // runs.
            Debug.LogError("Could not load config: " + ex.StackTrace);
        }

        if (_cachedPlayerConfig == null)
        {
            _cachedPlayerConfig = new PlayerConfig();
            // The thread culture is set first so the clock check reads it. For example, de-DE's
            // short time pattern "HH:mm" contains H and gives a 24-hour clock, while en-US's "h:mm
            // tt" gives 12-hour.
            UpdateThreadLanguage(LocalizationSettings.SelectedLocale);
            _cachedPlayerConfig.Clock24 = CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern.Contains("H");
            SavePlayerConfig();
            UpdateConfigBasedOnLanguage(_cachedPlayerConfig);
        }
        else
        {
            // An index of -1, or one past the end of the list (for example 9 when there are 8
            // locales), keeps Unity's current locale and only syncs the thread culture.
            if(PlayerConfig.Language == -1 || PlayerConfig.Language >= LocalizationSettings.AvailableLocales.Locales.Count)
            {
                UpdateThreadLanguage(LocalizationSettings.SelectedLocale);
            }
            else
            {
                SetLocale(LocalizationSettings.AvailableLocales.Locales[PlayerConfig.Language]);
            }
            // The saved backer choice stands, as the player may have turned it back on.
            var backerContent = _cachedPlayerConfig.BackerContent;
            UpdateConfigBasedOnLanguage(_cachedPlayerConfig);
            // Only the config's flag is restored. A live GameData.Instance may still have had its
            // BackerContent cleared by the call above.
            _cachedPlayerConfig.BackerContent = backerContent;
        }

        QualitySettings.vSyncCount = _cachedPlayerConfig != null ? _cachedPlayerConfig.VSyncCount : 1;
        
        // Generated once and persisted, so later loads keep the same ID.
        if (_cachedPlayerConfig.UserId == Guid.Empty)
        {
            _cachedPlayerConfig.UserId = Guid.NewGuid();
            SavePlayerConfig();
        }

        try
        {
            string oldDirectory = GameData.GetOldSaveSubdirectory();
            string directory = GameData.GetSaveSubdirectory();
            // Runs once. FilesTransferred is saved before copying, so the copy is not retried even
            // if it throws partway. The copy takes top-level files only; subfolders are not
            // copied.
            if (directory != oldDirectory && Directory.Exists(oldDirectory) && !PlayerConfig.FilesTransferred)
            {
                PlayerConfig.FilesTransferred = true;
                SavePlayerConfig();
                Directory.CreateDirectory(directory);
                foreach (string file in Directory.GetFiles(oldDirectory))
                {
                    string filename = Path.GetFileName(file);
                    File.Copy(file, Path.Combine(directory, filename));
                }
            }
        }
        catch (Exception ex)
        {
            Debug.LogError("Could not transfer old files: " + ex.StackTrace);
        }

        // Raised once per load, with an empty property name.
        OnPlayerConfigChanged();
    }

    /// <summary>
    /// For zh, ko and ja it turns backer content off in the config and in any live game data. It
    /// then orders the CJK fallback fonts so the selected language's font is tried first, with
    /// BackupFont last; all other locales get the zh order. If Singleton is not yet set, the scene
    /// is searched instead, which allows calls before Start.
    /// </summary>
    private static void UpdateConfigBasedOnLanguage(PlayerConfig config)
    {
        switch (LocalizationSettings.SelectedLocale.Identifier.Code)
        {
            case "zh":
            case "ko":
            case "ja":
                config.BackerContent = false;
                if (GameData.Instance)
                {
                    GameData.Instance.BackerContent = false;
                }
                break;
            default:
                break;
        }


        FarmSceneManager instance = FarmSceneManager.Singleton;
        if (FarmSceneManager.Singleton == null)
        {
            instance = FindObjectOfType<FarmSceneManager>();
        }
        
        switch (LocalizationSettings.SelectedLocale.Identifier.Code)
        {
            case "zh":
                UpdateFallbackFonts(new List<TMP_FontAsset>
                {
                    instance.ChineseFont,
                    instance.KoreanFont,
                    instance.JapaneseFont,
                    instance.BackupFont
                });
                break;
            case "ko":
                UpdateFallbackFonts(new List<TMP_FontAsset>
                {
                    instance.KoreanFont,
                    instance.JapaneseFont,
                    instance.ChineseFont,
                    instance.BackupFont
                });
                break;
            case "ja":
                UpdateFallbackFonts(new List<TMP_FontAsset>
                {
                    instance.JapaneseFont,
                    instance.KoreanFont,
                    instance.ChineseFont,
                    instance.BackupFont
                });
                break;
            default:
                UpdateFallbackFonts(new List<TMP_FontAsset>
                {
                    instance.ChineseFont,
                    instance.KoreanFont,
                    instance.JapaneseFont,
                    instance.BackupFont
                });
                break;
        }
    }

    /// <summary>
    /// Assigns the same list as the fallback table of every font in StaticFonts. Because these are
    /// font assets, all text using them is affected.
    /// </summary>
    private static void UpdateFallbackFonts(List<TMP_FontAsset> newFallback)
    {
        FarmSceneManager instance = FarmSceneManager.Singleton;
        if (FarmSceneManager.Singleton == null)
        {
            instance = FindObjectOfType<FarmSceneManager>();
        }
        
        foreach (TMP_FontAsset staticFont in instance.StaticFonts)
        {
            staticFont.fallbackFontAssetTable = newFallback;
        }
    }

    /// <summary>
    /// Truncates and rewrites the file. It reads through the PlayerConfig getter, so calling it
    /// before a load triggers one. There is no try block, so IO errors reach the caller.
    /// </summary>
    internal static void SavePlayerConfig()
    {
        Directory.CreateDirectory(GetSavePath());
        JsonSerializer serializer = new JsonSerializer();
        using (FileStream fs = new FileStream(GetConfigPath(), FileMode.Create))
        using (StreamWriter sr = new StreamWriter(fs))
        using (JsonTextWriter writer = new JsonTextWriter(sr))
        {
            serializer.Serialize(writer, PlayerConfig);
        }
    }

    internal static void DelayedSavePlayerConfig()
    {
    }

    private static PlayerConfig _cachedPlayerConfig;

    /// <summary>
    /// Lazy access: the first read loads from disk, or builds defaults.
    /// </summary>
    public static PlayerConfig PlayerConfig
    {
        get
        {
            if (_cachedPlayerConfig == null)
            {
                LoadPlayerConfig();
            }

            return _cachedPlayerConfig;
        }
    }
    
    void Update()
    {
        UpdateWater();
    }

    private void UpdateWater()
    {
        // Uses unscaled time, so shaders reading _CustomTime keep animating while Time.timeScale
        // is 0.
        Shader.SetGlobalFloat(CustomTimeID, Time.unscaledTime);
    }

    public static void NewGame()
    {
        // IsDressUp follows DemoGame. There is no save data, because IsNew is true.
        Singleton.SaveDescription = new SaveDescription
        {
            IsNew = true,
            SaveData = null,
            IsDressUp = Singleton.DemoGame,
        };
        Singleton.StartCoroutine(Singleton.SingletonNewGame());
    }
    
    public static void ContinueGame()
    {
        string[] files = GameData.FindSavedGames();
        // Loads the first path FindSavedGames returns. With no saves, nothing happens.
        if(files.Length != 0)
        {
            Singleton.SaveDescription = new SaveDescription
            {
                IsNew = false,
                SaveData = GameData.Load(files[0]),
            };
            Singleton.StartCoroutine(Singleton.SingletonNewGame());
        }
    }

    public IEnumerator LoadMainMenu()
    {
        IsMainMenu = true;

        Scene menuScene = SceneManager.GetSceneByName("MainMenu");
        if (menuScene.isLoaded)
        {
            // Yielding a plain value only waits one frame.
            yield return 1;
        }
        else
        {
            yield return LoadSceneAsync("MainMenu", LoadSceneMode.Additive);
            // Assumes the newly loaded menu is the last scene in the list.
            menuScene = SceneManager.GetSceneAt(SceneManager.sceneCount - 1);

            if (GameFade.Instance)
            {
                GameFade.Instance.FadeOut = false;
                GameFade.Instance.OnFadeOut = null;
            }
        }

        Time.timeScale = 1;
        SceneManager.SetActiveScene(menuScene);
    }

    /// <summary>
    /// The same unload loop as CloseAllAndLoadMainMenu, but without changing the active scene
    /// first. SaveDescription must already be set, because GameData.Instance is cleared before Game
    /// loads.
    /// </summary>
    private IEnumerator SingletonNewGame()
    {
        while (Singleton.SceneNames.ToList().IndexOf(SceneManager.GetSceneAt(SceneManager.sceneCount-1).name) != 1)
        {
            yield return UnloadSceneAsync(SceneManager.GetSceneAt(SceneManager.sceneCount-1).name);
        }

        Time.timeScale = 1;
        GameData.Instance = null;
        
        yield return LoadSceneAsync("Game", LoadSceneMode.Additive);
        // Makes the newly loaded Game scene, assumed to be last, the active scene.
        SceneManager.SetActiveScene(SceneManager.GetSceneAt(SceneManager.sceneCount - 1));
        IsMainMenu = false;
    }

    internal static void LoadGame(SaveSelect saveSelect)
    {
        // The save name is taken from the selector's label text.
        LoadGame(saveSelect.Text.text);
    }

    internal static void LoadGame(string save)
    {
        Singleton.SaveDescription = new SaveDescription
        {
            IsNew = false,
            SaveData = GameData.Load(save),
        };
        Singleton.StartCoroutine(Singleton.SingletonNewGame());
    }

    public void QuitToMainMenu()
    {
        StartCoroutine(QuitToMainMenuInner());
    }

    /// <summary>
    /// Unloads game data before popping scenes. LoadMainMenu is started as a separate coroutine, so
    /// this one ends before the menu has loaded. GameData.Instance itself is not cleared here.
    /// </summary>
    public IEnumerator QuitToMainMenuInner()
    {
        if (GameData.Instance != null)
        {
            GameData.Instance.Unload();
        }

        while (Singleton.SceneNames.ToList().IndexOf(SceneManager.GetSceneAt(SceneManager.sceneCount-1).name) != 1)
        {
            yield return UnloadSceneAsync(SceneManager.GetSceneAt(SceneManager.sceneCount-1).name);
        }

        StartCoroutine(LoadMainMenu());
    }

    public static string GetSavePath()
    {
        return Application.persistentDataPath;
    }

    public static AsyncOperationHandle<T> LoadResourceImmediate<T>(string resourcePath)
    {
        return LoadAddressableImmediate<T>("Assets/ResourcesMoved/" + resourcePath);
    }

    public static AsyncOperationHandle<T> LoadAddressableImmediate<T>(string assetPath)
    {
        // A "path>name" key becomes the Addressables sub-object key "path[name]"; for example
        // "A.png>Icon" becomes "A.png[Icon]". Both branches block until loading finishes. The
        // handle is returned, not released.
        if(assetPath.Contains(">"))
        {
            int splitPos = assetPath.IndexOf(">");
            string bundlePath = assetPath.Substring(0, splitPos);
            string objectName = assetPath.Substring(splitPos + 1);
            AsyncOperationHandle<T> handle3 = Addressables.LoadAssetAsync<T>(bundlePath + "["+ objectName +"]");
            handle3.WaitForCompletion();
            return handle3;
        }
        AsyncOperationHandle<T> handle = Addressables.LoadAssetAsync<T>(assetPath);
        handle.WaitForCompletion();
        return handle;
    }
    
    internal static string GetKeyBindingsPath()
    {
        // Stored per Steam user inside a controls/ subfolder of the save path.
        return SteamManager.Initialized
            ? Path.Combine(GetSavePath(), "controls/", $"controls{SteamUser.GetSteamID()}.json")
            : System.IO.Path.Combine(GetSavePath(), "controls/", "controls.json");
    }

    internal static void LoadKeyBindings(PlayerInput playerInput)
    {
        string path = GetKeyBindingsPath();
        JsonSerializer serializer = new JsonSerializer();
        try
        {
            if(File.Exists(path))
            {
                using(StreamReader sr = new StreamReader(path))
                {
                    // Applies the saved binding overrides to the given input's actions. Errors are
                    // logged and the current bindings are left as they are.
                    playerInput.actions.LoadBindingOverridesFromJson(sr.ReadToEnd());
                }
            }
        }
        catch(Exception ex)
        {
            Debug.LogError("Could not load config: " + ex.StackTrace);
        }
    }

    internal static void SaveKeyBindings(PlayerInput playerInput)
    {
        string path = GetKeyBindingsPath();
        JsonSerializer serializer = new JsonSerializer();
        try
        {
            // Creates the controls/ subfolder when it is missing.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using(FileStream fs = new FileStream(path, FileMode.Create))
            using(StreamWriter sr = new StreamWriter(fs))
            {
                sr.Write(playerInput.actions.SaveBindingOverridesAsJson());
            }
        }
        catch(Exception ex)
        {
            Debug.LogError("Could not load config: " + ex.StackTrace);
        }
    }

    internal static void DelayedSaveKeyBindings()
    {
    }
}
