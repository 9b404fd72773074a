// The "Game" scene as the host places it: the Game, GameData and ConfigData components on one
// object (with the scene's spawn tables), the player, the game's screens, the item's menu, the
// speech bubble prefab and the HUD's item-gained list; and the section scenes the game loads,
// with the camera.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ScriptableObjects;
using SocialSimulator.Data;
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.AI;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

public static partial class Scenes
{
    // The section where a new game starts (Game.InitialSceneName): character creation in the
    // intro's tailor shop; and the first section of the village, where the intro leads.
    public const string IntroSection = "Intro_England_TailorShop";
    public const string FirstSection = "Section_00";

    public static GameData BuildGame()
    {
        JObject scene = JObject.Parse(Addressables.LoadAssetAsync<TextAsset>("Assets/Scenes/Game.json").WaitForCompletion().text);

        GameObject ui = new GameObject("UI");
        GameObject root = new GameObject("Game");
        root.SetActive(false);
        SceneObjects.Add<Game>(root, g => g.InitialSceneName = IntroSection);
        ConfigData config = SceneObjects.Add<ConfigData>(root, c => FillConfig(c, (JObject)scene["ConfigData"]));
        SpawnData spawnData = SceneObjects.Add<SpawnData>(root);
        SpawnIds spawnIds = SceneObjects.Add<SpawnIds>(root, ids => ids.Infos = scene["SpawnIds"].ToObject<SpawnerInfo[]>());
        // The entities that the interiors' template scenes hold (the barns' feeders).
        SceneObjects.Add<AllSceneEntities>(root, all => all.Entities = scene["AllSceneEntities"].ToObject<EntityInfo[]>());
        // Runs each world object's update (its setup once the scene has loaded).
        SceneObjects.Add<InteractableUpdater>(root);
        GameData data = SceneObjects.Add<GameData>(root, d =>
        {
            d.ConfigData = config;
            d.SpawnData = spawnData;
            d.SpawnIds = spawnIds;
            d.PlotOffset = (float)scene["PlotOffset"];
            // The bag's size: its five rows of ten boxes, as the save's slots are.
            d.BaseInventorySpace = (int)scene["BaseInventorySpace"];
            d.MainMenu = BuildMenu(ui.transform, false);
            d.NPCPrefab = Prefab(VillagerRig());
            d.InteractablePrefab = Prefab(InteractableObject("Interactable"));
            d.InteractablePrefabWithCrop = Prefab(InteractableObject("InteractableWithCrop"));
            d.SpeechBubblePrefab = Prefab(SpeechBubbleObject());
            // How near the player walks to a villager before their speech bubble opens.
            d.SpeechStartMaxDistance = 2f;
            FillReferences(d, ui.transform, true);
            // The canvas is drawn by the UI camera ("Screen Space - Camera"): the camera faces its
            // plane from the distance at which a unit of the canvas is a pixel, centred on it.
            d.UICamera.transform.position = new Vector3(0f, 0f, -Screen.height * 0.5f / (float)Math.Tan(d.UICamera.fieldOfView * 0.5f * Mathf.Deg2Rad));
            d.UICanvas.worldCamera = d.UICamera;
            // The letterbox bars that a section change resets.
            FillReferences(d.Letterbox, d.Letterbox.transform, true);
            ShowItemDrops(d.ItemDropOverlay);
            BuildScreens(d);
            BuildHotbar(d.Hotbar);
            BuildFarmParts(d);
            BuildHud(d);
            View<ContextMenu>("ContextMenu", ui.transform);
            BuildMarkers(d);
            // The sprite table is scene data that starts with the scene, not a screen.
            d.SpriteReferences.gameObject.SetActive(true);
        });

        // Each section that the scene infos name is a scene the game can load.
        foreach (SceneInfo info in config.SceneInfos.All)
        {
            string section = info.Scene;
            SceneManager.SceneBuilders[section] = s => BuildSection(section);
        }

        BuildPlayer();
        root.SetActive(true);
        return data;
    }

    // A prefab made from an inactive object: outside the scene, active when instantiated.
    private static GameObject Prefab(GameObject gameObject)
    {
        EngineLoop.MakeAsset(gameObject);
        gameObject.SetActive(true);
        return gameObject;
    }

    // What the game spawns for each world entity: the clickable object with its entity data and
    // the box the mouse's ray hits, a piece of furniture's within its tile (a tile is two units).
    private static GameObject InteractableObject(string name)
    {
        GameObject gameObject = new GameObject(name);
        gameObject.SetActive(false);
        SceneObjects.Add<InteractableData>(gameObject);
        SceneObjects.Add<Interactable>(gameObject);
        SceneObjects.Add<BoxCollider>(gameObject, box => box.size = new Vector3(1.5f, 1f, 1.5f));
        return gameObject;
    }

