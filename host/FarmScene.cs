// What the Game scene and its sections hold for farm work: the animals' and buildings' prefabs,
// the drop that a catch lands as, the HUD's lantern panel, the collection book's categories, and
// the pond's water spot, where the player stands to fish and from which the catch is drawn. The
// player's water spot is the game's to set.
using System.Linq;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UI;

public static partial class Scenes
{
    // The pond (the fishing spot of the first section) and the bank around it, where the player
    // stands to fish.
    private static readonly Vector3 PondBank = new Vector3(-20f, 0f, -40f);
    private const float PondBankSize = 8f;

    private static void BuildFarmParts(GameData data)
    {
        if (data.PlayerWaterSpot != null)
        {
            UnityEngine.Object.Destroy(data.PlayerWaterSpot.gameObject);
            data.PlayerWaterSpot = null;
        }
        data.DropPrefab = DropPrefab();
        // The quality stars (bronze, silver, gold) are art the data leaves out: blank sprites.
        if (data.ConfigData.QualityStarSprites.All.Length == 0)
        {
            data.ConfigData.QualityStarSprites.All = new[] { BlankSprite(), BlankSprite(), BlankSprite() };
        }
        data.ConfigData.EntitiesToPrefab.All.Single(entity => entity.Id == Shed).Prefab = BuildingPrefab("Shed", ShedDoor);
        data.ConfigData.EntitiesToPrefab.All.Single(entity => entity.Id == Barn).Prefab = BuildingPrefab("Barn", BarnDoor);
        data.ConfigData.EntitiesToPrefab.All.Single(entity => entity.Id == BigBarn).Prefab = BuildingPrefab("Big Barn", BigBarnDoor);
        foreach (EntityToPrefabInfo info in data.ConfigData.EntitiesToPrefab.All.Where(entity => WalkInDoors.Contains(entity.Id)))
        {
            info.Prefab = DoorPrefab(info.Id.ToString());
        }
        foreach (AnimalPrefab animal in data.ConfigData.AnimalPrefabs.Items)
        {
            animal.Prefab = AnimalRig(animal.Name);
            animal.ImagePrefab = PrefabView<RectTransform>(animal.Name + "Image").gameObject;
        }
        // The HUD shows over play (the game hides it while a screen is open). Its lantern panel,
        // shown while the player carries a light, holds the lamp box, the oil box and the oil
        // gauge.
        OilBar lantern = View<OilBar>("Lantern", data.Overlay.transform);
        lantern.ShowWhenOff = true;
        View<LampItemBox>("LampItemBox", lantern.Children.transform);
        View<OilItemBox>("OilItemBox", lantern.Children.transform);
        lantern.Children.SetActive(false);
        data.Overlay.SetActive(true);
    }

    // An animal as its prefab holds it: a character rig that takes the mouse's click (its
    // NPCTrigger), with the spots beside it where the player pets it and where the product is
    // collected.
    private static GameObject AnimalRig(string name)
    {
        GameObject rig = BuildCharacterRig(name);
        SceneObjects.Add<NPCTrigger>(rig);
        SceneObjects.Add<PetPositions>(rig, spots =>
        {
            spots.Offsets = new[] { new Vector3(-1f, 0f, 0f) };
            spots.Facings = new[] { Facing.LEFT };
            spots.PlayerFacings = new[] { Facing.RIGHT };
            spots.GatherOffsets = new[] { new Vector3(0f, 0f, -1f) };
            spots.GatherFacings = new[] { Facing.LEFT };
            spots.GatherPlayerFacings = new[] { Facing.RIGHT };
            rig.GetComponent<WalkingScript>().PetPositions = spots;
        });
        return Prefab(rig);
    }

    // The shed (and each barn) as its prefab holds it: its door, the building's child entity that
    // opens its interior.
    private const long Shed = 16100;
    private const long ShedDoor = 251;
    private const long Barn = 16501;
    private const long BarnDoor = 226;
    private const long BigBarn = 16502;
    private const long BigBarnDoor = 246;

