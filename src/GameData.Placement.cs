/*
 * Places catalog entities onto a plot, either on its cell grid or in its wall slots, using a
 * footprint string stored under a rotation key in the entity's Values. Each placement runs in two
 * passes. The first pass checks every covered cell and stops at the first conflict. The second
 * pass creates the Entity, registers it and its children with CurrentSimulation, writes it into
 * each covered slot, and then calls UpdateEntities. The other methods handle leaving the tailor
 * and placement previews by reloading BeforePreviewScene, send the player toward a cell with the
 * placement task, and link InteractableData to simulation entities.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using TMPro;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Playables;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Random = System.Random;
using SocialSimulator;
using SocialSimulator.Data;

public partial class GameData : MonoBehaviour
{
    /// <summary>
    /// Footprint characters are read row-major with xLength per row: 'O' skips a cell, 'P' is the
    /// anchor placed at (xInt, zInt), and any other character occupies a cell. For example, "OPXX"
    /// with both lengths 2 gives targetX=1 and targetZ=0. Placing it at (5,3) covers cells (5,3),
    /// (4,4) and (5,4). Returns null and changes nothing if any covered cell fails.
    /// </summary>
    internal Entity PlaceIfPlaceable(BaseEntity entity, Plot p, int xInt, int zInt, int rotation = 0)
    {
        // Floor-layer entities are stored in p.Floor and leave p.Entities untouched; all other
        // entities replace the default entity in p.Entities.
        var floor = entity.Tags.Contains("FloorLayer");
        var rotationStr = rotation == 0 ? "Rotation0" : $"Rotation{rotation}";
        var rotation0XStr = rotation == 0 ? "Rotation0X" : $"Rotation{rotation}X";
        var rotation0ZStr = rotation == 0 ? "Rotation0Z" : $"Rotation{rotation}Z";
        var entityString = entity.Values.ContainsKey(rotationStr) ? entity.Values[rotationStr] : "P";
        var xLength = entity.Values.ContainsKey(rotation0XStr) ? int.Parse(entity.Values[rotation0XStr]) : 1;
        var zLength = entity.Values.ContainsKey(rotation0ZStr) ? int.Parse(entity.Values[rotation0ZStr]) : 1;
        // Converts the anchor's flat index into its column and row inside the footprint; these
        // offsets shift the footprint so the anchor lands on the chosen cell.
        var targetX = entityString.IndexOf('P') % xLength;
        var targetZ = entityString.IndexOf('P') / xLength;
        var placeable = true;
        var noFloor = entity.Tags.Contains("NoFloor");
        long entityId = 0;
        for (var z = 0; z < zLength; z++)
        {
            for (var x = 0; x < xLength; x++)
            {
                char entityChar = entityString[z * xLength + x];
                if (entityChar != 'O')
                {
                    var zIndex = zInt + z - targetZ;
                    if (zIndex < 0 || zIndex >= p.Entities.Length)
                    {
                        placeable = false;
                        // This break leaves only the inner loop; the placeable check after the
                        // inner loop ends the outer loop.
                        break;
                    }
                    var xIndex = xInt + x - targetX;
                    if (xIndex < 0 || xIndex >= p.Entities[zIndex].Length)
                    {
                        placeable = false;
                        break;
                    }
                    if (p.Entities[zIndex][xIndex] == null)
                    {
                        placeable = false;
                        break;
                    }
                    // A cell holding the plot's default entity is free. Floor-layer entities may
                    // also cover other entities, unless that entity is tagged NoFloor.
                    if (p.Entities[zIndex][xIndex].EntityState.Base.Id != p.Base.DefaultEntity &&
                        (!floor || p.Entities[zIndex][xIndex].EntityState.Base.Tags.Contains("NoFloor")))
                    {
                        placeable = false;
                        break;
                    }
                    // Floor and NoFloor entities both need an empty floor slot in every cell they
                    // cover.
                    if ((floor | noFloor) && p.Floor[zIndex][xIndex] != null)
                    {
                        placeable = false;
                        break;
                    }
                    if (entityChar == 'P')
                    {
                        if (floor)
                        {
                            // Only the anchor cell sets the id: floor items derive it from the
                            // cell coordinates, and other items reuse the uid of the default
                            // entity they replace.
                            entityId = p.GetIdFromDimensionFloor(xIndex, zIndex);
                        }
                        else
                        {
                            entityId = p.Entities[zIndex][xIndex].UId;
                        }
                    }
                }
            }
            if (!placeable)
            {
                break;
            }
        }

        Entity ent;

        if (placeable)
        {
            ent = new Entity(entity, entityId, PlayerCharacter, p, null);
            ent.NeedsLocation = true;
            ent.SpawnerId = p.Base.Id;
            ent.SpawnArea = p.Base.Name;
            ent.SpawnerPlot = p;
            if (rotation != 0)
            {
                // The status is copied into a new dictionary with Rotation set, then applied
                // through SetStatus. A rotation of 0 leaves the status unchanged.
                var statusDict = ent.EntityState.Status.ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
                statusDict["Rotation"] = rotation;
                ent.SetStatus(statusDict);
            }
            CurrentSimulation.AddEntity(ent, true);
            if (ent.Children != null)
            {
                for (var i = 0; i < ent.Children.Length; i++)
                {
                    CurrentSimulation.AddEntity(ent.Children[i]);
                }
            }
            // No bounds checks are needed here, because the first pass already validated every
            // non-'O' cell with the same offset arithmetic.
            for (var z = 0; z < zLength; z++)
            {
                for (var x = 0; x < xLength; x++)
                {
                    char entityChar = entityString[z * xLength + x];
                    if (entityChar != 'O')
                    {
                        var zIndex = zInt + z - targetZ;
                        var xIndex = xInt + x - targetX;
                        if (floor)
                        {
                            p.Floor[zIndex][xIndex] = ent;
                        }
                        else
                        {
                            // The replaced default entity is flagged for deletion. Every covered
                            // cell then points to the same Entity instance.
                            p.Entities[zIndex][xIndex].MarkedForDelete = true;
                            p.Entities[zIndex][xIndex] = ent;
                        }
                        if (entityChar == 'P')
                        {
                            // The entity's destination comes from its anchor cell.
                            ent.Destination = p.Destinations[zIndex][xIndex];
                        }
                    }
                }
            }
            UpdateEntities();
            return ent;
        }

        return null;
    }

    /// <summary>
    /// The one-dimensional wall form uses only the X length, laid out along p.Walls. A slot fails
    /// if it is out of range, already filled, or listed in RemovedCoordinatesWall. For example,
    /// "XP" at index 7 gives targetX=1 and covers slots 6 and 7.
    /// </summary>
    internal Entity PlaceIfPlaceableWall(BaseEntity entity, Plot p, int index, int rotation = 0)
    {
        var rotationStr = rotation == 0 ? "Rotation0" : $"Rotation{rotation}";
        var rotation0XStr = rotation == 0 ? "Rotation0X" : $"Rotation{rotation}X";
        var entityString = entity.Values.ContainsKey(rotationStr) ? entity.Values[rotationStr] : "P";
        var xLength = entity.Values.ContainsKey(rotation0XStr) ? int.Parse(entity.Values[rotation0XStr]) : 1;
        var targetX = entityString.IndexOf('P');
        var placeable = true;
        long entityId = 0;
        for (var x = 0; x < xLength; x++)
        {
            char entityChar = entityString[x];
            if (entityChar != 'O')
            {
                var idx = index + x - targetX;
                if (idx < 0 || idx >= p.Walls.Count() || p.Walls[idx] != null || p.Base.RemovedCoordinatesWall.Contains(idx))
                {
                    placeable = false;
                    break;
                }
                else if (entityChar == 'P')
                {
                    var dim = p.GetDimensionFromWallIndex(idx);
                    // The id is derived from the wall facing and the grid dimension of the anchor
                    // slot.
                    entityId = p.GetIdFromDimensionWall(p.GetWallFacingFromIndex(idx), dim.z, dim.x);
                }
            }
        }
        if (placeable)
        {
            var ent = new Entity(entity, entityId, PlayerCharacter, p, null);
            ent.NeedsLocation = true;
            ent.SpawnerId = p.Base.Id;
            ent.SpawnArea = p.Base.Name;
            ent.SpawnerPlot = p;
            CurrentSimulation.AddEntity(ent, true);
            if (ent.Children != null)
            {
                for (var i = 0; i < ent.Children.Length; i++)
                {
                    CurrentSimulation.AddEntity(ent.Children[i]);
                }
            }
            for (var x = 0; x < xLength; x++)
            {
                char entityChar = entityString[x];
                if (entityChar != 'O')
                {
                    var index0 = index + x - targetX;
                    p.Walls[index0] = ent;
                    if (entityChar == 'P')
                    {
                        var dim = p.GetDimensionFromWallIndex(index0);
                        ent.Destination = p.Destinations[dim.x][dim.z];
                    }
                }
            }
            UpdateEntities();
            return ent;
        }

        return null;
    }

    /// <summary>
    /// Hides the tailor screen and reloads the previous scene, passing TailorScreen.Revert as the
    /// last LoadScene argument.
    /// </summary>
    internal void TailorFinished()
    {
        SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.MENU_CLOSE);
        TailorScreen.gameObject.SetActive(false);
        LoadScene(BeforePreviewScene, null, null, TailorScreen.Revert);
    }
    internal void NewYouFinished()
    {
        // Applies the tailor page before the scene reloads.
        NewYouOverlay.TailorPage.Apply();

        LoadScene(BeforePreviewScene, null, null, null);
    }

    /// <summary>
    /// AfterPlaced subscribers run before any scene handling. For "Section_02", the method restores
    /// the HUD, hidden sprites and player position in place without a reload; every other scene is
    /// reloaded in post-placement cutscene mode.
    /// </summary>
    internal void PlacementFinished(Entity entity)
    {
        AfterPlaced?.Invoke(entity);        
        if (BeforePreviewScene == "Section_02")
        {
            CutsceneMode = CutsceneMode.NONE;
            foreach (var hudItem in HUD)
            {
                hudItem.SetActive(true);
            }
            
            if (_hiddenSprites.Count > 0)
            {
                foreach (SpriteRenderer hiddenSprite in _hiddenSprites)
                {
                    // Null entries in the list are skipped.
                    if (hiddenSprite != null)
                        hiddenSprite.enabled = true;
                }
            
                // Clearing the list stops later restores from re-enabling the same renderers.
                _hiddenSprites.Clear();
            }
            GameObject.Find("Player").transform.position = BeforePreviewLocation;
        }
        else
        {
            CutsceneMode = CutsceneMode.POST_PLACEMENT;
            UpdateEntities();
            LoadScene(BeforePreviewScene, null, null, null);
        }
    }
    internal void PlacePlaceable(Plot p, Vector3 position, int x, int z)
    {
        PlayerScript playerScript = FindObjectOfType<PlayerScript>();
        BaseItem equippedItem = EquippedItem > 0 && InventorySlots[EquippedItem][0].Item1 != null ? InventorySlots[EquippedItem][0].Item1.BaseItem : null;
        // The cell at [z][x] must already map to an interactable. The equipped item, or null when
        // EquippedItem is 0 or the slot is empty, goes in as item 1 of the placement task.
        playerScript.GotoPoint(EntityToInteractable[p.Entities[z][x]].transform.position, EntityToInteractable[p.Entities[z][x]].GetComponent<Interactable>(), new Tuple<BaseTask, Dictionary<int, StaticItem>, Dictionary<string, string>>(_placementTask, new Dictionary<int, StaticItem> { { 1, new StaticItem(equippedItem, null) } }, null));
        // The stopping distance is half of PlotOffset.
        playerScript.GetComponent<NavMeshAgent>().stoppingDistance = 0.5f * PlotOffset;
    }

    public void Unload()
    {
        // Clears the static Instance and sets the Unloading flag.
        Unloading = true;
        Instance = null;
    }
    /// <summary>
    /// Does nothing when there is no current simulation, and throws for uid 0. An existing entity
    /// with that uid is reused, so SpawnerId only applies when a new entity is created. The
    /// interactable and the entity are then linked both ways before the prefab loads.
    /// </summary>
    internal void SpawnEntity(InteractableData interactableData, long entityUid, long SpawnerId = 0)
    {
        if (CurrentSimulation != null)
        {
            if (entityUid == 0)
            {
                throw new Exception("Entity should have uid!");
            }
            BaseEntity baseEnt = BaseEntity.BaseEntityById[interactableData.BaseId];
            var ent = CurrentSimulation.EntitiesById.ContainsKey(entityUid) ? CurrentSimulation.EntitiesById[entityUid] : null;
            if (ent == null)
            {
                ent = new Entity(baseEnt, entityUid, null, null, null) {SpawnerId = SpawnerId};
                CurrentSimulation.AddEntity(ent);
            }
            EntityToInteractable[ent] = interactableData;
            interactableData.Entity = ent;
            interactableData.LoadPrefab();
        }
    }

    private void WriteTime(string label)
    {
        // Logs the milliseconds since the previous call, then resets the reference time.
        Debug.Log($"PerfTime {(DateTime.Now-_last).TotalMilliseconds} {label}");
        _last = DateTime.Now;
    }
}