    // The speech bubble the game opens over a villager the player talks to: name and text, the
    // list its choice buttons go in (made from the button prefabs), the Close and Continue
    // buttons, and the menu that selects among them.
    private static GameObject SpeechBubbleObject()
    {
        GameObject root = new GameObject("SpeechBubble");
        root.SetActive(false);
        SceneObjects.Add<SpeechBubble2>(root, bubble =>
        {
            bubble.NameText = SceneObjects.Make<TextMeshProUGUI>("Name", root.transform);
            bubble.DialogText = SceneObjects.Make<TextMeshProUGUI>("Text", root.transform);
            bubble.ButtonList = SceneObjects.Make<RectTransform>("Buttons", root.transform);
            // Its choices in a column left of its text.
            Lays(bubble.ButtonList, -150f, 0f);
            bubble.VerticalLayoutGroup = bubble.ButtonList.GetComponent<UnityEngine.UI.VerticalLayoutGroup>();
            bubble.ButtonBackplate = new GameObject("ButtonBackplate");
            bubble.ButtonBackplate.transform.SetParent(root.transform);
            bubble.CloseButton = MakeButton("Close", bubble.ButtonList, () => { });
            bubble.DialogContinueButton = MakeButton("Continue", root.transform, () => { });
            // Continue right of its text, clear of the dialog area over the text.
            bubble.DialogContinueButton.transform.localPosition = new Vector3(BoxSize, 0f, 0f);
            bubble.DialogButton = Prefab(MakeButton("DialogButton", null, () => { }).gameObject);
            bubble.EventButton = Prefab(MakeButton("EventButton", null, () => { }).gameObject);
            bubble.TreatButton = Prefab(MakeButton("TreatButton", null, () => { }).gameObject);
            bubble.Menu = SceneObjects.Make<SelectableMenu>("Menu", root.transform);
            bubble.DialogSelectable = MakeButton("DialogArea", root.transform, () => { });
            bubble.Triangle = SceneObjects.Make<RectTransform>("Triangle", root.transform);
            bubble.Backplate = SceneObjects.Make<RectTransform>("Backplate", root.transform);
        });
        return root;
    }

    // The HUD's "item gained" list, which the game keeps open over play: a row (made from the
    // row prefab) for each item gained, at most four, each shown for three seconds. The list
    // moves aside while the fishing day's panel is shown.
    private static void ShowItemDrops(ItemDropOverlay drops)
    {
        FillReferences(drops, drops.transform, true);
        GameObject row = new GameObject("ItemDropRow");
        row.SetActive(false);
        row.AddComponent<RectTransform>();
        FillReferences(SceneObjects.Add<ItemDropBox>(row), row.transform, true);
        drops.ItemPrefab = Prefab(row);
        drops.Max = 4;
        drops.PopupLife = 3f;
        drops.FishingDayUI.ToActivate = new GameObject("FishingDayPanel");
        drops.FishingDayUI.ToActivate.SetActive(false);
        drops.gameObject.SetActive(true);
    }

    // The spot the sections' cameras keep to: above the player.
    private static Transform cameraLocation;

    // The player's object, found by name ("Player") and by its PlayerScript: a character rig
    // that the player controls, with the spot of the camera that follows it.
    private static void BuildPlayer()
    {
        GameObject player = BuildCharacterRig("Player");
        // Its hit box lies on the Ignore Raycast layer: the mouse's ray passes through the player
        // to what they stand on.
        player.GetComponent<WalkingScript>().Collider.gameObject.layer = 2;
        cameraLocation = new GameObject("CameraLocation").transform;
        cameraLocation.SetParent(player.transform);
        cameraLocation.localPosition = new Vector3(0f, 20f, 0f);
        SceneObjects.Add<PlayerScript>(player, p =>
        {
            p._playerTrans = player.transform;
            p.FrontWalk = player.GetComponent<WalkingScript>().FrontWalk;
            p.BackWalk = player.GetComponent<WalkingScript>().BackWalk;
        });
        player.SetActive(true);
    }

