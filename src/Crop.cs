/*
 * Keeps one farm tile's visuals in step with its simulation entity. Whether the tile is hoed shows
 * or hides the soil sprite and the crop object. An index in the entity's status picks a mesh or
 * prefab and a material, loaded synchronously through Addressables. A water value tints the soil.
 * The hoed state of the surrounding 3x3 cells picks the soil sprite from the ground patterns. The
 * work is redone only when the entity state no longer equals the last one processed. Each loaded
 * handle is kept in a field and released when it is replaced or when the tile is destroyed.
 */
using System;
using System.Linq;
using SocialSimulator.Data;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

public class Crop : MonoBehaviour
{
    public InteractableData EntityData;
    public string CurrentMesh;
    public string CurrentMaterial;
    public SpriteRenderer SoilRenderer;
    public MeshRenderer MeshRenderer;
    public MeshFilter MeshFilter;
    private EntityState _oldState;
    /// <summary>
    /// Hoed flags for the 3x3 neighbourhood, indexed [z + 1][x + 1] for offsets -1..1. Only cells
    /// inside the plot are written on each pass.
    /// </summary>
    private bool[][] _around = new[]
    {
        new bool[3], new bool[3], new bool[3]
    };
    /// <summary>
    /// Base id of the last entity seen. It starts at 0, so the first entity with a nonzero base id
    /// triggers the reset in Update.
    /// </summary>
    private long _lastId;
    /// <summary>
    /// Static, so it is shared by every Crop. The first Crop that finds GameData fills it for all
    /// of them.
    /// </summary>
    private static GroundPatterns GroundPatterns;
    /// <summary>
    /// A null handle means nothing is held. A new handle replaces the old one only after the new
    /// load succeeds, and the old one is released at that point.
    /// </summary>
    private AsyncOperationHandle<Material>? MaterialHandle;
    private AsyncOperationHandle<Mesh>? MeshHandle;
    private AsyncOperationHandle<GameObject>? GameObjectHandle;

    // Start is called before the first frame update
    private void Start()
    {
        // Falls back to an InteractableData on this object or one of its parents.
        if (EntityData == null)
        {
            EntityData = GetComponentInParent<InteractableData>();
        }

        if (EntityData != null)
        {
            // Runs one refresh at once, so the tile is set up without waiting for the first
            // Update.
            Update();
        }
    }

    /// <summary>
    /// Releases whichever Addressable handles are still held, so their assets can be unloaded.
    /// </summary>
    private void OnDestroy()
    {
        if (MeshHandle != null)
        {
            Addressables.Release(MeshHandle.Value);
        }

        if (GameObjectHandle != null)
        {
            Addressables.Release(GameObjectHandle.Value);
            GameObjectHandle = null;
        }

        if (MaterialHandle != null)
        {
            Addressables.Release(MaterialHandle.Value);
        }
    }

