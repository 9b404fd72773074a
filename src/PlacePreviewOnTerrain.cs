/*
 * Drives a placement preview that snaps to plot tiles under the mouse cursor on a terrain. Scene
 * plot spawners are paired with their simulation plots once GameData exists, retrying each Update
 * until then. Each frame the cursor ray is tested against the terrain collider. If the hit lies
 * inside a plot, the preview snaps to the centre of the tile under it and remembers the plot and
 * tile. EnablePreview rebuilds the preview model and a four-sided border sized to the item's
 * footprint, DisablePreview hides it, and PreviewObjectClicked places the item at the remembered
 * tile while placement is allowed.
 */
using System;
using System.Collections.Generic;
using SocialSimulator.Data;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Rendering;
using Mouse = UnityEngine.InputSystem.Mouse;

public class PlacePreviewOnTerrain : MonoBehaviour
{
    public Terrain terrainLocation;
    public GameObject previewObject;
    public GameObject previewCubePrefab;
    public GameObject PreviewBorder;
    public Color BorderYes;
    public Color BorderNo;
    public float BorderSize;
    /// <summary>
    /// Border renderers recoloured by Update; the array stays empty until EnablePreview builds the
    /// four border pieces.
    /// </summary>
    private MeshRenderer[] _renderers = new MeshRenderer[0];

    private Camera _camera;
    private TerrainCollider _terrainCollider;
    private bool _canPlace = false;
    private bool _previewEnabled = false;
    /// <summary>
    /// Tile indices (x, z) within _currentPlot from the last successful snap, passed to
    /// PlacePlaceable on click.
    /// </summary>
    private Tuple<int, int> _coords;
    private Plot _currentPlot;
    private PlotSpawner _currentPlotSpawner;

    private int snapTileX;
    private int snapTileZ;

    //Plot things
    private List<Tuple<PlotSpawner, Plot>> _scenePlots;
    private bool _plotsInitialized = false;

    void Start()
    {
        // The script must sit on the camera used for the cursor ray; raycast hits are compared
        // against _terrainCollider by reference.
        _camera = GetComponent<Camera>();
        _terrainCollider = terrainLocation.GetComponent<TerrainCollider>();
        _scenePlots = new List<Tuple<PlotSpawner, Plot>>();
        TryToInitialize();
    }

    /// <summary>
    /// Pairs each PlotSpawner in the scene with the one simulation Plot whose Base.FirstId equals
    /// the spawner's EntitySpawnerIder.StartingId. It does nothing while GameData.Instance is
    /// missing. It throws when zero or several plots match, so each spawner needs exactly one
    /// match.
    /// </summary>
    private void TryToInitialize()
    {
        if (GameData.Instance)
        {
            PlotSpawner[] plots = FindObjectsOfType<PlotSpawner>();

            foreach (PlotSpawner plot in plots)
            {
                long plotId = plot.GetComponent<EntitySpawnerIder>().StartingId;
                List<Plot> plotRefs = GameData.Instance.CurrentSimulation.Plots.FindAll(possiblePlot => { return possiblePlot.Base.FirstId == plotId; });

                if (plotRefs.Count != 1)
                    throw new Exception("Too many or few plots of given plot spawner id");
                
                _scenePlots.Add(new Tuple<PlotSpawner, Plot>(plot, plotRefs[0]));
            }

            _plotsInitialized = true;
        }
    }