    // A character as the game's character prefab holds it (inactive until placed): a nav agent and
    // walking script on the root, its hit box, front and back walk views with their scales and
    // animators (the characters' controller: the clip each task plays, with its events, in
    // data/Assets/Animation/Character.json), the sprite references with one blank renderer or
    // anchor per body part, and the item it lets go of (a released lantern).
    public static GameObject BuildCharacterRig(string name)
    {
        GameObject root = new GameObject(name);
        root.SetActive(false);
        NavMeshAgent agent = SceneObjects.Add<NavMeshAgent>(root);
        WalkingScript walking = SceneObjects.Add<WalkingScript>(root);
        walking._playerTrans = root.transform;
        walking._agent = agent;
        // The hit box, which the walking script sizes as a person's (one wide and two tall, a
        // child's lower), stands on the ground from a person's half height up.
        GameObject hitBox = new GameObject("HitBox");
        hitBox.transform.SetParent(root.transform);
        hitBox.transform.localPosition = new Vector3(0f, 1f, 0f);
        walking.Collider = SceneObjects.Add<BoxCollider>(hitBox);
        walking.FrontWalk = new GameObject("FrontWalk");
        walking.FrontWalk.transform.SetParent(root.transform);
        walking.BackWalk = new GameObject("BackWalk");
        walking.BackWalk.transform.SetParent(root.transform);
        walking.BackWalk.SetActive(false);
        walking.FrontCharacterScale = SceneObjects.Add<CharacterScale>(walking.FrontWalk, scale => scale.WalkingScript = walking);
        walking.BackCharacterScale = SceneObjects.Add<CharacterScale>(walking.BackWalk, scale => scale.WalkingScript = walking);
        RuntimeAnimatorController controller = JsonConvert.DeserializeObject<RuntimeAnimatorController>(File.ReadAllText(Path.Combine(Addressables.DataRoot, "Assets/Animation/Character.json")));
        SceneObjects.Add<Animator>(walking.FrontWalk, animator => animator.runtimeAnimatorController = controller);
        SceneObjects.Add<Animator>(walking.BackWalk, animator => animator.runtimeAnimatorController = controller);
        walking.ItemPrefab = Prefab(SceneObjects.Make<SpriteRenderer>("Item").gameObject).GetComponent<SpriteRenderer>();
        walking.SpriteReferences = SceneObjects.Add<CharacterSpriteReferences>(root, sprites =>
        {
            sprites.FrontCharacterScale = walking.FrontCharacterScale;
            sprites.BackCharacterScale = walking.BackCharacterScale;
            FillReferences(sprites, root.transform, false);
            // The lantern the character holds up, drawn while it burns.
            SceneObjects.Add<SpriteRenderer>(sprites.FrontLight);
            SceneObjects.Add<SpriteRenderer>(sprites.BackLight);
        });
        return root;
    }

    private static Component AddComponent(GameObject gameObject, Type type)
    {
        return (Component)typeof(GameObject).GetMethod(nameof(GameObject.AddComponent)).MakeGenericMethod(type).Invoke(gameObject, null);
    }

    // A section scene: the ground (its trigger hands a click to the player's), the spawners of the
    // plots that lie in it (the game places each plot's tiles from its spawner) and the camera that
    // follows the player. The places the player arrives at are the section's destinations in the
    // game's atlas.
    public static void BuildSection(string section)
    {
        Trigger(SceneObjects.Add<EventTrigger>(SceneObjects.Make<TerrainCollider>("Terrain").gameObject), EventTriggerType.PointerClick, UnityEngine.Object.FindObjectOfType<PlayerScript>(), nameof(PlayerScript.OnClick));
        foreach (SpawnerInfo info in GameData.Instance.SpawnIds.Infos)
        {
            if (info.Scene == section)
            {
                SceneObjects.Make<PlotSpawner>(info.Name, null, spawner => spawner.transform.position = info.Position);
            }
        }
        SceneObjects.Make<Camera>("Main Camera", null, camera => BuildCamera(camera.gameObject));
        BuildCutscenes(section);
        PlaceDoors(section);
        BuildFarmSection(section);
        PlaceStage(section);
        PlaceKitchens(section);
    }

    // The camera as the game's prefab holds it: it follows the player (looking down on them from
    // its spot, the screen's up toward the world's -z and its right toward -x, as the game's
    // walking takes them), fades what stands before the player (HideBlocking, whose camera the
    // mouse's rays start from), finds the world object a mouse's press is on (PhysicsRaycaster)
    // and outlines the tile aimed at on a grid (Highlighter, with its border piece); its materials
    // are blank art.
    private static void BuildCamera(GameObject camera)
    {
        Material blank = Addressables.LoadAssetAsync<Material>("Blank").WaitForCompletion();
        camera.transform.rotation = Quaternion.Euler(90f, 180f, 0f);
        SceneObjects.Add<CameraMagnet>(camera, magnet => magnet.MagnetLocation = cameraLocation);
        SceneObjects.Add<PhysicsRaycaster>(camera);
        SceneObjects.Add<HideBlocking>(camera, hide =>
        {
            hide.shadowMaterial = blank;
            hide.specialShadowMaterial = blank;
        });
        SceneObjects.Add<Highlighter>(camera, highlighter =>
        {
            highlighter.Border = Prefab(SceneObjects.Make<MeshRenderer>("Border").gameObject);
            highlighter.HoverYes = highlighter.MaterialYes = Color.green;
            highlighter.HoverNo = highlighter.MaterialNo = Color.red;
            highlighter.PreviewMaterial = blank;
            highlighter.specialPreviewMaterial = blank;
        });
    }

