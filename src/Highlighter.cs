/*
 * Finds the plot tile under the mouse cursor, or in front of the player when a gamepad is active,
 * and marks it with a placement highlight: four border strips around a footprint plus a tinted
 * preview of an equipped placeable item. The static FindHoverPlot reads this component's collider
 * lists through the Instance set in Start and returns a HoverPlotData for the chosen cell, or
 * null. PlayerUpdate takes that result and rebuilds the box only when the item, rotation,
 * footprint, wall side, wall permission or hovered entity changes; otherwise it just moves and
 * recolors the box. It also calls Highlight and ClearHighlight on the hovered interactable's
 * Highlighted components.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SocialSimulator.Data;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using Random = UnityEngine.Random;

/// <summary>
/// Start reads a Camera from the same GameObject. The three public lists are replaced with fresh
/// ones in Start, so anything assigned to them in the inspector is discarded.
/// </summary>
public class Highlighter : MonoBehaviour
{
    private Camera _camera;

    /// <summary>
    /// Highlighted components lit on the last PlayerUpdate. Each update builds a new set; any
    /// member missing from the new set gets ClearHighlight before the list is replaced.
    /// </summary>
    public List<Highlighted> _highlighted;

    /// <summary>
    /// Cleared in PlayerUpdate once the menu, fade and cutscene checks pass, and then holds
    /// HighlightBox only when a target was shown. When those checks fail it keeps whatever it held
    /// before.
    /// </summary>
    public List<GameObject> Plots;

    /// <summary>
    /// Emptied at the start of every PlayerUpdate while GameData.Instance exists. It then gets at
    /// most one entry: the interactable mapped to the hovered entity, when that entity qualifies
    /// for highlighting.
    /// </summary>
    public List<InteractableData> EntityHighlighted;

    /// <summary>
    /// Prefab for one edge strip. PlayerUpdate instantiates it four times under HighlightBox and
    /// stretches each copy along one side of the footprint.
    /// </summary>
    public GameObject Border;

    /// <summary>
    /// Written to each border renderer's _BaseColor when placement is allowed; HoverNo is written
    /// when it is refused.
    /// </summary>
    public Color HoverYes;

    public Color HoverNo;

    /// <summary>
    /// Hits on this collider, on any entry of GroundColliders or on any TerrainCollider count as
    /// ground in the mouse path of FindHoverPlot. Their hit point is then mapped onto a plot grid.
    /// </summary>
    public Collider GroundCollider;

    public Collider[] GroundColliders;

    /// <summary>
    /// Pairs a collider with a wall side (Wall) and the id of the plot it belongs to (Plot). Only
    /// consulted when FindHoverPlot is called with includeWalls.
    /// </summary>
    public WallColliderInfo[] WallColliders;

    /// <summary>
    /// Assigned to each preview renderer. The per-renderer copy then made keeps the original
    /// texture and _Saturation and receives the _LerpColor tint.
    /// </summary>
    public Material PreviewMaterial;

    /// <summary>
    /// Written to the preview materials' _LerpColor for allowed and for refused placement.
    /// MaterialLerp is written to _LerpX in both cases.
    /// </summary>
    public Color MaterialYes;

    public Color MaterialNo;

    public float MaterialLerp;

    /// <summary>
    /// A preview renderer whose original shader equals any entry here gets specialPreviewMaterial
    /// instead of PreviewMaterial.
    /// </summary>
    public Shader[] specialShaders;

    public Material specialPreviewMaterial;

    private void Start()
    {
        // FindHoverPlot is static and reaches WallColliders and GroundColliders through this
        // reference, so its mouse path needs Start to have run. If several Highlighters exist, the
        // last one to start is the one used.
        Instance = this;

        _camera = GetComponent<Camera>();

        _highlighted = new List<Highlighted>();
        EntityHighlighted = new List<InteractableData>();
        // Created here because the first rebuild in PlayerUpdate iterates this list before any
        // preview exists. _renderers is left null, which is why the tear-down checks it.
        _materials = new List<Material>();

        Plots = new List<GameObject>();
    }

    /// <summary>
    /// Returns the plot cell the player is pointing at, or null. The mouse path casts a ray through
    /// the cursor and walks the hits nearest first. The gamepad path builds a point in front of the
    /// player and nudges it with both sticks. includeWalls lets wall colliders target a wall side.
    /// ignoreEmptyWall skips wall slots that hold no wall, and in the mouse path it also lets a
    /// wall hit fall back to the floor cell under it.
    /// </summary>
    public static HoverPlotData FindHoverPlot(bool includeWalls = false, bool ignoreEmptyWall = false)
    {
        if (!GameInputManager.GamepadActive)
        {
            // The ray comes from HideBlocking.CurrentCamera, not from the Camera stored in Start.
            Camera camera = HideBlocking.CurrentCamera;

            var ray = camera.ScreenPointToRay(Mouse.current.position.ReadValue());
            // RaycastAll gives no guaranteed order, so the loop below sorts the hits by distance
            // from the camera before any of them is inspected.
            RaycastHit[] raycastHits = Physics.RaycastAll(ray);

            float[] dist = new float[raycastHits.Length];
            RaycastHit[] hits = new RaycastHit[raycastHits.Length];
            // Insertion by carrying. Each new hit is compared with every earlier slot; whenever a
            // slot is farther, the two swap and the farther one is carried on, ending up in slot
            // x. Distances 5, 2, 8: x=0 stores 5; x=1 swaps 2 into slot 0 and carries 5 into slot
            // 1; x=2 finds nothing farther. The result is 2, 5, 8.
            for (int x = 0; x < raycastHits.Length; x++)
            {
                var hit = raycastHits[x];
                var mag = Vector3.Distance(camera.transform.position, raycastHits[x].point);

                // Sort
                for (int y = 0; y < x; y++)
                {
                    if (dist[y] > mag)
                    {
                        var temp = dist[y];
                        dist[y] = mag;
                        mag = temp;

                        var tempH = hits[y];
                        hits[y] = hit;
                        hit = tempH;
                    }
                }

                hits[x] = hit;
                dist[x] = mag;
            }

            // Everything below reads GameData. Without it the mouse path returns null without
            // looking at any hit.
            if (GameData.Instance != null)
            {
                // Hits are visited nearest first. The first hit that yields a cell returns; a hit
                // that matches no plot falls through to the next, farther one.
                foreach (var hit in hits)
                {
                    WallColliderInfo wallFacing = null;
                    // Wall colliders are matched only when the caller asks for them. Otherwise a
                    // wall hit is handled like any other collider and, not being ground, is passed
                    // over.
                    if (includeWalls && Instance.WallColliders != null)
                    {
                        foreach (var item in Instance.WallColliders)
                        {
                            if (hit.collider == item.Collider)
                            {
                                wallFacing = item;
                                break;
                            }
                        }
                    }

                    bool ground = false;
                    if (wallFacing == null)
                    {

                        // An interactable entity with no SpawnerPlot ends the whole search with
                        // break, so the method returns null instead of reaching ground behind it.
                        // Plot-owned entities are passed over, so the ground under them is found.
                        var inter = hit.collider.GetComponentInParent<Interactable>();
                        if (GameData.Instance != null && inter != null && inter.Data != null && inter.Data.Entity is not null && inter.Data.Entity.SpawnerPlot is null)
                        {
                            break;
                        }

                        if (Instance.GroundColliders != null)
                        {
                            for (int x = 0; x < Instance.GroundColliders.Length; x++)
                            {
                                if (hit.collider == Instance.GroundColliders[x])
                                {
                                    ground = true;
                                    break;
                                }
                            }
                        }
                    }

                    // Only wall, ground or terrain hits are mapped onto a grid.
                    if (wallFacing != null || ground || hit.collider == Instance.GroundCollider || hit.collider is TerrainCollider)
                    {
                        if (GameData.Instance != null)
                        {
                            var spawnIds = GameData.Instance.GetComponent<SpawnIds>();
                            var scene = GameData.Instance._atlas.CurrentScene;
                            // A scene name containing ':' is read as scene:userId. The part before
                            // the first colon is matched against SpawnIds entries, and the part
                            // after it is parsed as the owner id. If that parse fails, TryParse
                            // leaves userId at 0.
                            var isUserScene = GameData.Instance._atlas.CurrentScene.Contains(":");
                            var userId = -1L;
                            if (isUserScene)
                            {
                                scene = GameData.Instance._atlas.CurrentScene.Substring(0, GameData.Instance._atlas.CurrentScene.IndexOf(":"));
                                long.TryParse(GameData.Instance._atlas.CurrentScene.Substring(GameData.Instance._atlas.CurrentScene.IndexOf(":") + 1), out userId);
                            }

                            foreach (var spawnInfo in spawnIds.Infos)
                            {
                                if (scene == spawnInfo.Scene)
                                {
                                    foreach (var plot in GameData.Instance.CurrentSimulation.Plots)
                                    {
                                        // In an owner scene a plot is picked by its ParentEntity's
                                        // UId. Otherwise it is picked by whether its first id
                                        // equals the spawn entry's FirstSpawnId.
                                        if ((isUserScene ? (plot.ParentEntity != null && plot.ParentEntity.UId == userId) : plot.GetFirstId() == spawnInfo.FirstSpawnId))
                                        {
                                            // The wall path runs only when the hit wall belongs to
                                            // this plot. A wall of another plot goes on to the
                                            // floor lookup if ignoreEmptyWall is set, or else to
                                            // the next plot.
                                            if (wallFacing != null && wallFacing.Plot == plot.Base.Id)
                                            {
                                                // Resolves the entity the equipped item would place.
                                                // Placeable items name it in Values[EntityId].
                                                // PreviewPlaceable items store, under PreviewEntity,
                                                // the name of another Values key, and that key's
                                                // value is the id. Any other item leaves ent null,
                                                // which later means an existing wall is targeted as
                                                // is.
                                                var placingItem = GameData.Instance.GetEquippedItem();
                                                BaseEntity ent = null;
                                                if (placingItem != null && placingItem.BaseItem.Tags.Contains("Placeable"))
                                                {
                                                    ent = BaseEntity.BaseEntityById[long.Parse(placingItem.BaseItem.Values["EntityId"])];
                                                }
                                                else if (placingItem != null && placingItem.BaseItem.Tags.Contains("PreviewPlaceable"))
                                                {
                                                    ent = BaseEntity.BaseEntityById[long.Parse(placingItem.BaseItem.Values[placingItem.BaseItem.Values["PreviewEntity"]])];
                                                }

                                                bool offsetPreview = ent != null && ent.Tags.Contains("OffsetPreview");
                                                bool offsetPreviewX = ent != null && ent.Tags.Contains("OffsetPreviewX");
                                                bool offsetPreviewCenter = ent is not null && ent.Tags.Contains("OffsetPreviewCenter");
                                                // PlotOffset is the world size of one grid tile;
                                                // world offsets are divided by it to get indices.
                                                float sc = GameData.Instance.PlotOffset;

                                                // offset is the hit point relative to the plot
                                                // origin. World z gives the column (the first
                                                // Entities index) and world x gives the row.
                                                // OffsetPreview moves both back half a tile, and
                                                // OffsetPreviewX moves the row back another half.
                                                // With sc=2 and offset.z=4.6, 2.3 gives column 2, or
                                                // 1.8 gives column 1 with OffsetPreview. The int
                                                // cast truncates toward zero, so offsets between -sc
                                                // and 0 still land on index 0.
                                                var offset = hit.point - spawnInfo.Position;
                                                int centerPCol = (int)((offset.z / sc) - (offsetPreview ? 0.5f : 0.0f));
                                                int centerPRow = (int)(((offset.x / sc) - (offsetPreview ? 0.5f : 0.0f)) - (offsetPreviewX ? 0.5f : 0.0f));

                                                // Check for a wall facing side
                                                if (wallFacing.Wall == 0 && plot.Entities.Length > centerPCol && centerPCol >= 0 && plot.Entities[centerPCol] is not null)
                                                {
                                                    // Find the right bound.
                                                    centerPRow = plot.Base.DimensionX - 1;
                                                    // Wall side 0 snaps to the last occupied row of the
                                                    // column, scanning down from DimensionX-1. An empty
                                                    // column ends the scan at -1, which the bounds check
                                                    // below rejects.
                                                    for (; centerPRow >= 0 && plot.Entities[centerPCol][centerPRow] is null; centerPRow--)
                                                    {
                                                        // Find the right most bound.
                                                    }
                                                }
                                                else if (wallFacing.Wall == 1 && plot.Entities[0].Length > centerPRow && centerPRow >= 0)
                                                {
                                                    // Find the back bound.
                                                    centerPCol = 0;
                                                    // Wall side 1 snaps to the first occupied column of
                                                    // the row, scanning up from 0. The entry guard
                                                    // checks the row against column 0's length. Running
                                                    // past every column leaves centerPCol at DimensionZ.
                                                    for (; centerPCol < plot.Base.DimensionZ && plot.Entities[centerPCol][centerPRow] is null; centerPCol++)
                                                    {
                                                        // Find the back bound.
                                                    }
                                                }
                                                else if (wallFacing.Wall == 2 && plot.Entities.Length > centerPCol && centerPCol >= 0 && plot.Entities[centerPCol] is not null)
                                                {
                                                    // Find the back bound
                                                    centerPRow = 0;
                                                    // Wall side 2 snaps to the first occupied row of the
                                                    // column, scanning up from 0. Sides 0 and 2
                                                    // therefore take opposite ends of the row range,
                                                    // matching the +x and -x shifts PlayerUpdate gives
                                                    // the box for those sides.
                                                    for (; centerPRow < plot.Base.DimensionX && plot.Entities[centerPCol][centerPRow] is null; centerPRow++)
                                                    {
                                                        // Find the back bound
                                                    }
                                                }

                                                // Every wall and floor lookup below needs an
                                                // in-range cell that holds an entity. Otherwise this
                                                // plot yields nothing from the wall path.
                                                if (plot.Entities.Length > centerPCol && centerPCol >= 0 && plot.Entities[centerPCol] is not null && plot.Entities[centerPCol].Length > centerPRow && centerPRow >= 0 && plot.Entities[centerPCol][centerPRow] is not null)
                                                {
                                                    // dim is the pivot cell of the possibly multi-tile
                                                    // entity covering this cell. floorDim is the same
                                                    // for the floor layer, or (0,0) when there is no
                                                    // floor entity.
                                                    var dim = plot.GetDimensionFromId(plot.Entities[centerPCol][centerPRow].UId);
                                                    var floorDim = (plot.Floor[centerPCol][centerPRow] is not null ? plot.GetDimensionFromIdFloor(plot.Floor[centerPCol][centerPRow].UId) : new Dim2(0, 0));
                                                    // GetWallIndexFromDimension turns a side and cell
                                                    // into a wall slot index, with -1 meaning there is
                                                    // no slot. Walls[index] is the wall already in that
                                                    // slot, if any.
                                                    var wallIndex = plot.GetWallIndexFromDimension(wallFacing.Wall, centerPRow, centerPCol);
                                                    var wallLookUp = wallIndex != -1 ? plot.Walls[wallIndex] : null;


                                                    // With ignoreEmptyWall set, an empty wall slot
                                                    // produces nothing here and control falls through to
                                                    // the floor lookup below.
                                                    if (ignoreEmptyWall == false || wallLookUp != null)
                                                    {
                                                        // Pointing at an existing wall with nothing
                                                        // placeable equipped targets that wall itself. Its
                                                        // own slot index and pivot are used, with x and z
                                                        // swapped into the cell's column/row order.
                                                        if (wallLookUp != null && ent is null)
                                                        {
                                                            wallIndex = (int)plot.GetWallIndexFromId(wallLookUp.UId);
                                                            dim = plot.GetDimensionFromIdWall(wallLookUp.UId);
                                                            dim = new Dim2(dim.z, dim.x);
                                                        }
                                                        else
                                                        {
                                                            // Otherwise the cell is moved to the slot's own
                                                            // coordinates from GetDimensionFromWallIndex, and
                                                            // the swapped pair becomes the pivot.
                                                            dim = plot.GetDimensionFromWallIndex(wallIndex);

                                                            centerPRow = dim.z;
                                                            centerPCol = dim.x;

                                                            dim = new Dim2(dim.z, dim.x);
                                                        }

                                                        // Z is the center's row
                                                        // X is the center's col
                                                        // So as in the wall placed will be for the center's row, but flipped. A col wall.
                                                        // And the opposite for x

                                                        return new HoverPlotData()
                                                        {
                                                            WallFacing = wallFacing.Wall,
                                                            WallIndex = wallIndex,
                                                            WallAllowed = !plot.Base.RemovedCoordinatesWall.Contains(wallIndex),
                                                            Entity = plot.Entities[centerPCol][centerPRow],
                                                            FloorEntity = plot.Floor[centerPCol][centerPRow],
                                                            WallEntity = wallLookUp,
                                                            X = centerPCol,
                                                            Z = centerPRow,
                                                            MidX = (int)((offset.z - (sc * 0.5f)) / sc),
                                                            MidZ = (int)((offset.x - (sc * 0.5f)) / sc),
                                                            PivotX = dim.x,
                                                            PivotZ = dim.z,
                                                            FloorPivotX = floorDim.x,
                                                            FloorPivotZ = floorDim.z,
                                                            Plot = plot,
                                                            Offset = offset,
                                                            PlotPosition = spawnInfo.Position,
                                                        };
                                                    }
                                                }
                                            }

                                            // Floor lookup. It runs for non-wall hits and, with
                                            // ignoreEmptyWall, also after a wall hit gave no
                                            // result. The result sets no wall fields, so
                                            // WallFacing keeps HoverPlotData's default.
                                            if (ignoreEmptyWall || wallFacing == null)
                                            {
                                                // Item resolution and grid mapping are the same as
                                                // in the wall path, but without snapping to a grid
                                                // end.
                                                var placingItem = GameData.Instance.GetEquippedItem();
                                                BaseEntity ent = null;
                                                if (placingItem != null && placingItem.BaseItem.Tags.Contains("Placeable"))
                                                {
                                                    ent = BaseEntity.BaseEntityById[long.Parse(placingItem.BaseItem.Values["EntityId"])];
                                                }
                                                else if (placingItem != null && placingItem.BaseItem.Tags.Contains("PreviewPlaceable"))
                                                {
                                                    ent = BaseEntity.BaseEntityById[long.Parse(placingItem.BaseItem.Values[placingItem.BaseItem.Values["PreviewEntity"]])];
                                                }

                                                bool offsetPreview = ent != null && ent.Tags.Contains("OffsetPreview");
                                                bool offsetPreviewX = ent != null && ent.Tags.Contains("OffsetPreviewX");
                                                bool offsetPreviewCenter = ent is not null && ent.Tags.Contains("OffsetPreviewCenter");
                                                float sc = GameData.Instance.PlotOffset;

                                                var offset = hit.point - spawnInfo.Position;
                                                int centerPCol = (int)((offset.z / sc) - (offsetPreview ? 0.5f : 0.0f));
                                                int centerPRow = (int)(((offset.x / sc) - (offsetPreview ? 0.5f : 0.0f)) - (offsetPreviewX ? 0.5f : 0.0f));

                                                // A cell outside the grid or without an entity gives
                                                // nothing for this plot; the loops then try other
                                                // plots and farther hits.
                                                if (plot.Entities.Length > centerPCol && centerPCol >= 0 && plot.Entities[centerPCol] is not null && plot.Entities[centerPCol].Length > centerPRow && centerPRow >= 0 && plot.Entities[centerPCol][centerPRow] is not null)
                                                {
                                                    var dim = plot.GetDimensionFromId(plot.Entities[centerPCol][centerPRow].UId);
                                                    var floorDim = (plot.Floor[centerPCol][centerPRow] is not null ? plot.GetDimensionFromIdFloor(plot.Floor[centerPCol][centerPRow].UId) : new Dim2(0, 0));

                                                    // MidX and MidZ are the indices after moving back
                                                    // half a tile. With sc=2 and offset.z=4.6,
                                                    // (4.6-1)/2=1.8 gives MidX 1 while X is 2.
                                                    // PlayerUpdate uses them instead of X and Z for
                                                    // OffsetPreview items.
                                                    return new HoverPlotData()
                                                    {
                                                        Entity = plot.Entities[centerPCol][centerPRow],
                                                        FloorEntity = plot.Floor[centerPCol][centerPRow],
                                                        X = centerPCol,
                                                        Z = centerPRow,
                                                        MidX = (int)((offset.z - (sc * 0.5f)) / sc),
                                                        MidZ = (int)((offset.x - (sc * 0.5f)) / sc),
                                                        PivotX = dim.x,
                                                        PivotZ = dim.z,
                                                        FloorPivotX = floorDim.x,
                                                        FloorPivotZ = floorDim.z,
                                                        Plot = plot,
                                                        Offset = offset,
                                                        PlotPosition = spawnInfo.Position,
                                                    };
                                                }


                                            }
                                        }
                                    }
                                }
                            }

                        }
                    }
                }
            }
        }
        else
        {
            // Gamepad path: nothing is ray cast. A target point is built from the player's last
            // known location, so this path needs both a player location and a spawn entry for the
            // current scene.
            var spawnIds = GameData.Instance.GetComponent<SpawnIds>();
            foreach (var spawnInfo in spawnIds.Infos)
            {
                if (GameData.Instance._atlas.CurrentScene.Split(':')[0] == spawnInfo.Scene)
                {
                    if (GameData.Instance.PlayerCharacter.Location.LastKnownLocation != null)
                    {
                        var scene = GameData.Instance._atlas.CurrentScene;
                        var isUserScene = GameData.Instance._atlas.CurrentScene.Contains(":");
                        var userId = -1L;
                        if (isUserScene)
                        {
                            scene = GameData.Instance._atlas.CurrentScene.Substring(0, GameData.Instance._atlas.CurrentScene.IndexOf(":"));
                            long.TryParse(GameData.Instance._atlas.CurrentScene.Substring(GameData.Instance._atlas.CurrentScene.IndexOf(":") + 1), out userId);
                        }

                        // The plot choice and item resolution follow the mouse path.
                        foreach (var plot in GameData.Instance.CurrentSimulation.Plots)
                        {
                            if ((isUserScene ? (plot.ParentEntity != null && plot.ParentEntity.UId == userId) : plot.GetFirstId() == spawnInfo.FirstSpawnId))
                            {
                                var placingItem = GameData.Instance.GetEquippedItem();
                                BaseEntity ent = null;
                                if (placingItem != null && placingItem.BaseItem.Tags.Contains("Placeable"))
                                {
                                    ent = BaseEntity.BaseEntityById[long.Parse(placingItem.BaseItem.Values["EntityId"])];
                                }
                                else if (placingItem != null && placingItem.BaseItem.Tags.Contains("PreviewPlaceable"))
                                {
                                    ent = BaseEntity.BaseEntityById[long.Parse(placingItem.BaseItem.Values[placingItem.BaseItem.Values["PreviewEntity"]])];
                                }

                                bool offsetPreview = ent != null && ent.Tags.Contains("OffsetPreview");
                                bool offsetPreviewX = ent != null && ent.Tags.Contains("OffsetPreviewX");
                                float sc = GameData.Instance.PlotOffset;

                                Vector3 pos = GameData.Instance.PlayerCharacter.Location.LastKnownLocation.ToVector3();
                                Vector3 orgPos = pos;

                                // The target starts offsetX world units from the player on both x
                                // and z. offsetX is 0.5, or 1.5 for WallPlaceable items.
                                float offsetX = 0.5f;
                                if (placingItem is not null && placingItem.BaseItem.Tags.Contains("WallPlaceable"))
                                {
                                    offsetX = 1.5f;
                                }

                                var isPlayer = GameData.Instance.PlayerScript();

                                // The x sign of that diagonal follows FrontCharacterScale.flip,
                                // and the z sign follows whether FrontWalk is active in the
                                // hierarchy.
                                Vector3 direction = pos + new Vector3(isPlayer.FrontCharacterScale.flip ? offsetX : -offsetX, 0, isPlayer.FrontWalk.activeInHierarchy ? offsetX : -offsetX);

                                Vector2 leftStick = GameInputManager.LeftStick;
                                // The left stick shifts the point by a quarter of its value and
                                // the right stick by twice its value, both subtracted. Player at
                                // (10,0,10), flip on, FrontWalk active, offsetX 0.5 gives
                                // (10.5,0,10.5). Left stick (1,0) then gives (10.25,0,10.5). Right
                                // stick (0,1) then gives (10.25,0,8.5).
                                Vector3 position = direction - new Vector3(leftStick.x, 0.0f, leftStick.y) * 0.25f;
                                Vector2 rightStick = GameInputManager.RightStick;
                                Vector3 a = position - new Vector3(rightStick.x, 0.0f, rightStick.y) * 2f;
                                // dirFrom is the point's offset from the player. Its x sign
                                // chooses between the top and bottom wall cases below.
                                Vector3 dirFrom = a - orgPos;

                                var dist = a - spawnInfo.Position;
                                int centerPCol = (int)((dist.z / sc) - (offsetPreview ? 0.5f : 0.0f));
                                int centerPRow = (int)(((dist.x / sc) - (offsetPreview ? 0.5f : 0.0f)) - (offsetPreviewX ? 0.5f : 0.0f));

                                // Inside the grid on an occupied cell the result is a floor
                                // target, as in the mouse path.
                                if (plot.Entities.Length > centerPCol && centerPCol >= 0 && plot.Entities[centerPCol] is not null && plot.Entities[centerPCol].Length > centerPRow && centerPRow >= 0 && plot.Entities[centerPCol][centerPRow] is not null)
                                {
                                    var dim = plot.GetDimensionFromId(plot.Entities[centerPCol][centerPRow].UId);
                                    var floorDim = (plot.Floor[centerPCol][centerPRow] is not null ? plot.GetDimensionFromIdFloor(plot.Floor[centerPCol][centerPRow].UId) : new Dim2(0, 0));

                                    return new HoverPlotData()
                                    {
                                        Entity = plot.Entities[centerPCol][centerPRow],
                                        FloorEntity = plot.Floor[centerPCol][centerPRow],
                                        X = centerPCol,
                                        Z = centerPRow,
                                        MidX = (int)((dist.z - (sc * 0.5f)) / sc),
                                        MidZ = (int)((dist.x - (sc * 0.5f)) / sc),
                                        PivotX = dim.x,
                                        PivotZ = dim.z,
                                        FloorPivotX = floorDim.x,
                                        FloorPivotZ = floorDim.z,
                                        Plot = plot,
                                        Offset = dist,
                                        PlotPosition = spawnInfo.Position,
                                    };
                                }
                                else if (plot.Base.HasWalls && centerPCol < 0)
                                {
                                    // Left walls
                                    if (centerPCol < 0) { centerPCol = 0; }
                                    else if (centerPCol >= plot.Entities.Length) { centerPCol = plot.Entities.Length - 1; }
                                    // A negative column lands on wall side 1. Both indices are
                                    // clamped into the grid, so the edge cell supplies the entity
                                    // and the wall slot.
                                    if (centerPRow < 0) { centerPRow = 0; }
                                    else if (centerPRow >= plot.Entities[centerPCol].Length) { centerPRow = plot.Entities[centerPCol].Length - 1; }

                                    // An empty edge cell moves on to the next plot instead of
                                    // returning.
                                    if (plot.Entities[centerPCol][centerPRow] is null) { continue; }
                                    var dim = plot.GetDimensionFromId(plot.Entities[centerPCol][centerPRow].UId);
                                    var floorDim = plot.Floor[centerPCol][centerPRow] is not null ? plot.GetDimensionFromIdFloor(plot.Floor[centerPCol][centerPRow].UId) : (new Dim2(0, 0));
                                    var wallIndex = plot.GetWallIndexFromDimension(1, centerPRow, centerPCol);
                                    var wallLookUp = wallIndex != -1 ? plot.Walls[wallIndex] : null;

                                    // With ignoreEmptyWall, a slot without a wall also moves on to
                                    // the next plot.
                                    if (ignoreEmptyWall && wallLookUp is null) { continue; }


                                    // As in the mouse path, with nothing placeable equipped an
                                    // existing wall's own index and swapped pivot are used.
                                    if (wallLookUp is not null && ent is null)
                                    {
                                        wallIndex = (int)plot.GetWallIndexFromId(wallLookUp.UId);
                                        dim = plot.GetDimensionFromIdWall(wallLookUp.UId);
                                        dim = new Dim2(dim.z, dim.x);
                                    }

                                    return new HoverPlotData()
                                    {
                                        WallFacing = 1,
                                        WallIndex = wallIndex,
                                        WallAllowed = !plot.Base.RemovedCoordinatesWall.Contains(wallIndex),
                                        Entity = plot.Entities[centerPCol][centerPRow],
                                        FloorEntity = plot.Floor[centerPCol][centerPRow],
                                        WallEntity = wallLookUp,
                                        X = centerPCol,
                                        Z = centerPRow,
                                        MidX = (int)((dist.z - (sc * 0.5f)) / sc),
                                        MidZ = (int)((dist.x - (sc * 0.5f)) / sc),
                                        PivotX = dim.x,
                                        PivotZ = dim.z,
                                        FloorPivotX = floorDim.x,
                                        FloorPivotZ = floorDim.z,
                                        Plot = plot,
                                        Offset = dist,
                                        PlotPosition = spawnInfo.Position,
                                    };
                                }
                                else if (plot.Base.HasWalls && centerPRow < 0 && dirFrom.x < 0)
                                {
                                    // Top walls
                                    if (centerPCol < 0) { centerPCol = 0; }
                                    else if (centerPCol >= plot.Entities.Length) { centerPCol = plot.Entities.Length - 1; }
                                    // A negative row, with the point on the player's -x side
                                    // (dirFrom.x < 0), maps to wall side 2. Clamping and slot
                                    // lookup match the side-1 case.
                                    if (centerPRow < 0) { centerPRow = 0; }
                                    else if (centerPRow >= plot.Entities[centerPCol].Length) { centerPRow = plot.Entities[centerPCol].Length - 1; }

                                    if (plot.Entities[centerPCol][centerPRow] is null) { continue; }
                                    var dim = plot.GetDimensionFromId(plot.Entities[centerPCol][centerPRow].UId);
                                    var floorDim = plot.Floor[centerPCol][centerPRow] is not null ? plot.GetDimensionFromIdFloor(plot.Floor[centerPCol][centerPRow].UId) : (new Dim2(0, 0));
                                    var wallIndex = plot.GetWallIndexFromDimension(2, centerPRow, centerPCol);
                                    var wallLookUp = wallIndex != -1 ? plot.Walls[wallIndex] : null;

                                    if (ignoreEmptyWall && wallLookUp is null) { continue; }


                                    if (wallLookUp is not null && ent is null)
                                    {
                                        wallIndex = (int)plot.GetWallIndexFromId(wallLookUp.UId);
                                        dim = plot.GetDimensionFromIdWall(wallLookUp.UId);
                                        dim = new Dim2(dim.z, dim.x);
                                    }

                                    return new HoverPlotData()
                                    {
                                        WallFacing = 2,
                                        WallIndex = wallIndex,
                                        WallAllowed = !plot.Base.RemovedCoordinatesWall.Contains(wallIndex),
                                        Entity = plot.Entities[centerPCol][centerPRow],
                                        FloorEntity = plot.Floor[centerPCol][centerPRow],
                                        WallEntity = wallLookUp,
                                        X = centerPCol,
                                        Z = centerPRow,
                                        MidX = (int)((dist.z - (sc * 0.5f)) / sc),
                                        MidZ = (int)((dist.x - (sc * 0.5f)) / sc),
                                        PivotX = dim.x,
                                        PivotZ = dim.z,
                                        FloorPivotX = floorDim.x,
                                        FloorPivotZ = floorDim.z,
                                        Plot = plot,
                                        Offset = dist,
                                        PlotPosition = spawnInfo.Position,
                                    };
                                }
                                else if (plot.Base.HasWalls && 0 <= centerPCol && centerPCol < plot.Entities.Length && plot.Entities[centerPCol] is not null && centerPRow >= plot.Entities[centerPCol].Length && dirFrom.x > 0)
                                {
                                    // Bottom walls
                                    if (centerPCol < 0) { centerPCol = 0; }
                                    else if (centerPCol >= plot.Entities.Length) { centerPCol = plot.Entities.Length - 1; }
                                    // A row past the end of an in-range column, with the point on
                                    // the player's +x side (dirFrom.x > 0), maps to wall side 0.
                                    // An empty edge cell, or an empty slot under ignoreEmptyWall,
                                    // just leaves this branch without a continue.
                                    if (centerPRow < 0) { centerPRow = 0; }
                                    else if (centerPRow >= plot.Entities[centerPCol].Length) { centerPRow = plot.Entities[centerPCol].Length - 1; }

                                    if (plot.Entities[centerPCol][centerPRow] is not null)
                                    {
                                        var dim = plot.GetDimensionFromId(plot.Entities[centerPCol][centerPRow].UId);
                                        var floorDim = plot.Floor[centerPCol][centerPRow] is not null ? plot.GetDimensionFromIdFloor(plot.Floor[centerPCol][centerPRow].UId) : (new Dim2(0, 0));
                                        var wallIndex = plot.GetWallIndexFromDimension(0, centerPRow, centerPCol);
                                        var wallLookUp = wallIndex != -1 ? plot.Walls[wallIndex] : null;


                                        if (ignoreEmptyWall == false || wallLookUp != null)
                                        {
                                            if (wallLookUp is not null && ent is null)
                                            {
                                                wallIndex = (int)plot.GetWallIndexFromId(wallLookUp.UId);
                                                dim = plot.GetDimensionFromIdWall(wallLookUp.UId);
                                                dim = new Dim2(dim.z, dim.x);
                                            }

                                            return new HoverPlotData()
                                            {
                                                WallFacing = 0,
                                                WallIndex = wallIndex,
                                                WallAllowed = !plot.Base.RemovedCoordinatesWall.Contains(wallIndex),
                                                Entity = plot.Entities[centerPCol][centerPRow],
                                                FloorEntity = plot.Floor[centerPCol][centerPRow],
                                                WallEntity = wallLookUp,
                                                X = centerPCol,
                                                Z = centerPRow,
                                                MidX = (int)((dist.z - (sc * 0.5f)) / sc),
                                                MidZ = (int)((dist.x - (sc * 0.5f)) / sc),
                                                PivotX = dim.x,
                                                PivotZ = dim.z,
                                                FloorPivotX = floorDim.x,
                                                FloorPivotZ = floorDim.z,
                                                Plot = plot,
                                                Offset = dist,
                                                PlotPosition = spawnInfo.Position,
                                            };
                                        }
                                    }
                                }
                            }
                        }

                    }
                }
            }

            // Second pass over the same spawn entries, reached only when the first pass returned
            // nothing. It drops the dirFrom.x conditions on the top and bottom wall cases. It
            // picks plots by ParentEntity whenever the plot has one, instead of going by whether
            // the scene name holds an owner id.
            foreach (var spawnInfo in spawnIds.Infos)
            {
                if (GameData.Instance._atlas.CurrentScene.Split(':')[0] == spawnInfo.Scene)
                {
                    if (GameData.Instance.PlayerCharacter.Location.LastKnownLocation != null)
                    {
                        var scene = GameData.Instance._atlas.CurrentScene;
                        var isUserScene = GameData.Instance._atlas.CurrentScene.Contains(":");
                        var userId = -1L;
                        if (isUserScene)
                        {
                            scene = GameData.Instance._atlas.CurrentScene.Substring(0, GameData.Instance._atlas.CurrentScene.IndexOf(":"));
                            long.TryParse(GameData.Instance._atlas.CurrentScene.Substring(GameData.Instance._atlas.CurrentScene.IndexOf(":") + 1), out userId);
                        }

                        foreach (var plot in GameData.Instance.CurrentSimulation.Plots)
                        {
                            // A plot with a ParentEntity matches by that entity's UId. A plot
                            // without one matches by its first id, whatever the scene name holds.
                            if ((plot.ParentEntity != null ? plot.ParentEntity.UId == userId : plot.GetFirstId() == spawnInfo.FirstSpawnId))
                            {
                                var placingItem = GameData.Instance.GetEquippedItem();
                                BaseEntity ent = null;
                                if (placingItem != null && placingItem.BaseItem.Tags.Contains("Placeable"))
                                {
                                    ent = BaseEntity.BaseEntityById[long.Parse(placingItem.BaseItem.Values["EntityId"])];
                                }
                                else if (placingItem != null && placingItem.BaseItem.Tags.Contains("PreviewPlaceable"))
                                {
                                    ent = BaseEntity.BaseEntityById[long.Parse(placingItem.BaseItem.Values[placingItem.BaseItem.Values["PreviewEntity"]])];
                                }

                                bool offsetPreview = ent != null && ent.Tags.Contains("OffsetPreview");
                                bool offsetPreviewX = ent != null && ent.Tags.Contains("OffsetPreviewX");
                                float sc = GameData.Instance.PlotOffset;

                                Vector3 pos = GameData.Instance.PlayerCharacter.Location.LastKnownLocation.ToVector3();
                                Vector3 orgPos = pos;

                                float offsetX = 0.5f;
                                if (placingItem is not null && placingItem.BaseItem.Tags.Contains("WallPlaceable"))
                                {
                                    offsetX = 1.5f;
                                }

                                var isPlayer = GameData.Instance.PlayerScript();

                                Vector3 direction = pos + new Vector3(isPlayer.FrontCharacterScale.flip ? offsetX : -offsetX, 0, isPlayer.FrontWalk.activeInHierarchy ? offsetX : -offsetX);

                                Vector2 leftStick = GameInputManager.LeftStick;
                                Vector3 position = direction - new Vector3(leftStick.x, 0.0f, leftStick.y) * 0.25f;
                                Vector2 rightStick = GameInputManager.RightStick;
                                Vector3 a = position - new Vector3(rightStick.x, 0.0f, rightStick.y) * 2f;
                                Vector3 dirFrom = a - orgPos;

                                var dist = a - spawnInfo.Position;
                                int centerPCol = (int)((dist.z / sc) - (offsetPreview ? 0.5f : 0.0f));
                                int centerPRow = (int)(((dist.x / sc) - (offsetPreview ? 0.5f : 0.0f)) - (offsetPreviewX ? 0.5f : 0.0f));

                                // From here on the cell tests match the first pass; only the top
                                // and bottom wall conditions differ.
                                if (plot.Entities.Length > centerPCol && centerPCol >= 0 && plot.Entities[centerPCol] is not null && plot.Entities[centerPCol].Length > centerPRow && centerPRow >= 0 && plot.Entities[centerPCol][centerPRow] is not null)
                                {
                                    var dim = plot.GetDimensionFromId(plot.Entities[centerPCol][centerPRow].UId);
                                    var floorDim = (plot.Floor[centerPCol][centerPRow] is not null ? plot.GetDimensionFromIdFloor(plot.Floor[centerPCol][centerPRow].UId) : new Dim2(0, 0));

                                    return new HoverPlotData()
                                    {
                                        Entity = plot.Entities[centerPCol][centerPRow],
                                        FloorEntity = plot.Floor[centerPCol][centerPRow],
                                        X = centerPCol,
                                        Z = centerPRow,
                                        MidX = (int)((dist.z - (sc * 0.5f)) / sc),
                                        MidZ = (int)((dist.x - (sc * 0.5f)) / sc),
                                        PivotX = dim.x,
                                        PivotZ = dim.z,
                                        FloorPivotX = floorDim.x,
                                        FloorPivotZ = floorDim.z,
                                        Plot = plot,
                                        Offset = dist,
                                        PlotPosition = spawnInfo.Position,
                                    };
                                }
                                else if (plot.Base.HasWalls && centerPCol < 0)
                                {
                                    // Left walls
                                    if (centerPCol < 0) { centerPCol = 0; }
                                    else if (centerPCol >= plot.Entities.Length) { centerPCol = plot.Entities.Length - 1; }
                                    // A negative column is clamped onto side 1's edge cell, as in
                                    // the first pass.
                                    if (centerPRow < 0) { centerPRow = 0; }
                                    else if (centerPRow >= plot.Entities[centerPCol].Length) { centerPRow = plot.Entities[centerPCol].Length - 1; }

                                    if (plot.Entities[centerPCol][centerPRow] is null) { continue; }
                                    var dim = plot.GetDimensionFromId(plot.Entities[centerPCol][centerPRow].UId);
                                    var floorDim = plot.Floor[centerPCol][centerPRow] is not null ? plot.GetDimensionFromIdFloor(plot.Floor[centerPCol][centerPRow].UId) : (new Dim2(0, 0));
                                    var wallIndex = plot.GetWallIndexFromDimension(1, centerPRow, centerPCol);
                                    var wallLookUp = wallIndex != -1 ? plot.Walls[wallIndex] : null;

                                    if (ignoreEmptyWall && wallLookUp is null) { continue; }


                                    if (wallLookUp is not null && ent is null)
                                    {
                                        wallIndex = (int)plot.GetWallIndexFromId(wallLookUp.UId);
                                        dim = plot.GetDimensionFromIdWall(wallLookUp.UId);
                                        dim = new Dim2(dim.z, dim.x);
                                    }

                                    return new HoverPlotData()
                                    {
                                        WallFacing = 1,
                                        WallIndex = wallIndex,
                                        WallAllowed = !plot.Base.RemovedCoordinatesWall.Contains(wallIndex),
                                        Entity = plot.Entities[centerPCol][centerPRow],
                                        FloorEntity = plot.Floor[centerPCol][centerPRow],
                                        WallEntity = wallLookUp,
                                        X = centerPCol,
                                        Z = centerPRow,
                                        MidX = (int)((dist.z - (sc * 0.5f)) / sc),
                                        MidZ = (int)((dist.x - (sc * 0.5f)) / sc),
                                        PivotX = dim.x,
                                        PivotZ = dim.z,
                                        FloorPivotX = floorDim.x,
                                        FloorPivotZ = floorDim.z,
                                        Plot = plot,
                                        Offset = dist,
                                        PlotPosition = spawnInfo.Position,
                                    };
                                }
                                else if (plot.Base.HasWalls && centerPRow < 0)
                                {
                                    // Top walls
                                    if (centerPCol < 0) { centerPCol = 0; }
                                    else if (centerPCol >= plot.Entities.Length) { centerPCol = plot.Entities.Length - 1; }
                                    // Any negative row reaches side 2 here, whichever way the
                                    // point lies from the player.
                                    if (centerPRow < 0) { centerPRow = 0; }
                                    else if (centerPRow >= plot.Entities[centerPCol].Length) { centerPRow = plot.Entities[centerPCol].Length - 1; }

                                    if (plot.Entities[centerPCol][centerPRow] is null) { continue; }
                                    var dim = plot.GetDimensionFromId(plot.Entities[centerPCol][centerPRow].UId);
                                    var floorDim = plot.Floor[centerPCol][centerPRow] is not null ? plot.GetDimensionFromIdFloor(plot.Floor[centerPCol][centerPRow].UId) : (new Dim2(0, 0));
                                    var wallIndex = plot.GetWallIndexFromDimension(2, centerPRow, centerPCol);
                                    var wallLookUp = wallIndex != -1 ? plot.Walls[wallIndex] : null;

                                    if (ignoreEmptyWall && wallLookUp is null) { continue; }


                                    if (wallLookUp is not null && ent is null)
                                    {
                                        wallIndex = (int)plot.GetWallIndexFromId(wallLookUp.UId);
                                        dim = plot.GetDimensionFromIdWall(wallLookUp.UId);
                                        dim = new Dim2(dim.z, dim.x);
                                    }

                                    return new HoverPlotData()
                                    {
                                        WallFacing = 2,
                                        WallIndex = wallIndex,
                                        WallAllowed = !plot.Base.RemovedCoordinatesWall.Contains(wallIndex),
                                        Entity = plot.Entities[centerPCol][centerPRow],
                                        FloorEntity = plot.Floor[centerPCol][centerPRow],
                                        WallEntity = wallLookUp,
                                        X = centerPCol,
                                        Z = centerPRow,
                                        MidX = (int)((dist.z - (sc * 0.5f)) / sc),
                                        MidZ = (int)((dist.x - (sc * 0.5f)) / sc),
                                        PivotX = dim.x,
                                        PivotZ = dim.z,
                                        FloorPivotX = floorDim.x,
                                        FloorPivotZ = floorDim.z,
                                        Plot = plot,
                                        Offset = dist,
                                        PlotPosition = spawnInfo.Position,
                                    };
                                }
                                else if (plot.Base.HasWalls && 0 <= centerPCol && centerPCol < plot.Entities.Length && plot.Entities[centerPCol] is not null && centerPRow >= plot.Entities[centerPCol].Length)
                                {
                                    // Bottom walls
                                    if (centerPCol < 0) { centerPCol = 0; }
                                    else if (centerPCol >= plot.Entities.Length) { centerPCol = plot.Entities.Length - 1; }
                                    // Any row past the end of an in-range column reaches side 0
                                    // here.
                                    if (centerPRow < 0) { centerPRow = 0; }
                                    else if (centerPRow >= plot.Entities[centerPCol].Length) { centerPRow = plot.Entities[centerPCol].Length - 1; }

                                    if (plot.Entities[centerPCol][centerPRow] is not null)
                                    {
                                        var dim = plot.GetDimensionFromId(plot.Entities[centerPCol][centerPRow].UId);
                                        var floorDim = plot.Floor[centerPCol][centerPRow] is not null ? plot.GetDimensionFromIdFloor(plot.Floor[centerPCol][centerPRow].UId) : (new Dim2(0, 0));
                                        var wallIndex = plot.GetWallIndexFromDimension(0, centerPRow, centerPCol);
                                        var wallLookUp = wallIndex != -1 ? plot.Walls[wallIndex] : null;


                                        if (ignoreEmptyWall == false || wallLookUp != null)
                                        {
                                            if (wallLookUp is not null && ent is null)
                                            {
                                                wallIndex = (int)plot.GetWallIndexFromId(wallLookUp.UId);
                                                dim = plot.GetDimensionFromIdWall(wallLookUp.UId);
                                                dim = new Dim2(dim.z, dim.x);
                                            }

                                            return new HoverPlotData()
                                            {
                                                WallFacing = 0,
                                                WallIndex = wallIndex,
                                                WallAllowed = !plot.Base.RemovedCoordinatesWall.Contains(wallIndex),
                                                Entity = plot.Entities[centerPCol][centerPRow],
                                                FloorEntity = plot.Floor[centerPCol][centerPRow],
                                                WallEntity = wallLookUp,
                                                X = centerPCol,
                                                Z = centerPRow,
                                                MidX = (int)((dist.z - (sc * 0.5f)) / sc),
                                                MidZ = (int)((dist.x - (sc * 0.5f)) / sc),
                                                PivotX = dim.x,
                                                PivotZ = dim.z,
                                                FloorPivotX = floorDim.x,
                                                FloorPivotZ = floorDim.z,
                                                Plot = plot,
                                                Offset = dist,
                                                PlotPosition = spawnInfo.Position,
                                            };
                                        }
                                    }
                                }
                            }
                        }

                    }
                }
            }
        }
        // Reached when no hit or plot produced a cell, or when the mouse path stopped on an
        // interactable not owned by a plot.
        return null;
    }

    /// <summary>
    /// Updates the highlight for one frame from a FindHoverPlot result, which is null when nothing
    /// is targeted. entityHasAction decides whether the hovered entity counts as placeable when
    /// nothing, or a PreviewPlaceable item, is equipped. Destroying and instantiating borders,
    /// preview and materials happens only when cached state shows a change.
    /// </summary>
    public void PlayerUpdate(bool entityHasAction, HoverPlotData entity)
    {
        if (GameData.Instance != null)
        {
            // Cleared even when the checks below fail, so EntityHighlighted never keeps an
            // interactable from an earlier frame.
            EntityHighlighted.Clear();
            // No highlight while a menu is open, a scene is unloading, the screen is fading or a
            // TOTAL cutscene runs. During a PLACEMENT cutscene the highlight runs only in scene
            // Section_02 or once Placed is set. Failing these checks drops to the cleanup at the
            // end.
            if (GameData.Instance.MenuOpen == false && GameData.Instance.UnloadingScene == false && GameData.Instance.Fading == false && GameData.Instance.CutsceneMode != CutsceneMode.TOTAL)
            {
                if (GameData.Instance.CutsceneMode != CutsceneMode.PLACEMENT || (GameData.Instance._atlas.CurrentScene == "Section_02" || GameData.Instance.Placed))
                {
                    List<Highlighted> updatedHighlights = new List<Highlighted>();

                    var stData = GameData.Instance.GetEquippedItem();
                    var placed = stData is not null ? stData.BaseItem : null;

                    // Compared by reference. A new BaseItem works out which entity the item places
                    // and sets _itemChanged so the box is rebuilt. WallPlaceable and Placeable
                    // items read Values[EntityId]; PreviewPlaceable items go through the key named
                    // by PreviewEntity.
                    if (placed != _previousItem)
                    {
                        _itemChanged = true;
                        if (placed is not null && placed.Tags.Contains("WallPlaceable"))
                        {
                            _equippedItemEntity = BaseEntity.BaseEntityById[long.Parse(placed.Values["EntityId"])];
                        }
                        else if (placed is not null && placed.Tags.Contains("Placeable"))
                        {
                            _equippedItemEntity = BaseEntity.BaseEntityById[long.Parse(placed.Values["EntityId"])];
                        }
                        else if (placed is not null && placed.Tags.Contains("PreviewPlaceable"))
                        {
                            _equippedItemEntity = BaseEntity.BaseEntityById[long.Parse(placed.Values[placed.Values["PreviewEntity"]])];
                        }
                        else
                        {
                            _equippedItemEntity = null;
                        }

                        _previousItem = placed;
                    }

                    // A change of wall side forces a rebuild, because showPreview depends on it.
                    // _oldWall starts at 0, so a first target on side 0 does not trigger this.
                    if (entity != null && _oldWall != entity.WallFacing)
                    {
                        _itemChanged = true;
                        _oldWall = entity.WallFacing;
                    }

                    Plots.Clear();
                    // FindHoverPlot only returns results with a non-null Entity, which this
                    // dereferences. Entities tagged NoHighlight are handled like no target.
                    if (entity != null && !entity.Entity.EntityState.Base.Tags.Contains("NoHighlight"))
                    {
                        // isWall marks the item whose BaseItem Id is 2524. For it the box can
                        // follow a wall or floor entity instead of the cell's entity.
                        var isWall = placed is not null && placed.Id == 2524;

                        // hoverOn is normally the cell's entity. For the isWall item over the
                        // plot's DefaultEntity with a floor entity present, the floor entity is
                        // used, and an existing wall in the targeted slot overrides both.
                        var floorInFront = !isWall || entity.Entity.EntityState.Base.Id != entity.Plot.Base.DefaultEntity || entity.FloorEntity == null;
                        var hoverOn = floorInFront ? entity.Entity : entity.FloorEntity;
                        if (isWall && entity.WallEntity != null)
                        {
                            hoverOn = entity.WallEntity;
                        }

                        // Rotation is GameData.ItemRotation while an item is equipped, else the
                        // hovered entity's Rotation status, or 0 if it has none. It selects
                        // per-rotation Values keys. Rotation 2 reads Rotation2 for the layout,
                        // Rotation2X and Rotation2Z for the footprint (1 each if absent) and
                        // Rotation2Degrees for the preview's yaw.
                        var actRot = (_equippedItemEntity != null ? GameData.Instance.ItemRotation : (hoverOn.EntityState.Status.ContainsKey("Rotation") ? (int)hoverOn.EntityState.Status["Rotation"] : 0));
                        var currEntity = _equippedItemEntity != null ? _equippedItemEntity : hoverOn.EntityState.Base;
                        var rotateField = actRot == 0 ? "Rotation0" : ("Rotation" + actRot);
                        var dimensionXField = actRot == 0 ? "Rotation0X" : "Rotation" + actRot + "X";
                        var dimensionZField = actRot == 0 ? "Rotation0Z" : "Rotation" + actRot + "Z";
                        var DimensionX = currEntity.Values.ContainsKey(dimensionXField) ? int.Parse(currEntity.Values[dimensionXField]) : 1;
                        var DimensionZ = currEntity.Values.ContainsKey(dimensionZField) ? int.Parse(currEntity.Values[dimensionZField]) : 1;

                        bool isWallPlaceable = placed is not null && placed.Tags.Contains("WallPlaceable");
                        bool changedViaInput = false;

                        // On a rotation change the existing preview is turned at once, and
                        // changedViaInput forces a rebuild. Without a preview, _oldRotation stays
                        // as it was.
                        if (EntityPreview != null && actRot != _oldRotation)
                        {
                            var fromItemRotField = actRot == 0 ? "Rotation0Degrees" : ("Rotation" + actRot + "Degrees");
                            if (currEntity.Values.ContainsKey(fromItemRotField))
                            {
                                EntityPreview.parent.localRotation = Quaternion.Euler(0, int.Parse(currEntity.Values[fromItemRotField]), 0);
                            }
                            else
                            {
                                EntityPreview.parent.localRotation = Quaternion.identity;
                            }

                            _oldRotation = actRot;
                            changedViaInput = true;
                        }

                        bool offsetPreview = currEntity.Tags.Contains("OffsetPreview");

                        // Box cell. With nothing equipped it follows the pivot of the hovered or
                        // floor entity, so the whole multi-tile entity is framed. With an item it
                        // follows the pointed cell, or MidX/MidZ for OffsetPreview items. xPos
                        // takes the Z-named pivot and zPos the X-named one; the box position later
                        // maps zPos to world x and xPos to world z.
                        var xPos = _equippedItemEntity == null ? (floorInFront ? entity.PivotZ : entity.FloorPivotZ) : (offsetPreview ? entity.MidX : entity.X);
                        var zPos = _equippedItemEntity == null ? (floorInFront ? entity.PivotX : entity.FloorPivotX) : (offsetPreview ? entity.MidZ : entity.Z);
                        // For a plot-owned entity, the pivot's place in the layout string comes
                        // from the index of 'P'. With DimensionX 3, 'P' at index 4 gives column 1,
                        // row 1. PlotTile is the pointed cell's flattened layout index: column
                        // change plus row change times DimensionX.
                        if (hoverOn.SpawnerPlot != null)
                        {
                            var pivot = new Dim2(xPos, zPos);
                            var layout = currEntity.Values.ContainsKey(rotateField) ? currEntity.Values[rotateField] : "P";
                            var curSpot = layout.IndexOf('P') % DimensionX;
                            var curCol = (layout.IndexOf('P') / DimensionX);
                            var colChange = curSpot + entity.Z - pivot.x;
                            var rowChange = curCol + entity.X - pivot.z;

                            var values = new Dictionary<string, string>();

                            values.Add("PlotTile", ((colChange) + ((rowChange) * DimensionX)).ToString());
                        }

                        var highlightDim = new Dim2(DimensionX, DimensionZ);
                        // Reset every frame before any rebuild. Borders are placed by adding
                        // world-space offsets to their positions, and these line up with the box's
                        // axes only while it is unrotated. Wall sides rotate the box again further
                        // down.
                        if (HighlightBox)
                        {
                            HighlightBox.transform.localRotation = Quaternion.Euler(0, 0, 0);
                        }

                        // Whether the wall slot is allowed changes showPreview, so a change forces
                        // a rebuild too.
                        if (_oldWallAllowed != entity.WallAllowed)
                        {
                            _oldWallAllowed = entity.WallAllowed;
                            _itemChanged = true;
                        }

                        // Rebuild when the footprint size changes, the item, wall side or wall
                        // permission changed, the rotation changed, or the hovered entity differs
                        // from the one the borders were last built for.
                        if (HighlightDim.x != highlightDim.x || HighlightDim.z != highlightDim.z || _itemChanged || changedViaInput || _oldPivotEntity != hoverOn)
                        {
                            HighlightDim = highlightDim;
                            _itemChanged = false;

                            if (!HighlightBox)
                            {
                                // Created on the first rebuild. Later it is only hidden and shown,
                                // never destroyed.
                                HighlightBox = Instantiate(new GameObject("HighlightBox"));
                            }

                            // Tear-down of the previous build: the preview material copies, the
                            // border renderers' materials, and every child (preview parent and
                            // borders).
                            foreach (var oldMaterial in _materials)
                            {
                                Destroy(oldMaterial);
                            }
                            _materials.Clear();
                            if (_renderers != null)
                            {
                                foreach (var oldRenderer in _renderers)
                                {
                                    if (oldRenderer != null)
                                    {
                                        // Once a renderer's material has been read, as the color
                                        // code below does, sharedMaterial is that renderer's own
                                        // copy, so this frees it.
                                        Destroy(oldRenderer.sharedMaterial);
                                    }
                                }
                            }

                            foreach (Transform child in HighlightBox.transform)
                            {
                                Destroy(child.gameObject);
                            }

                            EntityPreview = null;
                            // One slot per border, in the order built below. When no borders are
                            // built the slots stay null, and the color loops skip them.
                            _renderers = new MeshRenderer[4];

                            // && binds before ||. Wall-placeable items need an allowed wall slot,
                            // other items need a non-wall target (WallFacing -1), and the isWall
                            // item always shows.
                            bool showPreview = (isWallPlaceable && entity.WallAllowed || !isWallPlaceable && entity.WallFacing == -1) || isWall;

                            if (_equippedItemEntity != null && showPreview)
                            {
                                // PrefabDictionary is indexed by entity id. An entity without a
                                // preview prefab only logs a warning and gets borders alone.
                                var previewPrefab = GameData.Instance.PrefabDictionary[_equippedItemEntity.Id].PreviewPrefab;
                                if (previewPrefab != null)
                                {
                                    // Rotation and the surface offset are applied to this
                                    // intermediate parent, leaving the prefab's own transform as
                                    // instantiated.
                                    var previewParent = new GameObject("PreviewParent");
                                    previewParent.transform.parent = HighlightBox.transform;
                                    previewParent.transform.localPosition = Vector3.zero;

                                    var preview = Instantiate(previewPrefab, previewParent.transform);
                                    EntityPreview = preview.transform;
                                    // Clearing _oldEntity makes the surface check below apply the
                                    // InteractableSurface offset to the new preview.
                                    _oldEntity = null;

                                    var previewRotField = actRot == 0 ? "Rotation0Degrees" : ("Rotation" + actRot + "Degrees");
                                    if (currEntity.Values.ContainsKey(previewRotField))
                                    {
                                        EntityPreview.parent.localRotation = Quaternion.Euler(0, int.Parse(currEntity.Values[previewRotField]), 0);
                                    }
                                    else
                                    {
                                        EntityPreview.parent.localRotation = Quaternion.identity;
                                    }

                                    var previewRenderers = preview.GetComponentsInChildren<Renderer>();
                                    _materials = new List<Material>();
                                    foreach (var previewRenderer in previewRenderers)
                                    {
                                        if (previewRenderer != null)
                                        {
                                            // Uses _BaseMap when the material has it and _MainTex
                                            // otherwise, so the texture carries over under either
                                            // property name.
                                            string textureName = "_MainTex";
                                            if (previewRenderer.material.HasProperty("_BaseMap"))
                                            {
                                                textureName = "_BaseMap";
                                            }

                                            // Reading Renderer.material makes a per-renderer copy.
                                            // Its texture is saved, the preview material is
                                            // assigned, and the next read copies that one, so
                                            // SetTexture and later tints touch only this renderer.
                                            // The first copy is destroyed once its values are
                                            // taken.
                                            var texture = previewRenderer.material.GetTexture(textureName);
                                            var originalMaterial = previewRenderer.material;

                                            bool special = false;
                                            for (int k = 0; k < specialShaders.Length; k++)
                                            {
                                                if (specialShaders[k] == originalMaterial.shader)
                                                {
                                                    special = true;
                                                }
                                            }

                                            if (special)
                                            {
                                                previewRenderer.material = specialPreviewMaterial;
                                            }
                                            else
                                            {
                                                previewRenderer.material = PreviewMaterial;
                                            }

                                            previewRenderer.material.SetTexture(textureName, texture);
                                            if (originalMaterial.HasProperty("_Saturation"))
                                            {
                                                previewRenderer.material.SetFloat("_Saturation", originalMaterial.GetFloat("_Saturation"));
                                            }
                                            Destroy(originalMaterial);

                                            // Kept so the color code can tint it and the next
                                            // rebuild can destroy it.
                                            _materials.Add(previewRenderer.material);
                                        }
                                    }
                                }
                                else
                                {
                                    Debug.LogWarning("No preview for: " + _equippedItemEntity.Name);
                                }
                            }

                            if (showPreview)
                            {
                                // Borders are placed around the pivot cell at the box origin. With
                                // plotOffset 1, DimensionX 3, DimensionZ 2 and 'P' at index 4
                                // (column 1, row 1): border0 sits at z=-1.5, border2 at z=0.5,
                                // border1 at x=-1.5 and border3 at x=1.5, enclosing 3 by 2 tiles.
                                float borderExtra = 0.05f;
                                int pivotIndex = currEntity.Values.ContainsKey(rotateField) ? currEntity.Values[rotateField].IndexOf("P") : 0;
                                int pivotCol = pivotIndex % DimensionX;
                                int pivotRow = pivotIndex / DimensionX;
                                float plotOffset = GameData.Instance.PlotOffset;

                                var border0 = Instantiate(Border, HighlightBox.transform);
                                border0.transform.position += new Vector3(plotOffset * (DimensionX - 2 * pivotCol - 1f) / 2f, 0, plotOffset * -(0.5f + pivotRow));
                                // Length scales to the side's tile count plus borderExtra, divided
                                // by 1+borderExtra. One tile gives exactly plotOffset; three give
                                // plotOffset*3.05/1.05.
                                border0.transform.localScale = new Vector3(plotOffset * (DimensionX + borderExtra) / (1f + borderExtra), plotOffset, plotOffset);
                                _renderers[0] = border0.GetComponentInChildren<MeshRenderer>();

                                var border1 = Instantiate(Border, HighlightBox.transform);
                                // Each later strip is turned a further 90 degrees so the four face
                                // around the footprint. border1 and border3 span DimensionZ.
                                border1.transform.Rotate(0, 90, 0);
                                border1.transform.position += new Vector3(plotOffset * -(0.5f + pivotCol), 0, plotOffset * (DimensionZ - 2 * pivotRow - 1f) / 2f);
                                border1.transform.localScale = new Vector3(plotOffset * (DimensionZ + borderExtra) / (1f + borderExtra), plotOffset, plotOffset);
                                _renderers[1] = border1.GetComponentInChildren<MeshRenderer>();

                                var border2 = Instantiate(Border, HighlightBox.transform);
                                border2.transform.Rotate(0, 180, 0);
                                border2.transform.position += new Vector3(plotOffset * (DimensionX - 2 * pivotCol - 1f) / 2f, 0, plotOffset * (DimensionZ - 0.5f - pivotRow));
                                border2.transform.localScale = new Vector3(plotOffset * (DimensionX + borderExtra) / (1f + borderExtra), plotOffset, plotOffset);
                                _renderers[2] = border2.GetComponentInChildren<MeshRenderer>();

                                var border3 = Instantiate(Border, HighlightBox.transform);
                                border3.transform.Rotate(0, 270, 0);
                                border3.transform.position += new Vector3(plotOffset * (DimensionX - 0.5f - pivotCol), 0, plotOffset * (DimensionZ - 2 * pivotRow - 1f) / 2f);
                                border3.transform.localScale = new Vector3(plotOffset * (DimensionZ + borderExtra) / (1f + borderExtra), plotOffset, plotOffset);
                                _renderers[3] = border3.GetComponentInChildren<MeshRenderer>();

                                // resetColor makes the color code repaint the new renderers
                                // whatever colorStatus holds. _oldPivotEntity records the entity
                                // this build is for.
                                resetColor = true;
                                _oldPivotEntity = hoverOn;
                            }
                        }

                        bool tablePlaceable = placed is not null && placed.Tags.Contains("TablePlaceable");
                        bool placable = placed is not null && placed.Tags.Contains("Placeable");
                        bool previewPlaceable = placed is not null && placed.Tags.Contains("PreviewPlaceable");
                        bool surfacePlacable = entity != null && hoverOn.EntityState.Base.Tags.Contains("Surface");
                        // The ternary is evaluated last. With a PreviewPlaceable item or nothing
                        // equipped, and a hover entity, the caller's entityHasAction decides.
                        // Otherwise only a TablePlaceable item over a Surface entity counts.
                        bool isPlacable = (previewPlaceable || _equippedItemEntity == null) && hoverOn != null ? entityHasAction : tablePlaceable && surfacePlacable;
                        // Only an equipped entity is tested. CanPlaceable receives zPos before
                        // xPos, along with the rotation and the wall side.
                        bool canWePlace = _equippedItemEntity is not null && GameData.Instance.CanPlaceable(_equippedItemEntity, entity.Plot, zPos, xPos, actRot, entity.WallFacing);
                        // On a wall side, placement is allowed for a wall-placeable item that
                        // passes CanPlaceable, or for the isWall item. Elsewhere a
                        // PreviewPlaceable item needs both checks, and any other case needs
                        // either.
                        bool checkCanPlace = entity.WallFacing != -1 ? isWallPlaceable && canWePlace || isWall : previewPlaceable ? isPlacable && canWePlace : isPlacable || canWePlace;

                        // A TablePlaceable item over a Surface moves the preview by that
                        // interactable's InteractableSurface.Offset. _oldEntity limits the lookup
                        // to frames where the hovered entity changes. Any other case puts the
                        // preview back on the tile origin.
                        if (tablePlaceable && surfacePlacable)
                        {
                            if (_oldEntity != hoverOn && GameData.Instance.EntityToInteractable.ContainsKey(hoverOn))
                            {
                                var focus = GameData.Instance.EntityToInteractable[hoverOn].GetComponentInChildren<InteractableSurface>();
                                if (focus && EntityPreview)
                                {
                                    EntityPreview.parent.localPosition = focus.Offset;
                                }
                            }
                            _oldEntity = hoverOn;
                        }
                        else if (EntityPreview)
                        {
                            EntityPreview.parent.localPosition = Vector3.zero;
                            _oldEntity = null;
                        }

                        // colorStatus remembers the last color applied (true for allowed), so
                        // materials are only written on a change or after a rebuild set
                        // resetColor. A refused state with colorStatus already false and no reset
                        // writes nothing.
                        if ((colorStatus == false || resetColor) && checkCanPlace)
                        {
                            colorStatus = true;

                            for (int x = 0; x < _renderers.Length; x++)
                            {
                                if (_renderers[x] != null)
                                {
                                    // Reading material here gives each border its own copy, which
                                    // the rebuild tear-down destroys through sharedMaterial.
                                    _renderers[x].material.SetColor("_BaseColor", HoverYes);
                                }
                            }

                            for (int x = 0; x < _materials.Count; x++)
                            {
                                if (_materials[x] != null)
                                {
                                    _materials[x].SetColor("_LerpColor", MaterialYes);
                                    _materials[x].SetFloat("_LerpX", MaterialLerp);
                                }
                            }

                            resetColor = false;
                        }
                        else if ((colorStatus || resetColor))
                        {
                            if (!checkCanPlace)
                            {
                                colorStatus = false;

                                for (int x = 0; x < _renderers.Length; x++)
                                {
                                    if (_renderers[x] != null)
                                    {
                                        _renderers[x].material.SetColor("_BaseColor", HoverNo);
                                    }
                                }

                                for (int x = 0; x < _materials.Count; x++)
                                {
                                    if (_materials[x] != null)
                                    {
                                        _materials[x].SetColor("_LerpColor", MaterialNo);
                                        _materials[x].SetFloat("_LerpX", MaterialLerp);
                                    }
                                }

                                resetColor = false;
                            }
                        }

                        // For PreviewPlaceable items, interactables are highlighted when
                        // isPlacable holds. For other cases they are highlighted when the
                        // placement checks pass and the item, if any, is not Placeable. With a
                        // Placeable item equipped only the box shows.
                        if ((previewPlaceable ? isPlacable : (checkCanPlace && (placed == null || !placable))) && entity != null && GameData.Instance.EntityToInteractable.ContainsKey(hoverOn))
                        {
                            EntityHighlighted.Add(GameData.Instance.EntityToInteractable[hoverOn]);
                            // Every Highlighted component under the interactable is collected and
                            // lit. The loop below clears last frame's components that are not in
                            // this set.
                            updatedHighlights.AddRange(GameData.Instance.EntityToInteractable[hoverOn].gameObject.GetComponentsInChildren<Highlighted>());
                            foreach (var item in updatedHighlights)
                            {
                                item.Highlight();
                            }
                        }

                        float sc = GameData.Instance.PlotOffset;
                        // The box origin is the centre of the cell, raised 0.001 above the plot
                        // plane. With sc=2, zPos=3 and xPos=1 this is (3*2+1, 0.001, 1*2+1) = (7,
                        // 0.001, 3) plus PlotPosition.
                        HighlightBox.transform.position = new Vector3(zPos * sc + (0.5f * sc), 0.001f, xPos * sc + (0.5f * sc)) + entity.PlotPosition;
                        // Wall sides stand the box up and move it half a tile toward the wall and
                        // one tile up: side 0 toward +x, side 1 toward -z, side 2 toward -x. These
                        // match the grid ends FindHoverPlot snaps to.
                        if (entity.WallFacing != -1)
                        {
                            if (entity.WallFacing == 0)
                            {
                                HighlightBox.transform.localRotation = Quaternion.Euler(90, 0, 90);
                                HighlightBox.transform.position += new Vector3(sc / 2, sc, 0.0f);
                            }
                            else if (entity.WallFacing == 1)
                            {
                                HighlightBox.transform.localRotation = Quaternion.Euler(90, 0, 0);
                                HighlightBox.transform.position += new Vector3(0.0f, sc, -sc / 2);

                            }
                            else if (entity.WallFacing == 2)
                            {
                                HighlightBox.transform.localRotation = Quaternion.Euler(90, 0, -90);
                                HighlightBox.transform.position += new Vector3(-sc / 2, sc, 0.0f);

                            }

                            // Run position offsets
                            {
                                // Per-plot adjustment: the first WallOffsets entry whose Item1
                                // equals the wall index adds (Item2, Item3, Item4) to the box
                                // position.
                                var wall_ = entity.Plot.Base.WallOffsets.FirstOrDefault(inner => inner.Item1 == entity.WallIndex);
                                if (wall_ is not null)
                                {
                                    HighlightBox.transform.localPosition += new Vector3(wall_.Item2, wall_.Item3, wall_.Item4);
                                }
                            }
                        }
                        // Highlights that dropped out are cleared before the new list is adopted.
                        foreach (var highlight_ in _highlighted)
                        {
                            if (!updatedHighlights.Contains(highlight_))
                            {
                                highlight_.ClearHighlight();
                            }
                        }
                        _highlighted = updatedHighlights;

                        if (!HighlightBox.activeInHierarchy)
                        {
                            HighlightBox.SetActive(true);
                        }

                        // Plots exposes the active box. Returning here skips the cleanup at the
                        // end.
                        Plots.Add(HighlightBox);
                        return;
                    }
                    else if (HighlightBox && HighlightBox.activeInHierarchy)
                    {
                        foreach (var highlight_ in _highlighted)
                        {
                            if (highlight_ != null)
                            {
                                highlight_.ClearHighlight();
                            }
                        }
                        _highlighted.Clear();
                        HighlightBox.SetActive(false);
                        return;
                    }
                }
            }


            // Reached when the checks fail, or when there is no target and the box is already
            // hidden. All highlights are dropped and the box is hidden if it was shown.
            foreach (var highlight_ in _highlighted)
            {
                if (highlight_ != null)
                {
                    highlight_.ClearHighlight();
                }
            }
            _highlighted.Clear();
            if (HighlightBox && HighlightBox.activeInHierarchy)
            {
                HighlightBox.SetActive(false);
            }
        }
    }

    #region Doing Entity Stuff

    /// <summary>
    /// Root of the current highlight. Its children are the PreviewParent and the four borders,
    /// destroyed on each rebuild. It has no parent, so its local and world transforms coincide.
    /// </summary>
    private GameObject HighlightBox;

    /// <summary>
    /// The instantiated preview prefab; rotation and surface offset are applied to its parent. Null
    /// when no preview is built.
    /// </summary>
    private Transform EntityPreview;

    /// <summary>
    /// Footprint size of the last rebuild, compared each frame to detect a resize.
    /// </summary>
    private Dim2 HighlightDim;

    /// <summary>
    /// Border renderers and preview material copies owned by the current build. Both are released
    /// at the next rebuild.
    /// </summary>
    private MeshRenderer[] _renderers;
    private List<Material> _materials;

    /// <summary>
    /// Last WallAllowed seen; starts false.
    /// </summary>
    private bool _oldWallAllowed;

    /// <summary>
    /// Last equipped BaseItem, compared by reference. _equippedItemEntity is the entity it places,
    /// or null when it places nothing.
    /// </summary>
    private BaseItem _previousItem;

    private BaseEntity _equippedItemEntity;

    /// <summary>
    /// Last WallFacing seen; starts at 0.
    /// </summary>
    private int _oldWall;

    /// <summary>
    /// Set by item, wall side or wall-permission changes, and cleared when the rebuild runs.
    /// </summary>
    private bool _itemChanged;

    /// <summary>
    /// colorStatus is true when the allowed colors were applied last. resetColor forces the next
    /// color write after a rebuild.
    /// </summary>
    private bool colorStatus, resetColor;

    /// <summary>
    /// Entity whose surface offset was last applied to the preview; null forces the offset to be
    /// applied again.
    /// </summary>
    private Entity _oldEntity;

    /// <summary>
    /// Rotation the preview was last turned to; starts at 0.
    /// </summary>
    private int _oldRotation;

    /// <summary>
    /// Entity the borders were last built for. A different hovered entity triggers a rebuild.
    /// </summary>
    private Entity _oldPivotEntity;

    /// <summary>
    /// Set in Start and read by the static FindHoverPlot.
    /// </summary>
    private static Highlighter Instance;
    #endregion
}