    void Update()
    {
        if (!_plotsInitialized)
        {
            TryToInitialize();
        }
        
        if (Mouse.current != null && Mouse.current.position != null)
        {
            // RaycastAll returns every collider along the ray, not sorted by distance, so the
            // terrain is found even when other colliders lie in front of it. When the ray misses
            // the terrain, nothing below runs, and the preview keeps its last position and
            // visibility.
            var hits = Physics.RaycastAll(_camera.ScreenPointToRay(Mouse.current.position.ReadValue()));
            foreach (RaycastHit hit in hits)
            {
                if (hit.collider == _terrainCollider)
                {
                    bool inPlot = false;

                    foreach (Tuple<PlotSpawner, Plot> plot in _scenePlots)
                    {
                        // Offset of the hit from the spawner's position, which acts as the plot's
                        // corner. The plot spans from 0 to Dimension * PlotOffset on x and z, with
                        // both bounds excluded.
                        Vector3 fullVector = hit.point - plot.Item1.transform.position;

                        //Make sure mouse is within plot
                        float ScaledOffset = GameData.Instance.PlotOffset;
                        if (fullVector.x > 0.0f && fullVector.x < plot.Item2.Base.DimensionX * ScaledOffset && fullVector.z > 0.0f && fullVector.z < plot.Item2.Base.DimensionZ * ScaledOffset)
                        {
                            inPlot = true;

                            Vector3 normalizedVector = fullVector;
                            normalizedVector /= ScaledOffset;

                            float xOffset = 0.5f * ScaledOffset;
                            float zOffset = 0.5f * ScaledOffset;

                            // Example: with PlotOffset 2 and a hit 5.3 units along x, the
                            // normalized x is 2.65, the tile is 2, and the preview x is 2*2+1 = 5
                            // from the corner, the tile's centre. The preview's height is the hit
                            // height plus 0.001.
                            snapTileX = Mathf.FloorToInt(normalizedVector.x);
                            snapTileZ = Mathf.FloorToInt(normalizedVector.z);
                            Vector3 roundedPosition = new Vector3(snapTileX * ScaledOffset + xOffset, fullVector.y + 1.0f / 1000.0f, snapTileZ * ScaledOffset + zOffset);
                            roundedPosition += plot.Item1.transform.position;
                            previewObject.transform.position = roundedPosition;

                            _canPlace = true;

                            //Only set new center if can place
                            if (_canPlace)
                            {
                                // The plot and tile are stored for PreviewObjectClicked, and the
                                // border is coloured BorderYes.
                                _coords = new Tuple<int, int>(snapTileX, snapTileZ);
                                _currentPlotSpawner = plot.Item1;
                                _currentPlot = plot.Item2;
                                
                                for (int i = 0; i < _renderers.Length; i++)
                                {
                                    _renderers[i].material.SetColor("_BaseColor", BorderYes);
                                }
                            }
                            else if (!_canPlace)
                            {
                                for (int i = 0; i < _renderers.Length; i++)
                                {
                                    _renderers[i].material.SetColor("_BaseColor", BorderNo);
                                }
                            }

                            // Stops at the first plot that contains the hit, so overlapping plots
                            // resolve in _scenePlots order.
                            break;
                        }
                    }

                    // The preview is hidden when the hit is outside every plot or no preview is
                    // active. Clearing _canPlace makes clicks do nothing until the cursor is back
                    // over a plot.
                    if (!inPlot || !_previewEnabled)
                    {
                        _canPlace = false;
                        previewObject.SetActive(false);
                    }
                    else
                    {
                        previewObject.SetActive(true);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Picks the entity for a Placeable item from its EntityId value. For a PreviewPlaceable item
    /// it uses the value under the key named in its PreviewEntity value. Any other item leaves
    /// entity null, which gives a one-by-one border and no model.
    /// </summary>
    public void EnablePreview(BaseItem baseItem)
    {
        _previewEnabled = true;
        snapTileX = 0;
        snapTileZ = 0;
        
        // Clears the previous preview model and border pieces before new ones are built.
        foreach (Transform child in previewObject.transform)
            Destroy(child.gameObject);

        BaseEntity entity = null;
        
        if (baseItem.Tags.Contains("Placeable"))
        {
            entity = BaseEntity.BaseEntityById[long.Parse(baseItem.Values["EntityId"])];
        }
        else if (baseItem.Tags.Contains("PreviewPlaceable"))
        {
            entity = BaseEntity.BaseEntityById[long.Parse(baseItem.Values[baseItem.Values["PreviewEntity"]])];
        }

        int rotationIndex = GameData.Instance.ItemRotation;
        string rotationXString = rotationIndex == 0 ? "Rotation0X" : $"Rotation{rotationIndex}X";
        string rotationZString = rotationIndex == 0 ? "Rotation0Z" : $"Rotation{rotationIndex}Z";
        
        // Example: with ItemRotation 1 the keys are Rotation1X and Rotation1Z. An entity with
        // Rotation1X of 2 and no Rotation1Z gets a 2-by-1 footprint.
        int sizex = entity != null && entity.Values.ContainsKey(rotationXString) ? int.Parse(entity.Values[rotationXString]) : 1;
        int sizez = entity != null && entity.Values.ContainsKey(rotationZString) ? int.Parse(entity.Values[rotationZString]) : 1;
        
        foreach (Transform child in previewObject.transform)
        {
            child.position -= new Vector3(snapTileX * GameData.Instance.PlotOffset, snapTileZ * GameData.Instance.PlotOffset, 0.001f);
        }

        if (entity != null && GameData.Instance.PrefabDictionary[entity.Id].PreviewPrefab != null)
        {
            Instantiate(GameData.Instance.PrefabDictionary[entity.Id].PreviewPrefab, previewObject.transform);
        }
        else
        {
            Debug.LogWarning($"No preview for: {baseItem.Name}");
        }

        // Forward and back pieces sit ±PlotOffset/2*sizez along z and stretch along sizex. Right
        // and left pieces sit ±PlotOffset/2*sizex along x and stretch along sizez, each turned a
        // further 90 degrees. This keeps the footprint centred on the snapped tile.
        _renderers = new MeshRenderer[4];

        GameObject forward = Instantiate(PreviewBorder, previewObject.transform);
        forward.transform.position += new Vector3(0f, 0f, GameData.Instance.PlotOffset / 2f * sizez / 1f);
        // (size + BorderSize) / (1 + BorderSize) gives a one-tile side a scale of exactly
        // PlotOffset. For example, PlotOffset 2, sizex 3 and BorderSize 0.1 give 2 * 3.1 / 1.1 ≈
        // 5.64.
        forward.transform.localScale = new Vector3(GameData.Instance.PlotOffset * (sizex + BorderSize) / (1f + BorderSize), GameData.Instance.PlotOffset, GameData.Instance.PlotOffset);
        _renderers[0] = forward.GetComponentInChildren<MeshRenderer>();

        GameObject right = Instantiate(PreviewBorder, previewObject.transform);
        right.transform.Rotate(0f, 90f, 0f);
        right.transform.position += new Vector3(GameData.Instance.PlotOffset / 2f * sizex / 1f, 0f, 0f);
        right.transform.localScale = new Vector3(GameData.Instance.PlotOffset * (sizez + BorderSize) / (1f + BorderSize), GameData.Instance.PlotOffset, GameData.Instance.PlotOffset);
        _renderers[1] = right.GetComponentInChildren<MeshRenderer>();

        GameObject back = Instantiate(PreviewBorder, previewObject.transform);
        back.transform.Rotate(0f, 180f, 0f);
        back.transform.position += new Vector3(0f, 0f, -GameData.Instance.PlotOffset / 2f * sizez / 1f);
        back.transform.localScale = new Vector3(GameData.Instance.PlotOffset * (sizex + BorderSize) / (1f + BorderSize), GameData.Instance.PlotOffset, GameData.Instance.PlotOffset);
        _renderers[2] = back.GetComponentInChildren<MeshRenderer>();

        GameObject left = Instantiate(PreviewBorder, previewObject.transform);
        left.transform.Rotate(0f, 270f, 0f);
        left.transform.position += new Vector3(-GameData.Instance.PlotOffset / 2f * sizex / 1f, 0f, 0f);
        left.transform.localScale = new Vector3(GameData.Instance.PlotOffset * (sizez + BorderSize) / (1f + BorderSize), GameData.Instance.PlotOffset, GameData.Instance.PlotOffset);
        _renderers[3] = left.GetComponentInChildren<MeshRenderer>();

        for (int i = 0; i < _renderers.Length; i++)
        {
            _renderers[i].material.SetColor("_BaseColor", BorderYes);
        }
    }

    /// <summary>
    /// Hides the preview and blocks clicks; Update keeps it hidden until EnablePreview is called
    /// again.
    /// </summary>
    public void DisablePreview()
    {
        _previewEnabled = false;
        _canPlace = false;
        previewObject.SetActive(false);
    }

    /// <summary>
    /// Acts only while the last Update left _canPlace true. It uses the plot, the spawner position
    /// and the tile saved during that Update.
    /// </summary>
    public void PreviewObjectClicked()
    {
        if (_canPlace)
        {
            GameData.Instance.PlacePlaceable(_currentPlot, _currentPlotSpawner.transform.position, _coords.Item1, _coords.Item2);
        }
    }
}