    // ConfigData holds the designer assets: those the scene file names are loaded from data,
    // every other one is an empty asset of its type.
    private static void FillConfig(ConfigData config, JObject assets)
    {
        foreach (FieldInfo field in typeof(ConfigData).GetFields())
        {
            JToken key = assets[field.Name];
            Type type = field.FieldType;
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(AssetReferenceT<>))
            {
                field.SetValue(config, Activator.CreateInstance(type, (string)key));
            }
            else if (typeof(ScriptableObject).IsAssignableFrom(type))
            {
                field.SetValue(config, LoadAsset(type, (string)key));
            }
            else if (type.IsArray && typeof(ScriptableObject).IsAssignableFrom(type.GetElementType()))
            {
                List<string> keys = key == null ? new List<string>() : key.ToObject<List<string>>();
                Array array = Array.CreateInstance(type.GetElementType(), keys.Count);
                for (int i = 0; i < keys.Count; i++)
                {
                    array.SetValue(LoadAsset(type.GetElementType(), keys[i]), i);
                }
                field.SetValue(config, array);
            }
            else if (key != null)
            {
                field.SetValue(config, key.ToObject(type));
            }
        }
        LinkAssets(config);
    }

    // An asset that names another one ({"name": "Farmhand"} where a Profession is asked for)
    // refers to that asset, as Unity's asset references do: the named ConfigData asset replaces
    // the inline copy.
    private static void LinkAssets(ConfigData config)
    {
        List<ScriptableObject> assets = new List<ScriptableObject>();
        foreach (FieldInfo field in typeof(ConfigData).GetFields())
        {
            object value = field.GetValue(config);
            if (value is ScriptableObject asset)
            {
                assets.Add(asset);
            }
            else if (value is ScriptableObject[] array)
            {
                assets.AddRange(array);
            }
        }
        foreach (ScriptableObject asset in assets)
        {
            foreach (FieldInfo field in asset.GetType().GetFields())
            {
                if (field.GetValue(asset) is ScriptableObject inline && inline.name.Length > 0)
                {
                    ScriptableObject named = assets.Find(a => a.GetType() == inline.GetType() && a.name == inline.name);
                    if (named != null)
                    {
                        field.SetValue(asset, named);
                    }
                }
            }
        }
    }

    private static ScriptableObject LoadAsset(Type type, string key)
    {
        if (key != null)
        {
            return (ScriptableObject)typeof(SceneObjects).GetMethod(nameof(SceneObjects.Asset)).MakeGenericMethod(type).Invoke(null, new object[] { key });
        }
        ScriptableObject asset = ScriptableObject.CreateInstance(type);
        SceneObjects.FillDefaults(asset);
        return asset;
    }

    // A component's unset references to Unity objects, as its scene or prefab holds them: each is
    // a child object named after the field, with the asked component, or a blank asset. Objects
    // holding the game's behaviours (screens, dialogs) and plain objects (overlays, lights) start
    // inactive, as the game opens them by activating them; renderers, cameras and anchors are
    // active. The game's behaviours are made only if behaviours is true.
    public static void FillReferences(Component component, Transform parent, bool behaviours)
    {
        foreach (FieldInfo field in component.GetType().GetFields())
        {
            Type type = field.FieldType;
            if (field.GetValue(component) as UnityEngine.Object != null || type.IsAbstract)
            {
                continue;
            }
            bool behaviour = typeof(MonoBehaviour).IsAssignableFrom(type);
            if (type == typeof(GameObject) || (typeof(Component).IsAssignableFrom(type) && (behaviours || !behaviour)))
            {
                GameObject child = new GameObject(field.Name);
                child.transform.SetParent(parent);
                child.SetActive(type != typeof(GameObject) && !behaviour);
                // A canvas and the game's screens are laid out by a RectTransform.
                if (type == typeof(Canvas) || behaviour)
                {
                    child.AddComponent<RectTransform>();
                }
                if (type == typeof(GameObject))
                {
                    field.SetValue(component, child);
                }
                else
                {
                    Component added = type == typeof(Transform) ? child.transform : AddComponent(child, type);
                    SceneObjects.FillDefaults(added);
                    field.SetValue(component, added);
                }
            }
            else if (typeof(ScriptableObject).IsAssignableFrom(type))
            {
                ScriptableObject asset = ScriptableObject.CreateInstance(type);
                SceneObjects.FillDefaults(asset);
                field.SetValue(component, asset);
            }
        }
    }
}
