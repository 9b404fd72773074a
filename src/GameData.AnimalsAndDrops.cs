/*
 * Places the player's animals on building spots and scene positions, spawns and collects item
 * drops, and checks inventory room. Each BuildingInfos entry keeps an Animals list whose index
 * matches the building's HouseSpot{index} destination name, so removals null out a slot instead of
 * shrinking the list, and later adds refill the first hole. ResetHouseSpots rebuilds every list
 * from scratch, AddAnimalSpot and RemoveAnimalSpot maintain them one animal at a time, and
 * MoveAnimal, MoveAnimals and ResetAnimalPositions re-place whole lists; house type 2 bypasses
 * buildings and uses the first destination of HouseScene. A placement writes a new UnityLocation,
 * cancels the animal's task and replaces its CattleState (ResetHouseSpots only when one already
 * exists). Drop creation either instantiates a physical ItemDrop that adds its items to the
 * player's inventory on collection, or records an ItemDropInfo for a given scene.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using SocialSimulator;
using SocialSimulator.Data;
using Random = System.Random;
using System.Linq;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.AddressableAssets;
using UnityEngine.SceneManagement;
using UnityEngine.Localization;
using UnityEngine.Localization.Metadata;
using System.Collections.Concurrent;
using UnityEngine.EventSystems;
using UnityEngine.Localization.Settings;
using System.Globalization;

public partial class GameData : MonoBehaviour
{
    /// <summary>
    /// Rebuilds every building's Animals list and relocates all player-owned characters. It first
    /// gathers, per HouseType, each house entity with the destinations its
    /// HouseSpot0..HouseSpot{HouseSpots-1} names resolve to under the atlas key "Scene:UId".
    /// Animals then fill the first entity of their house type spot by spot, in character order.
    /// </summary>
    public void ResetHouseSpots()
    {
        // Per house type, a queue of (entity, remaining destinations); the head entity is used
        // first and removed once it has no spots left.
        var HouseTypeToKeysAndSpots = new Dictionary<int, List<Tuple<Entity, List<UnityDestination>>>>();

        var entityToIndex = new Dictionary<Entity, int>();
        foreach (var kvp in Instance.CurrentSimulation.EntitiesByEntityState.Where(kvp => kvp.Key.Base.Values.ContainsKey("HouseType")))
        {
            int HouseType = int.Parse(kvp.Key.Base.Values["HouseType"]);
            if (!HouseTypeToKeysAndSpots.ContainsKey(HouseType))
            {
                HouseTypeToKeysAndSpots[HouseType] = new List<Tuple<Entity, List<UnityDestination>>>();
            }
            int spots = int.Parse(kvp.Key.Base.Values["HouseSpots"]);
            foreach(var entity in kvp.Value)
            {
                var dictionary2 = new List<UnityDestination>();
                HouseTypeToKeysAndSpots[HouseType].Add(new Tuple<Entity, List<UnityDestination>>(entity, dictionary2));
                entityToIndex[entity] = 0;
                for (int i = 0; i < spots; i++)
                {
                    // Both the scene-and-entity key and the spot name must exist, or that spot is
                    // skipped and later spots shift down; e.g. HouseSpots 3 with HouseSpot1
                    // unresolved yields [spot0, spot2].
                    if (_atlas.DestinationsBySceneAndName.ContainsKey($"{kvp.Key.Base.Values["Scene"]}:{entity.UId}") && _atlas.DestinationsBySceneAndName[$"{kvp.Key.Base.Values["Scene"]}:{entity.UId}"].ContainsKey(kvp.Key.Base.Values[$"HouseSpot{i}"]))
                    {
                        dictionary2.Add(_atlas.DestinationsBySceneAndName[$"{kvp.Key.Base.Values["Scene"]}:{entity.UId}"][kvp.Key.Base.Values[$"HouseSpot{i}"]]);
                    }
                }
            }

        }

        // Every building starts with an empty list, so the lists rebuilt below match only the
        // spots handed out in this pass.
        foreach(var kvp in BuildingInfos)
        {
            BuildingInfos[kvp.Key].Animals = new List<Character>();
        }

        foreach(var character in CurrentSimulation.Characters)
        {
            if(character.Owner == PlayerCharacter)
            {
                int houseType = AnimalTypeToInfo[character.Type].HouseType;
                // House type 2 uses no building: all such animals share the first destination
                // listed for HouseScene and join no Animals list.
                if(houseType == 2)
                {
                    var newLocation = _atlas.DestinationsBySceneAndName[HouseScene].First().Value;
                    character.Location = new UnityLocation
                    {
                        Scene = HouseScene,
                        LastKnownLocation = new SerializableVector3(newLocation.Position),
                        First = newLocation
                    };
                    character.CancelTask();
                    if (CattleState.ContainsKey(character))
                    {
                        CattleState[character] = new global::CattleState();
                    }
                }
                else
                {
                    // Takes the head entity's next free destination and appends the animal to that
                    // building's list, so the n-th animal in a building sits on its n-th resolved
                    // spot.
                    var first = HouseTypeToKeysAndSpots[houseType][0];
                    var newLocation = first.Item2[0];
                    first.Item2.RemoveAt(0);

                    entityToIndex[first.Item1]++;
                    
                    BuildingInfos[first.Item1].Animals.Add(character);
                    
                    // Once the head entity's spots run out it is dequeued, and the next animal of
                    // this type goes to the following entity.
                    if(first.Item2.Count == 0)
                    {
                        HouseTypeToKeysAndSpots[houseType].RemoveAt(0);
                    }
                    // A null destination scene becomes an empty string here; the other placement
                    // paths copy Scene as it is.
                    character.Location = new UnityLocation
                    {
                        Scene = newLocation.Scene ?? "",
                        LastKnownLocation = new SerializableVector3(newLocation.Position),
                        First = newLocation
                    };
                    character.CancelTask();
                    // Only an existing CattleState entry is reset; an animal without one gets none
                    // here, whereas the private AddAnimalSpot always assigns one.
                    if (CattleState.ContainsKey(character))
                    {
                        CattleState[character] = new global::CattleState();
                    }
                }
            }
        }
    }
    /// <summary>
    /// Finds a building for a new or rehomed animal and places it. House type 2 goes straight to
    /// the house scene. Otherwise, when a parent is given, a building already holding the parent is
    /// tried first, then any building whose HouseType matches the animal's. A building has room
    /// when its non-null animals are fewer than HouseSpots. The original entity is skipped in both
    /// passes, and if nothing has room the animal is left where it was.
    /// </summary>
    public void AddAnimalSpot(Character c, Character parent = null, Entity original = null)
    {
        int houseType = AnimalTypeToInfo[c.Type].HouseType;
        if(houseType == 2)
        {
            AddAnimalSpot(c, null, houseType);
            return;
        }
        foreach (var kvp in BuildingInfos)
        {
            if (parent != null && kvp.Key != original && kvp.Value.Animals != null && kvp.Value.Animals.Contains(parent))
            {

                // Null entries are holes left by RemoveAnimalSpot and are not counted; with
                // HouseSpots 4 and the list [A, null, B], two animals occupy the building and it
                // has room.
                if (kvp.Value.Animals.Count(value => value != null) < int.Parse(kvp.Key.EntityState.Base.Values["HouseSpots"]))
                {
                    AddAnimalSpot(c, kvp, houseType);
                    return;
                }
            }
        }
        foreach (var kvp in BuildingInfos)
        {
            if (kvp.Key != original) {
                // Buildings without a HouseType get -1 and match only an animal whose house type
                // is -1.
                int houseType2 = kvp.Key.EntityState.Base.Values.ContainsKey("HouseType") ? int.Parse(kvp.Key.EntityState.Base.Values["HouseType"]) : -1;
                if (houseType2 == houseType) {
                    // A building that has no list yet gets one, so that the count and the private
                    // overload can use it.
                    kvp.Value.Animals ??= new List<Character>();
                
                    if (kvp.Value.Animals.Count(value => value != null) < int.Parse(kvp.Key.EntityState.Base.Values["HouseSpots"]))
                    {
                        AddAnimalSpot(c, kvp, houseType);
                        return;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Writes the animal into a building slot and moves it there. The slot is the first null hole
    /// in Animals, or a new entry at the end when there is none; its index picks the
    /// HouseSpot{index} destination, which keeps list order and spot names aligned. For house type
    /// 2, kvp2 is unused and may be null. Capacity is left to the caller to check.
    /// </summary>
    void AddAnimalSpot(Character c, KeyValuePair<Entity, BuildingInfo>? kvp2, int cHouseType)
    {
        UnityDestination newLocation;
        if (cHouseType == 2)
        {
            newLocation = _atlas.DestinationsBySceneAndName[HouseScene].First().Value;
        }
        else
        {
            var kvp = kvp2.Value;
            kvp.Value.Animals ??= new List<Character>();

            int position = 0;
            // Stops at the first null: [A, null, B] gives position 1, while [A, B] gives 2, which
            // appends.
            for (; position < kvp.Value.Animals.Count && kvp.Value.Animals[position] != null; position++)
            {
            }



            if (position < kvp.Value.Animals.Count)
            {
                kvp.Value.Animals[position] = c;
            }
            else
            {
                kvp.Value.Animals.Add(c);

            }
            newLocation = _atlas.DestinationsBySceneAndName[$"{kvp.Key.EntityState.Base.Values["Scene"]}:{kvp.Key.UId}"][kvp.Key.EntityState.Base.Values[$"HouseSpot{position}"]];
        }

        c.Location = new UnityLocation
        {
            Scene = newLocation.Scene,
            LastKnownLocation = new SerializableVector3(newLocation.Position),
            First = newLocation
        };
        c.CancelTask();
        // Indexer assignment creates the entry if it is missing, so every animal placed here ends
        // with a fresh CattleState.
        this.CattleState[c] = new global::CattleState();
    }

    /// <summary>
    /// Frees the animal's current slot, then puts it into the first hole or at the end of
    /// toEntity's list, without checking toEntity's capacity or HouseType. toEntity must already be
    /// a key of BuildingInfos.
    /// </summary>
    public void MoveAnimal(Character c, Entity toEntity)
    {
        RemoveAnimalSpot(c);
        int houseType = AnimalTypeToInfo[c.Type].HouseType;
        AddAnimalSpot(c, new KeyValuePair<Entity, BuildingInfo>(toEntity, BuildingInfos[toEntity]), houseType);
       
    }


    /// <summary>
    /// Nulls out, rather than removes, the animal's entry in the first building that lists it,
    /// which keeps the other animals' indices and therefore their HouseSpot positions. Returns that
    /// building, or null when no list holds the animal.
    /// </summary>
    public KeyValuePair<Entity, BuildingInfo>? RemoveAnimalSpot(Character c)
    {
        foreach (var kvp in BuildingInfos)
        {
            int index = kvp.Value.Animals == null ? -1 : kvp.Value.Animals.IndexOf(c);
            if (index != -1)
            {
                kvp.Value.Animals[index] = null;
                return kvp;
            }
        }
        return null;
    }

    /// <summary>
    /// Moves a building's whole animal list. With no target, each animal goes through the public
    /// AddAnimalSpot with no parent and no excluded building. With a target, the list object itself
    /// is assigned to toEntity and every animal is placed on the toEntity spot matching its index.
    /// Nothing happens when original has no list or toEntity is not a known building.
    /// </summary>
    public void MoveAnimal(Entity original, Entity toEntity)
    {
        List<Character> list = (BuildingInfos.ContainsKey(original) ? BuildingInfos[original].Animals : null);
        if (list == null)
        {
            return;
        }
        if (toEntity == null)
        {
            // Iterates a copy because AddAnimalSpot may write into this same list while the loop
            // runs.
            foreach (var animal in list.ToList())
            {
                if (animal is not null)
                {
                    // Null cannot convert to int, so this resolves to the public overload with
                    // parent and original both null.
                    AddAnimalSpot(animal, null, null);
                }
            }
        }
        else if(BuildingInfos.ContainsKey(toEntity))
        {
            // Assigns the same List instance, so both entities reference one list afterwards.
            BuildingInfos[toEntity].Animals = list;
            int houseType = int.Parse(toEntity.EntityState.Base.Values["HouseType"]);
            foreach (var animal in list)
            {
                if (animal is null) continue;
                UnityDestination newLocation;
                // IndexOf gives the first position holding this animal, so null holes keep later
                // animals on their own spot numbers; e.g. [A, null, B] puts B on HouseSpot2.
                int index = list.IndexOf(animal);
                if (houseType == 2)
                {
                    newLocation = _atlas.DestinationsBySceneAndName[HouseScene].First().Value;
                }
                else
                {
                    newLocation = _atlas.DestinationsBySceneAndName[$"{toEntity.EntityState.Base.Values["Scene"]}:{toEntity.UId}"][toEntity.EntityState.Base.Values[$"HouseSpot{index}"]];
                }
                animal.Location = new UnityLocation
                {
                    Scene = newLocation.Scene,
                    LastKnownLocation = new SerializableVector3(newLocation.Position),
                    First = newLocation
                };
                animal.CancelTask();
                this.CattleState[animal] = new CattleState();
            }
        }
    }

    /// <summary>
    /// Works like MoveAnimal(Entity, Entity), except that with no target each animal is rehomed
    /// with original excluded. It goes to another building of its house type, or keeps its location
    /// if none has room.
    /// </summary>
    public void MoveAnimals(Entity original, Entity toEntity = null)
    {
        List<Character> list = (BuildingInfos.ContainsKey(original) ? BuildingInfos[original].Animals : null);
        if (list == null)
        {
            return;
        }
        if (toEntity == null)
        {
            foreach (var animal in list.ToList())
            {
                if (animal is not null)
                {
                    AddAnimalSpot(animal, null, original);
                }
            }
        }
        else if (BuildingInfos.ContainsKey(toEntity))
        {
            BuildingInfos[toEntity].Animals = list;
            int houseType = int.Parse(toEntity.EntityState.Base.Values["HouseType"]);
            foreach (var animal in list)
            {
                if (animal is not null)
                {
                    UnityDestination newLocation;
                    int index = list.IndexOf(animal);
                    if (houseType == 2)
                    {
                        newLocation = _atlas.DestinationsBySceneAndName[HouseScene].First().Value;
                    }
                    else
                    {
                        newLocation = _atlas.DestinationsBySceneAndName[$"{toEntity.EntityState.Base.Values["Scene"]}:{toEntity.UId}"][toEntity.EntityState.Base.Values[$"HouseSpot{index}"]];
                    }
                    animal.Location = new UnityLocation
                    {
                        Scene = newLocation.Scene,
                        LastKnownLocation = new SerializableVector3(newLocation.Position),
                        First = newLocation
                    };
                    animal.CancelTask();
                    this.CattleState[animal] = new CattleState();

                }
            }
        }

    }

    /// <summary>
    /// Re-places animals on one entity's destinations without changing any list. An entity whose
    /// Base has a HouseScene key counts as house type 2 and covers every player-owned non-human
    /// character of that house type, wherever they are listed. Other entities use their
    /// BuildingInfos list and HouseType, and are skipped when either is missing.
    /// </summary>
    public void ResetAnimalPositions(Entity entity)
    {
        List<Character> list = (BuildingInfos.ContainsKey(entity) ? BuildingInfos[entity].Animals : null);

        if (entity.EntityState.Base.Values.ContainsKey("HouseScene"))
        {
            list = CurrentSimulation.Characters.Where(c => c.Type != AnimalType.HUMAN && c.Owner == PlayerCharacter && AnimalTypeToInfo[c.Type].HouseType == 2).ToList(); 
        }

        if (list == null)
        {
            return;
        }
        var houseType = entity.EntityState.Base.Values.ContainsKey("HouseScene") ? 2 : entity.EntityState.Base.Values.ContainsKey("HouseType") ? int.Parse(entity.EntityState.Base.Values["HouseType"]) : -1;
        if(houseType == -1)
        {
            return;
        }

        foreach (var animal in list)
        {
            if (animal is not null)
            {
                UnityDestination newLocation;
                int index = list.IndexOf(animal);
                if (houseType == 2)
                {
                    newLocation = _atlas.DestinationsBySceneAndName[HouseScene].First().Value;
                }
                else
                {
                    newLocation = _atlas.DestinationsBySceneAndName[$"{entity.EntityState.Base.Values["Scene"]}:{entity.UId}"][entity.EntityState.Base.Values[$"HouseSpot{index}"]];
                }
                animal.Location = new UnityLocation
                {
                    Scene = newLocation.Scene,
                    LastKnownLocation = new SerializableVector3(newLocation.Position),
                    First = newLocation
                };
                animal.CancelTask();
                this.CattleState[animal] = new CattleState();
            }
        }
    }

    /// <summary>
    /// Wraps a single stack in a one-element list for the main CreateDrop.
    /// </summary>
    public ItemDrop CreateDrop(StaticItem staticItem, int number, Vector3? position = null)
    {
        var list = new List<Tuple<StaticItem, int>>();
        list.Add(new Tuple<StaticItem, int>(staticItem, number));
        return CreateDrop(list, position);

    }
    /// <summary>
    /// Converts the pairs to tuples; the resulting drop's Items is this new list, not the argument.
    /// </summary>
    public ItemDrop CreateDrop(List<KeyValuePair<StaticItem, int>> items, Vector3? position = null)
    {
        return CreateDrop(items.Select(kvp => new Tuple<StaticItem, int>(kvp.Key, kvp.Value)).ToList(), position);
    }

    /// <summary>
    /// Records a drop for a named scene without instantiating anything; DayCreated stores the
    /// simulation's total day count at the time of the call.
    /// </summary>
    public void CreateDrop(List<Tuple<StaticItem, int>> items, Vector3 position, string scene)
    {
        _itemDrops.Add(new ItemDropInfo()
        {
            DayCreated = CurrentSimulation.CurrentTime.GetTotalDay(),
            Items = items,
            Location = position,
            Scene = scene,
        });
    }

    /// <summary>
    /// Spawns a physical drop. The position defaults to the player's, and the player object is
    /// looked up by name once and then cached. The drop's look comes from the first item only: its
    /// Image sprite, DropScalarX/Y and OffsetY. The drop is flung in a random direction, pulled
    /// toward the player through Magnet, and on collection adds every stack to the player's
    /// inventory.
    /// </summary>
    public ItemDrop CreateDrop(List<Tuple<StaticItem, int>> items, Vector3? position = null)
    {
        if (_playerPrefab == null)
        {
            _playerPrefab = GameObject.Find("Player");
        }
        if (position == null)
        {
            position = _playerPrefab.transform.position;
        }
        var drop = UnityEngine.Object.Instantiate(DropPrefab, position.Value, Quaternion.identity);
        var itemDrop = drop.GetComponent<ItemDrop>();
        itemDrop.LimitDistance = true;

        _sceneItemDrops.Add(itemDrop);
        itemDrop.Items = items;

        if(items[0].Item1.BaseItem.Values.ContainsKey("Image"))
        {
            

            // The result is read as an Addressables handle in Item2 when one is present, otherwise
            // as a sprite in Item1. A succeeded handle is kept on the drop together with its
            // sprite; any other status is released at once and no sprite is set.
            var res = CharacterSpriteReferences.LoadSprite(items[0].Item1.BaseItem.Values["Image"]);
            Sprite itemSprite = null;
            if(res is not null)
            {
                if(res.Item2 is not null)
                {
                    if (res.Item2.Value.Status == AsyncOperationStatus.Succeeded)
                    {
                        itemDrop.SpriteHandle = res.Item2;
                        itemSprite = res.Item2.Value.Result;
                    }
                    else
                    {
                        Addressables.Release(res.Item2.Value);
                    }
                }
                else
                {
                    itemSprite = res.Item1;
                }
            }
            if(itemSprite is not null)
            {
                itemDrop.SpriteRenderer.sprite = itemSprite;
            }
            // Missing scalars default to 1 and a missing offset to 0; values are parsed with the
            // invariant culture, so a dot is the decimal separator whatever the system locale.
            float x = 1;
            if(items[0].Item1.BaseItem.Values.ContainsKey("DropScalarX"))
            {
                x = float.Parse(items[0].Item1.BaseItem.Values["DropScalarX"], System.Globalization.CultureInfo.InvariantCulture);
            }

            float y = 1;
            if (items[0].Item1.BaseItem.Values.ContainsKey("DropScalarY"))
            {
                y = float.Parse(items[0].Item1.BaseItem.Values["DropScalarY"], System.Globalization.CultureInfo.InvariantCulture);
            }
            float OffsetY = 0;
            if (items[0].Item1.BaseItem.Values.ContainsKey("OffsetY"))
            {
                OffsetY = float.Parse(items[0].Item1.BaseItem.Values["OffsetY"], System.Globalization.CultureInfo.InvariantCulture);
            }

            if(itemDrop.SpriteRenderer.sprite != null)
            {
                // Scale is scalar times 256 over the sprite's pixel size, so a 128-pixel-wide
                // sprite with DropScalarX 1 gets an x scale of 2, and a 512-pixel one gets 0.5.
                itemDrop.SpriteRenderer.transform.localScale = new Vector3(x / itemDrop.SpriteRenderer.sprite.rect.width * 256, y / itemDrop.SpriteRenderer.sprite.rect.height * 256, 1);
            }
            itemDrop.SpriteRenderer.transform.localPosition = new Vector3(0, OffsetY, 0);
            
        }
        // x and z fall in [-0.5, 0.5) and y in [0.01, 1.01), so the direction always points
        // upward; normalizing and multiplying gives a speed of 3.
        itemDrop.Rigidbody.velocity = new Vector3((float)r.NextDouble() - 0.5f, (float)r.NextDouble() + .01f, (float)r.NextDouble() - 0.5f).normalized * 3;
        itemDrop.Magnet = _playerPrefab.transform;
        // Reads itemDrop.Items at collection time, so the player receives whatever Items holds
        // then. Each stack adds to its Inventory entry or creates it, and is shown in the overlay;
        // the drop is then removed from _sceneItemDrops.
        itemDrop.OnCollect = () =>
        {
            SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.ITEM_DROP);
            foreach(var kvp in itemDrop.Items)
            {
                if (PlayerCharacter.Inventory.ContainsKey(kvp.Item1))
                {
                    PlayerCharacter.Inventory[kvp.Item1] += kvp.Item2;
                }
                else
                {
                    PlayerCharacter.Inventory[kvp.Item1] = kvp.Item2;
               
                }
                ItemDropOverlay.AddItem(kvp.Item1, kvp.Item2);

            }
            _sceneItemDrops.Remove(itemDrop);
        };
        return itemDrop;

    }

    /// <summary>
    /// Reports whether at least one unit of items[0] fits: true at the first empty slot, or at the
    /// first matching slot that holds under 99 in total. A match needs the same BaseItem, no
    /// Individual tag on the slot's item, equal Quality when the item is tagged Variable, and equal
    /// ink. Only the first item of the list is considered.
    /// </summary>
    public bool AddAtLeastOne(List<Tuple<StaticItem, int>> items)
    {
        bool variable = items[0].Item1.BaseItem.Tags.Contains("Variable");

        for (int i = 0; i < InventorySlots.Length; i++)
        {
            // A slot that is null or an empty list counts as free.
            if (InventorySlots[i] == null || InventorySlots[i].Count == 0)
            {
                return true;
            }
            if (InventorySlots[i] != null && InventorySlots[i].Count > 0 && !InventorySlots[i][0].Item1.BaseItem.Tags.Contains("Individual") && InventorySlots[i][0].Item1.BaseItem == items[0].Item1.BaseItem)
            {
                if (variable && InventorySlots[i][0].Item1.Status["Quality"] != items[0].Item1.Status["Quality"])
                {
                    continue;
                }

                if (!InventorySlots[i][0].Item1.IsInkEqual(items[0].Item1)) {
                    continue;
                }

                // A slot may hold several entries, and their counts are summed against the 99
                // limit; e.g. 40 + 50 = 90 still has room.
                int total = 0;
                for (int k = 0; k < InventorySlots[i].Count; k++)
                {
                    total += InventorySlots[i][k].Item2;
                }
                if (total < 99)
                {
                    return true;
                }
            }
        }
        return false;
    }
    
    /// <summary>
    /// Decides whether the summed count of all items fits. Each matching slot absorbs its remaining
    /// room up to 99, and each empty slot absorbs 99, or 1 when the first item is tagged
    /// Individual. Matching uses the same rules as AddAtLeastOne, applied to items[0]. Example: 150
    /// units with one matching slot at 80 and one empty slot give 150 - 19 - 99 = 32, so false; a
    /// second empty slot would make it true.
    /// </summary>
    public bool CanAddAll(List<Tuple<StaticItem, int>> items)
    {
        bool individual = items[0].Item1.BaseItem.Tags.Contains("Individual");
        int total = 0;
        for (int i = 0; i < items.Count; i++)
        {
            total += items[i].Item2;
        }
        int empty = 0;
        bool variable = items[0].Item1.BaseItem.Tags.Contains("Variable");
        for (int i = 0; i < InventorySlots.Length; i++)
        {
            if (InventorySlots[i].Count == 0)
            {
                empty++; 
            }
            else if (InventorySlots[i] != null && InventorySlots[i].Count > 0 && !InventorySlots[i][0].Item1.BaseItem.Tags.Contains("Individual") && InventorySlots[i][0].Item1.BaseItem == items[0].Item1.BaseItem)
            {
                if (variable && InventorySlots[i][0].Item1.Status["Quality"] != items[0].Item1.Status["Quality"])
                {
                    continue;
                }

                if (!InventorySlots[i][0].Item1.IsInkEqual(items[0].Item1))
                {
                    continue;
                }

                int inInv = 0;
                for (int k = 0; k < InventorySlots[i].Count; k++)
                {
                    inInv += InventorySlots[i][k].Item2;
                }
                // A slot at or over 99 absorbs nothing.
                if (inInv < 99)
                {
                    total -= (99 - inInv);
                }
            }
        }
        total -= empty * (individual ? 1 : 99);
        return total <= 0;
    }

    /// <summary>
    /// Updates one inventory slot of an entity. Only when the EntityState no longer equals the
    /// previous one does it pass the previous state and the entity to SetSingleEntityState. The old
    /// reference is captured before UpdateInventory so it can be compared with whatever EntityState
    /// holds afterwards.
    /// </summary>
    internal void UpdateEntityWithInventory(Entity entity, int inventorySlot, List<Tuple<StaticItem, int>> items)
    {
        var oldES = entity.EntityState;
        entity.UpdateInventory(inventorySlot, items);
        if (!oldES.Equals(entity.EntityState)) {
            CurrentSimulation.SetSingleEntityState(oldES, entity);
        }
    }

}
