// The markers that show the player what waits where (their own code decides when each shows; the
// art is blank): the villager prefab's quest marker ("?" or "!" over its backplate); the mailbox's,
// the quest board's and the fishing board's markers, held by their entities' prefabs; and the
// bubbles of the cooking pot, the forest field's oven, the grange stall and the Bake-Off pantry,
// which read their own entity: these stand in their sections' scenes, each an interactable with
// its entity's id and its bubbles, as the scene holds it (a prefab loaded under a spawned object
// cannot point at it).
using TMPro;
using UnityEngine;

public static partial class Scenes
{
    private const long Mailbox = 10308;
    private const long NoticeBoard = 25;
    private const long FishingBoard = 31;

    // The kitchens in their sections: the entity's id, its kind and its place.
    private static readonly (string Section, long Id, long BaseId, string Place)[] Kitchens =
    {
        (FirstSection, 200, 20, "Cooking_Pot"),
        (FirstSection, 16450, 33, "Grange_Stall"),
        ("Section_04_ForestField", 16300, 34, "Oven"),
        ("Section_04_ForestField", 16301, 35, "Pantry"),
    };

    // A villager as its prefab holds it: a character rig that takes the mouse's click (its
    // NPCTrigger), with its quest marker and the easel it sets up where it paints (blank art).
    private static GameObject VillagerRig()
    {
        GameObject rig = BuildCharacterRig("NPC");
        SceneObjects.Add<NPCTrigger>(rig);
        WalkingScript walking = rig.GetComponent<WalkingScript>();
        walking.QuestNotifier = Marker("QuestNotifier", rig.transform, null);
        walking.QuestNotifier.gameObject.SetActive(false);
        walking.QuestNotifierQuestion = BlankSprite();
        walking.QuestNotifierExclamation = BlankSprite();
        walking.QuestNotifierBackplateNormal = BlankSprite();
        walking.QuestNotifierBackplateSpecial = BlankSprite();
        walking.EaselPrefab = Prefab(new GameObject("Easel"));
        return rig;
    }

    private static void BuildMarkers(GameData data)
    {
        GameObject mailbox = new GameObject("Mailbox");
        mailbox.SetActive(false);
        SceneObjects.Add<HideNoMail>(mailbox, hide => hide.ToHide = Marker("Marker", mailbox.transform, null).gameObject);
        GameObject board = new GameObject("QuestBoard");
        board.SetActive(false);
        SceneObjects.Add<HideNoBoard>(board, hide => hide.ToHide = Marker("Marker", board.transform, null).gameObject);
        GameObject fishing = new GameObject("FishingBoard");
        fishing.SetActive(false);
        SceneObjects.Add<FishBoardIcon>(fishing, icon => icon.ToHide = Marker("Marker", fishing.transform, null));
        // The entities' prefabs: these hold the markers, the buildings' are the farm's, and the
        // others' (the decorations', the crafted furniture's) are blank art.
        foreach (EntityToPrefabInfo info in data.ConfigData.EntitiesToPrefab.All)
        {
            info.Prefab = info.Id == Mailbox ? Prefab(mailbox) : info.Id == NoticeBoard ? Prefab(board) : info.Id == FishingBoard ? Prefab(fishing) : info.Prefab != null ? info.Prefab : Prefab(new GameObject(info.Id.ToString()));
        }
    }

    private static void PlaceKitchens(string section)
    {
        foreach (var kitchen in Kitchens)
        {
            if (kitchen.Section != section)
            {
                continue;
            }
            GameObject placed = InteractableObject(kitchen.Place);
            placed.transform.position = GameData.Instance._atlas.DestinationsBySceneAndName[section][kitchen.Place].Position;
            InteractableData data = placed.GetComponent<InteractableData>();
            data.EntityId = kitchen.Id;
            data.BaseId = kitchen.BaseId;
            Marker("FinishedIcon", placed.transform, data);
            if (kitchen.BaseId == 33 || kitchen.BaseId == 35)
            {
                placed.SetActive(true);
                continue;
            }
            GameObject bubble = new GameObject("ProgressBubble");
            bubble.SetActive(false);
            bubble.transform.SetParent(placed.transform);
            SceneObjects.Add<CookingProgressBubble>(bubble, progress =>
            {
                progress.Data = data;
                progress.Child = new GameObject("Bubble");
                progress.Child.transform.SetParent(bubble.transform);
                progress.ProgressNumerator = "CookTime";
                progress.ProgressDenominator = "TotalCookTime";
                progress.ProgressReverse = true;
                progress.ProgressRenderer = SceneObjects.Make<MeshRenderer>("Bar", progress.Child.transform);
                progress.ProgressTime = SceneObjects.Make<TextMeshPro>("Time", progress.Child.transform);
            });
            bubble.SetActive(true);
            placed.SetActive(true);
        }
    }

    // A bobbing marker: the item's sprite over its backplate.
    private static CookingFinishedIcon Marker(string name, Transform parent, InteractableData data)
    {
        GameObject marker = new GameObject(name);
        marker.SetActive(false);
        marker.transform.SetParent(parent);
        CookingFinishedIcon icon = SceneObjects.Add<CookingFinishedIcon>(marker, finished =>
        {
            finished.Data = data;
            finished.Child = new GameObject("Bob");
            finished.Child.transform.SetParent(marker.transform);
            finished.Backplate = SceneObjects.Make<SpriteRenderer>("Backplate", finished.Child.transform, plate => plate.sprite = BlankSprite());
            finished.ItemSprite = SceneObjects.Make<SpriteRenderer>("Item", finished.Child.transform, item => item.sprite = BlankSprite());
        });
        marker.SetActive(true);
        return icon;
    }
}