    // Update is called once per frame
    private void Update()
    {
        if (GameData.Instance != null && GroundPatterns == null)
        {
            GroundPatterns = GameData.Instance.ConfigData.GroundPatterns;
        }

        // A new base id clears the cached names. The next mesh and material comparisons then
        // differ and force a reload, even when the new names match the old ones.
        if (EntityData.Entity != null && _lastId != EntityData.Entity.EntityState.Base.Id)
        {
            _lastId = EntityData.Entity.EntityState.Base.Id;
            MeshRenderer.enabled = false;
            CurrentMesh = String.Empty;
            CurrentMaterial = String.Empty;
        }
        
        if (EntityData.Entity != null && (_oldState == null || !EntityData.Entity.EntityState.Equals(_oldState)))
        {
            _oldState = EntityData.Entity.EntityState;
            // A Hoed value of 0 hides both the soil and the crop object. Any other value shows
            // them.
            if (EntityData.Entity.EntityState.Status["Hoed"] == 0)
            {
                SoilRenderer.enabled = false;
                MeshRenderer.gameObject.SetActive(false);
            }
            else
            {
                MeshRenderer.gameObject.SetActive(true);
                SoilRenderer.enabled = true;
                // The mesh key is built from Status["Mesh"]. For example, Status["Mesh"] = 2 looks
                // up Base.Values["Mesh2"], and the material block below looks up "Material2".
                if (EntityData.Entity.EntityState.Status.ContainsKey("Mesh") && EntityData.Entity.EntityState.Base.Values != null)
                {
                    if (EntityData.Entity.EntityState.Base.Values.ContainsKey("Mesh" + EntityData.Entity.EntityState.Status["Mesh"]))
                    {
                        string meshName = EntityData.Entity.EntityState.Base.Values["Mesh" + EntityData.Entity.EntityState.Status["Mesh"]];
                        if (CurrentMesh != meshName)
                        {
                            // An empty name hides the renderer and removes any spawned prefab
                            // children. CurrentMesh is not updated here.
                            if (string.IsNullOrEmpty(meshName))
                            {
                                MeshRenderer.enabled = false;
                                foreach (Transform child in MeshRenderer.transform)
                                {
                                    Destroy(child.gameObject);
                                }
                            }
                            else
                            {
                                CurrentMesh = meshName;
                                
                                // A name in the mesh table loads a Mesh. Otherwise a name in the
                                // prefab table spawns a prefab. A name in neither table throws.
                                if (GameData.Instance.MeshReferences.AllMeshPaths.ContainsKey(CurrentMesh))
                                {
                                    var handle = FarmSceneManager.LoadAddressableImmediate<Mesh>(CurrentMesh);
                                    // On success the prefab children are cleared and the previous
                                    // mesh handle is released before the new mesh is assigned. On
                                    // failure only the new handle is released, so the old mesh
                                    // stays.
                                    if (handle.Status == AsyncOperationStatus.Succeeded)
                                    {
                                        foreach (Transform child in MeshRenderer.transform)
                                        {
                                            Destroy(child.gameObject);
                                        }
                                        if (MeshHandle != null)
                                        {
                                            Addressables.Release(MeshHandle.Value);
                                        }

                                        MeshHandle = handle;
                                        MeshFilter.mesh = handle.Result;

                                        MeshRenderer.enabled = true;
                                    }
                                    else
                                    {
                                        Addressables.Release(handle);
                                    }
                                }
                                else
                                {
                                    // On the prefab path the renderer stays off, so only the
                                    // spawned instance is visible.
                                    MeshRenderer.enabled = false;
                                    if (GameData.Instance.PrefabReferences.AllPrefabPaths.ContainsKey(CurrentMesh))
                                    {
                                        MeshRenderer.enabled = false;
                                        foreach (Transform child in MeshRenderer.transform)
                                        {
                                            Destroy(child.gameObject);
                                        }
                                        
                                        
                                        if (GameObjectHandle != null)
                                        {
                                            Addressables.Release(GameObjectHandle.Value);
                                            GameObjectHandle = null;
                                        }
                                        var handle = FarmSceneManager.LoadAddressableImmediate<GameObject>(CurrentMesh);
                                        if (handle.Status == AsyncOperationStatus.Succeeded)
                                        {
                                            if (GameObjectHandle != null)
                                            {
                                                Addressables.Release(GameObjectHandle.Value);
                                            }
                                            GameObjectHandle = handle;
                                            // The instance is parented under the renderer's
                                            // transform, so the child-destroy loops remove it on
                                            // the next change.
                                            Instantiate(handle.Result, MeshRenderer.transform);
                                        }
                                        else
                                        {
                                            Addressables.Release(handle);
                                        }
                                    }
                                    else
                                    {
                                        // CurrentMesh already holds the new name when this throws.
                                        throw new Exception("Could not find mesh or prefab: " + meshName);
                                    }
                                }
                            }
                        }
                    }
                }

                if (EntityData.Entity.EntityState.Status.ContainsKey("Mesh") && EntityData.Entity.EntityState.Base.Values != null)
                {
                    if (EntityData.Entity.EntityState.Base.Values.ContainsKey("Material" + EntityData.Entity.EntityState.Status["Mesh"]))
                    {
                        string materialName = EntityData.Entity.EntityState.Base.Values["Material" + EntityData.Entity.EntityState.Status["Mesh"]];
                        if (CurrentMaterial != materialName)
                        {
                            // CurrentMaterial is set before loading, so a failed load is not
                            // retried until the name changes.
                            CurrentMaterial = materialName;
                            if (string.IsNullOrEmpty(materialName))
                            {
                                MeshRenderer.enabled = false;
                            }
                            else
                            {
                                if (GameData.Instance.MaterialReferences.AllMaterialPaths.ContainsKey(materialName))
                                {
                                    var handle = FarmSceneManager.LoadAddressableImmediate<Material>(materialName);
                                    // Same pattern as the mesh: the old handle is released only
                                    // after the new one succeeds.
                                    if (handle.Status == AsyncOperationStatus.Succeeded)
                                    {
                                        if (MaterialHandle != null)
                                        {
                                            Addressables.Release(MaterialHandle.Value);
                                        }
                                        MaterialHandle = handle;
                                        MeshRenderer.material = handle.Result;
                                    }
                                    else
                                    {
                                        Addressables.Release(handle);
                                    }
                                }
                                else
                                {
                                    throw new Exception("Could not find material: " + materialName);
                                }


                                // Reached for any non-empty new material name, whatever the load
                                // result.
                                MeshRenderer.enabled = true;
                            }
                        }
                    }
                }


                if (EntityData.Entity.EntityState.Status.ContainsKey("Water") && SoilRenderer != null)
                {
                    // A water value above 0 applies the configured wet tint. Anything else
                    // restores white. This relies on GroundPatterns having been set.
                    SoilRenderer.color = EntityData.Entity.EntityState.Status["Water"] > 0 ? GroundPatterns.WetTint : Color.white;
                }
            }

            // The neighbour pass runs only when Hoed is exactly 1. A neighbour, though, counts as
            // hoed at any nonzero value.
            if (EntityData.Entity.EntityState.Status.ContainsKey("Hoed") && EntityData.Entity.EntityState.Status["Hoed"] == 1)
            {
                // The tile's grid coordinates on its plot, derived from its UId.
                Dim2 dim = EntityData.Entity.SpawnerPlot.GetDimensionFromId(EntityData.Entity.UId);
                for (int z = -1; z <= 1; z++)
                {
                    for (int x = -1; x <= 1; x++)
                    {
                        // Cells past the plot edge are skipped and keep the values from earlier
                        // passes.
                        if (dim.z + z >= 0 && dim.x + x >= 0 && dim.z + z < EntityData.Entity.SpawnerPlot.Base.DimensionZ && dim.x + x < EntityData.Entity.SpawnerPlot.Base.DimensionX)
                        {
                            _around[z + 1][x + 1] = false;
                            Entity around = EntityData.Entity.SpawnerPlot.Entities[dim.z + z][dim.x + x];
                            // A neighbour counts only if its UId is the id computed for that cell.
                            // An entity found in a cell it does not own is ignored.
                            if (around != null &&
                                around.EntityState.Status.ContainsKey("Hoed") &&
                                around.EntityState.Status["Hoed"] != 0 &&
                                around.UId == around.SpawnerPlot.GetIdFromDimension(dim.x + x, dim.z + z))
                            {
                                _around[z + 1][x + 1] = true;
                            }
                        }
                    }
                }

                bool foundMatch = false;
                foreach (var pattern in GroundPatterns.Patterns)
                {
                    bool keepTesting = true;
                    for (int z = 0; z < 3; z++)
                    {
                        for (int x = 0; x < 3; x++)
                        {
                            // Types is a 9-entry row-major grid with mirrored columns. For
                            // example, z = 0, x = 0 reads index 2, and z = 1, x = 2 reads index 3.
                            // A value of 0 means "don't care", 1 requires the cell to be unhoed,
                            // and 2 requires it to be hoed.
                            int patternShape = pattern.Types[z * 3 + (2 - x)];
                            if (patternShape == 0)
                            {
                                continue;
                            }

                            if (_around[z][x] && patternShape == 1 || !_around[z][x] && patternShape == 2)
                            {
                                keepTesting = false;
                                break;
                            }
                        }

                        if (!keepTesting)
                        {
                            break;
                        }
                    }

                    // The first matching pattern wins, so the order of the list sets priority.
                    if (keepTesting)
                    {
                        SoilRenderer.sprite = pattern.Sprite;
                        foundMatch = true;
                        break;
                    }
                }

                if (!foundMatch)
                {
                    // Logs the nine flags row by row as concatenated "True"/"False" text. The
                    // sprite is left unchanged.
                    Debug.LogWarning("Could not find match for: " + string.Join("", _around.Select(aroundRow => string.Join("", aroundRow))));
                }
            }
        }
    }
}