    private static GameObject BuildingPrefab(string name, long doorId)
    {
        GameObject building = new GameObject(name);
        building.SetActive(false);
        GameObject door = InteractableObject("Door");
        door.transform.SetParent(building.transform);
        door.transform.localPosition = new Vector3(0f, 0f, -1f);
        door.GetComponent<InteractableData>().BaseId = doorId;
        door.GetComponent<InteractableData>().IsChild = true;
        door.SetActive(true);
        return Prefab(building);
    }

    // The doors that the world's entities are (the Milliner's, the town hall's, the cave's, the
    // mine's, the barns' and the shed's) as their prefabs hold them: the wall the door stands in,
    // which the player walks up to and not through, and before it (below it on screen) the box
    // where the player who walks up into the door for a while enters it.
    private static readonly long[] WalkInDoors = { 206, 214, 223, 224, BarnDoor, BigBarnDoor, ShedDoor };

    private static GameObject DoorPrefab(string name)
    {
        GameObject door = new GameObject(name);
        door.SetActive(false);
        SceneObjects.Make<NavMeshObstacle>("Wall", door.transform, wall =>
        {
            wall.transform.localPosition = new Vector3(0f, 0f, -0.75f);
            wall.size = new Vector3(3f, 3f, 1f);
        });
        SceneObjects.Make<WalkIntoDoor>("WalkIn", door.transform, walkIn =>
        {
            walkIn.transform.localPosition = new Vector3(0f, 0f, 0.5f);
            walkIn.transform.localScale = new Vector3(3f, 3f, 2f);
            walkIn.Directions = WalkDirection.UP;
        });
        return Prefab(door);
    }

    private static Sprite BlankSprite()
    {
        return Sprite.Create(new Texture2D(1, 1), new Rect(0f, 0f, 1f, 1f), Vector2.zero);
    }

    // A drop: launched, then pulled to the player and collected.
    private static GameObject DropPrefab()
    {
        GameObject gameObject = new GameObject("ItemDrop");
        gameObject.SetActive(false);
        ItemDrop drop = SceneObjects.Add<ItemDrop>(gameObject);
        drop.Rigidbody = gameObject.AddComponent<Rigidbody>();
        drop.Sphere = gameObject.AddComponent<SphereCollider>();
        drop.SpriteRenderer = SceneObjects.Make<SpriteRenderer>("Sprite", gameObject.transform);
        drop.TimeUntilMagnet = 0.5f;
        drop.TimeUntilCollect = 0.2f;
        drop.MaxCollectTime = 1f;
        drop.CollectionRadius = 0.5f;
        return Prefab(gameObject);
    }

    private static void BuildFarmSection(string section)
    {
        if (section == FirstSection)
        {
            GameObject spotObject = new GameObject("PondWaterSpot");
            spotObject.SetActive(false);
            // The bank's box lies on the Ignore Raycast layer: the mouse's ray passes it to the ground.
            BoxCollider bank = SceneObjects.Make<BoxCollider>("Bank", spotObject.transform, box =>
            {
                box.gameObject.layer = 2;
                box.transform.position = PondBank;
                box.transform.localScale = new Vector3(PondBankSize, PondBankSize, PondBankSize);
            });
            SceneObjects.Add<WaterSpot>(spotObject, spot =>
            {
                spot.Colliders = new[] { new WaterSpotColliderInfo { Collider = bank, Facing = Facing.LEFT } };
                spot.FishingSpotInfo = SceneObjects.Asset<FishingSpotInfo>("Assets/Config/PondFishing.json");
            });
            spotObject.SetActive(true);
        }
    }

    // The collection book's categories; the third is the fish page, which counts the catch.
    private static void BuildCollectionOverlay(CollectionOverlay book)
    {
        book.CategoryInfo = new[]
        {
            Category(book, "Crops", AchievementCompare.COOKING, "Crop"),
            Category(book, "Food", AchievementCompare.COOKING, "Food"),
            Category(book, "Fish", AchievementCompare.FISHING, "Fish"),
        };
        book.Colors = new ColorBlock[2];
        book.CollectionItemPrefab = PrefabView<TradeItemBox>("CollectionItem").gameObject;
    }

    private static CategoryInfo Category(CollectionOverlay book, string name, AchievementCompare compare, params string[] tags)
    {
        return new CategoryInfo { Button = View<Button>(name + "Button", book.transform), Tags = tags, SubCategories = new TagsWithName[0], Compare = compare };
    }
}
