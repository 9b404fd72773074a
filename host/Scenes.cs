// What the host places in each scene: the game's own components the code needs from that scene,
// with the fields it reads, as Unity would load them from the build's scene files.
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.Localization;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static partial class Scenes
{
    // The build's first scene: Preroll with its splash screens (blank placeholder images).
    public static Preroll CreatePreroll(int screens)
    {
        GameObject root = new GameObject("Preroll");
        PrerollInfo[] infos = new PrerollInfo[screens];
        for (int i = 0; i < screens; i++)
        {
            GameObject screen = new GameObject("Screen" + i);
            screen.transform.SetParent(root.transform);
            screen.SetActive(false);
            infos[i] = new PrerollInfo
            {
                FadeInTime = 0.5f,
                BetweenFadeTime = 1f,
                FadeOutTime = 0.5f,
                Image = screen.AddComponent<Image>(),
                TurnOn = screen,
                FadeOutColor = new Color(1f, 1f, 1f, 0f),
                FadeInColor = Color.white,
            };
        }
        foreach (PrerollInfo info in infos)
            info.Image.color = info.FadeOutColor;
        // Unity deserializes the scene's fields before Start runs: the component is added to an
        // inactive object, filled in, then activated.
        root.SetActive(false);
        Preroll preroll = root.AddComponent<Preroll>();
        preroll.Infos = infos;
        root.SetActive(true);
        return preroll;
    }

    // Registers what the start chain's scenes hold: "Persistant", "MainMenu" and "Game" (which
    // registers the game's sections).
    public static void RegisterStartChain()
    {
        SceneManager.SceneBuilders["Persistant"] = scene => BuildPersistant();
        SceneManager.SceneBuilders["MainMenu"] = scene => BuildMainMenu();
        SceneManager.SceneBuilders["Game"] = scene => BuildGame();
    }

    // The scene that stays loaded: scene manager, fade, input, menus, sound and string tables.
    public static void BuildPersistant()
    {
        // The fade starts before the scene manager, which uses it in its own Start.
        SceneObjects.Make<GameFade>("GameFade", null, fade =>
        {
            fade.FadeOverlay = SceneObjects.Make<Image>("FadeOverlay", fade.transform);
            fade.FadeTime = 1f;
        });
        SceneObjects.Make<FarmSceneManager>("FarmSceneManager", null, manager =>
        {
            manager.NewGameSave = Addressables.LoadAssetAsync<TextAsset>("Assets/Saves/NewGame.json").WaitForCompletion();
            manager.DemoGameSave = manager.NewGameSave;
            // SingletonNewGame unloads scenes until the top one is SceneNames[1].
            manager.SceneNames = new[] { "Preroll", "Persistant", "MainMenu", "Game" };
            manager.ChineseFont = ScriptableObject.CreateInstance<TMP_FontAsset>();
            manager.KoreanFont = ScriptableObject.CreateInstance<TMP_FontAsset>();
            manager.JapaneseFont = ScriptableObject.CreateInstance<TMP_FontAsset>();
            manager.BackupFont = ScriptableObject.CreateInstance<TMP_FontAsset>();
        });
        GameObject input = new GameObject("GameInputManager");
        input.SetActive(false);
        PlayerInput playerInput = SceneObjects.Add<PlayerInput>(input);
        SceneObjects.Add<GameInputManager>(input, manager => manager.PlayerInput = playerInput);
        LoadControls(playerInput);
        input.SetActive(true);
        // The event system, whose UI input module takes its submit and cancel from the same actions.
        SceneObjects.Make<EventSystem>("EventSystem", null, system => SceneObjects.Add<UnityEngine.InputSystem.UI.InputSystemUIInputModule>(system.gameObject, module => module.actionsAsset = playerInput.actions));
        SceneObjects.Make<MenuManager>("MenuManager");
        SceneObjects.Make<SoundEffectManager>("SoundEffectManager", null, sound =>
        {
            sound.LocationSoundEffectInfos = SceneObjects.Asset<LocationSoundEffectInfos>("Assets/Sound/LocationSoundEffectInfos.json");
            sound.FreeSoundEffectInfos = SceneObjects.Asset<FreeSoundEffectInfos>("Assets/Sound/FreeSoundEffectInfos.json");
            sound.Listener = new GameObject("Listener").transform;
            sound.Listener.SetParent(sound.transform);
            // The followed ghost's ambience, heard where the ghost is while it leads the player.
            sound.GhostAmbience = new GameObject("GhostAmbience").transform;
            sound.GhostAmbience.SetParent(sound.transform);
            sound.GhostAmbience.gameObject.SetActive(false);
        });
        SceneObjects.Make<MusicManager>("MusicManager");
        // A level's bus volume is ten to the power of its curve (from -1 at 0 to 0 at 1), as the
        // music and effects buses take theirs.
        SceneObjects.Make<AmbientManager>("AmbientManager", null, ambient => ambient.VolumeCurve = AnimationCurve.Linear(0f, -1f, 1f, 0f));
        SceneObjects.Make<StringTables>("StringTables", null, tables =>
        {
            foreach (System.Reflection.FieldInfo field in typeof(StringTables).GetFields())
            {
                if (field.FieldType == typeof(LocalizedStringTable))
                {
                    field.SetValue(tables, new LocalizedStringTable(field.Name));
                }
            }
        });
    }

    // The title screen: the main menu with its buttons and save lists, on the scene's canvas (drawn
    // over the screen, its centre at the screen's).
    public static MainMenu BuildMainMenu()
    {
        sceneScreens.Clear();
        sceneScreensByName.Clear();
        MainMenu menu = Whole(BuildMenu(null, false));
        Canvas canvas = SceneObjects.Make<Canvas>("Canvas", null, c => c.gameObject.AddComponent<RectTransform>().position = new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0f));
        menu.transform.SetParent(canvas.transform, false);
        menu.gameObject.SetActive(true);
        return menu;
    }

    // The main menu as both the title screen and the game's pause menu hold it. Each button's
    // onClick calls the menu's handler, as the scene wires it.
    public static MainMenu BuildMenu(Transform parent, bool active)
    {
        GameObject root = new GameObject("MainMenu");
        root.SetActive(false);
        if (parent != null)
        {
            root.transform.SetParent(parent);
        }
        MainMenu menu = SceneObjects.Add<MainMenu>(root);
        menu.SelectableMenu = SceneObjects.Add<SelectableMenu>(root);
        menu.ButtonListParent = new GameObject("Buttons").transform;
        menu.ButtonListParent.SetParent(root.transform);
        menu.ContinueButton = MakeButton("Continue", menu.ButtonListParent, menu.ActualContinueClick);
        MakeButton("New Game", menu.ButtonListParent, menu.ContinueClick);
        menu.SaveButton = MakeButton("Save", menu.ButtonListParent, menu.SaveClick);
        MakeButton("Load", menu.ButtonListParent, menu.LoadClick);
        menu.QuitButton = MakeButton("Quit", menu.ButtonListParent, menu.OnQuitClick);
        menu.SaveSavesList = MakeSavesList("SaveWindow", root.transform, menu, true);
        menu.SaveWindow = menu.SaveSavesList.transform.parent.gameObject;
        menu.LoadSaveList = MakeSavesList("LoadWindow", root.transform, menu, false);
        menu.LoadWindow = menu.LoadSaveList.transform.parent.gameObject;
        root.SetActive(active);
        return menu;
    }

    // Presses a button as the player's click does: its onClick runs the listeners the scene wired.
    public static void Press(Transform parent, string name)
    {
        foreach (Transform child in parent)
        {
            if (child.gameObject.name == name)
            {
                child.GetComponent<Button>().onClick.Invoke();
                return;
            }
        }
        throw new System.InvalidOperationException("No button " + name + " in " + parent.gameObject.name);
    }

    public static Button MakeButton(string name, Transform parent, UnityEngine.Events.UnityAction onClick)
    {
        return SceneObjects.Make<Button>(name, parent, button =>
        {
            SceneObjects.Make<TextMeshProUGUI>("Text", button.transform, text => text.text = name);
            button.onClick.AddListener(onClick);
        });
    }

    // A save or load window: the list of saves (rows made from ItemPrefab), the content of its
    // scroll view, the name field of the save window, and its Save (or Load) and Delete buttons.
    private static SavesList MakeSavesList(string name, Transform parent, MainMenu menu, bool save)
    {
        GameObject window = new GameObject(name);
        window.SetActive(false);
        window.transform.SetParent(parent);
        GameObject content = new GameObject("Content");
        content.SetActive(false);
        content.transform.SetParent(window.transform);
        content.AddComponent<RectTransform>();
        SavesList list = SceneObjects.Add<SavesList>(content);
        list.MainMenu = menu;
        list.IsSaveGameMenu = save;
        list.SelectableMenu = SceneObjects.Add<SelectableMenu>(content);
        Lays(list, -600f, 300f);
        list.ScrollRect = SceneObjects.Make<ScrollRect>("Scroll", window.transform);
        list.ScrollRect.viewport = SceneObjects.Make<RectTransform>("Viewport", list.ScrollRect.transform);
        list.ScrollRect.content = content.GetComponent<RectTransform>();
        list.SaveButton = MakeButton(save ? "Save" : "Load", window.transform, save ? list.OnSaveClicked : list.OnLoadClicked);
        list.DeleteButton = MakeButton("Delete", window.transform, list.OnDeleteClicked);
        // The window's buttons lie side by side below its list.
        list.SaveButton.transform.localPosition = new Vector3(-70f, -110f, 0f);
        list.DeleteButton.transform.localPosition = new Vector3(70f, -110f, 0f);
        if (save)
        {
            // The name field above the list, its backplate taking the pointer.
            list.NewSaveName = SceneObjects.Make<TMP_InputField2>("SaveName", window.transform, field => field.image = SceneObjects.Add<Image>(field.gameObject));
            list.NewSaveName.transform.localPosition = new Vector3(-600f, 400f, 0f);
        }
        list.ItemPrefab = MakeSaveRowPrefab();
        content.SetActive(true);
        return list;
    }

    private static void Trigger(EventTrigger trigger, EventTriggerType id, Component target, string method)
    {
        EventTrigger.Entry entry = new EventTrigger.Entry { eventID = id };
        entry.callback.AddPersistentListener(target, target.GetType().GetMethod(method));
        trigger.triggers.Add(entry);
    }

    // One row of a saves list: a selectable backplate with the save's name.
    private static GameObject MakeSaveRowPrefab()
    {
        GameObject row = new GameObject("SaveSelect");
        row.SetActive(false);
        row.AddComponent<RectTransform>();
        SceneObjects.Add<Image>(row);
        SceneObjects.Add<Selectable>(row);
        SaveSelect select = SceneObjects.Add<SaveSelect>(row);
        select.Text = SceneObjects.Make<TextMeshProUGUI>("Text", row.transform);
        // The row's trigger hands a click, a selection, the submit and the cancel to the row.
        EventTrigger trigger = SceneObjects.Add<EventTrigger>(row);
        Trigger(trigger, EventTriggerType.PointerClick, select, nameof(SaveSelect.OnClick));
        Trigger(trigger, EventTriggerType.Select, select, nameof(SaveSelect.OnSelect));
        Trigger(trigger, EventTriggerType.Submit, select, nameof(SaveSelect.OnSubmit));
        Trigger(trigger, EventTriggerType.Cancel, select, nameof(SaveSelect.OnCanel));
        EngineLoop.MakeAsset(row);
        row.SetActive(true);
        return row;
    }
}
