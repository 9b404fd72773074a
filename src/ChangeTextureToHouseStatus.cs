/*
 * Swaps a renderer's material to match what is placed on a named plot. The entity to read is taken
 * once from the current scene name. Each frame Update looks up the plot's item in that entity's
 * status, or else in GameData's house values. It reloads the item's material through Addressables
 * only when the looked-up value changes. When neither source has the plot, the original texture is
 * put back. One addressable handle is held at a time, released before the next load and on
 * destroy.
 */
using Newtonsoft.Json;
using SocialSimulator.Data;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

public class ChangeTextureToHouseStatus : MonoBehaviour
{
    /// <summary>
    /// Entity id parsed from the scene name; -1 means none, so only the house values are consulted.
    /// </summary>
    private long _cachedEntity = -1;
    /// <summary>
    /// Key naming the plot in both the entity status and the house values.
    /// </summary>
    public string PlotName;
    public Renderer Renderer;
    /// <summary>
    /// Item value key holding the material path; empty means "Material".
    /// </summary>
    public string Key;

    /// <summary>
    /// Handle of the currently loaded material; null when nothing is held.
    /// </summary>
    private AsyncOperationHandle<Material>? _materialHandle;
    private bool _init;
    /// <summary>
    /// Last value acted on, compared to skip reloading. It holds a material path in the entity
    /// branch and an item id string in the house-value branch.
    /// </summary>
    private string _old;
    private Texture _original;
    private bool _sceneInit = false;


    // Start is called before the first frame update
    void Start()
    {
    }

    void OnEnable()
    {
        // Captures the texture only on the first enable, so a later enable doesn't store a
        // swapped-in texture as the original.
        if (!_init)
        {
            _original = Renderer.material.mainTexture;
            _init = true;
        }


        // Runs a lookup right away so the right material shows without waiting for the next frame.
        Update();
    }

    // Update is called once per frame
    void Update()
    {
        // Waits until GameData exists, no scene is unloading and a scene name is set, then parses
        // only once.
        if (!_sceneInit && GameData.Instance && !GameData.Instance.UnloadingScene &&
            !string.IsNullOrWhiteSpace(GameData.Instance._atlas.CurrentScene))
        {
            _sceneInit = true;
            // Text after the first colon is the entity id, so "House:42" gives 42; a failed parse
            // leaves 0 in _cachedEntity.
            if (GameData.Instance._atlas.CurrentScene.Contains(":"))
            {
                //Strip off the :
                long.TryParse(GameData.Instance._atlas.CurrentScene.Substring(
                    GameData.Instance._atlas.CurrentScene.IndexOf(":") + 1), out _cachedEntity);
            }
        }

        if (GameData.Instance != null)
        {
            if (_cachedEntity != -1 && GameData.Instance.CurrentSimulation.EntitiesById.ContainsKey(_cachedEntity) &&
                GameData.Instance.CurrentSimulation.EntitiesById[_cachedEntity].EntityState.Status.ContainsKey(
                    PlotName))
            {
                // The status value is an item id into the shared item table.
                var item = BaseItem.AllItemsById[
                    GameData.Instance.CurrentSimulation.EntitiesById[_cachedEntity].EntityState.Status[PlotName]];
                if (item.Values[string.IsNullOrEmpty(Key) ? "Material" : Key] != _old)
                {
                    _old = item.Values[string.IsNullOrEmpty(Key) ? "Material" : Key];
                    // The renderer drops its material and the old handle is released before the
                    // new one is loaded.
                    Renderer.material = null;
                    if (_materialHandle.HasValue)
                    {
                        Addressables.Release(_materialHandle.Value);
                        _materialHandle = null;
                    }

                    Material newMat = LoadMaterial(_old);
                    if (newMat != null)
                    {
                        Renderer.material = newMat;
                    }
                }
            }
            else if (GameData.Instance.HouseValues.ContainsKey(PlotName))
            {
                var itemId = GameData.Instance.HouseValues[PlotName];
                if (itemId != _old)
                {
                    _old = itemId;
                    long id;
                    // A non-numeric or unknown id is still remembered in _old but loads nothing,
                    // leaving the current material in place.
                    if (long.TryParse(itemId, out id) && BaseItem.AllItemsById.ContainsKey(id))
                    {
                        Renderer.material = null;
                        if (_materialHandle.HasValue)
                        {
                            Addressables.Release(_materialHandle.Value);
                            _materialHandle = null;
                        }

                        Material newMat = LoadMaterial(BaseItem.AllItemsById[id].Values[
                            string.IsNullOrEmpty(Key) ? "Material" : Key]);
                        if (newMat != null)
                        {
                            Renderer.material = newMat;
                        }
                    }
                }
            }
            else if (!string.IsNullOrEmpty(_old))
            {
                // Restores only the main texture on the current material and clears _old, so this
                // runs once per removal.
                _old = string.Empty;
                Renderer.material.mainTexture = _original;
            }
        }
    }

    /// <summary>
    /// Loads a material synchronously and keeps its handle in _materialHandle, overwriting any
    /// previous handle, so callers release first. Returns null and logs a warning when nothing
    /// loads.
    /// </summary>
    public Material LoadMaterial(string materialLocation)
    {
        Material addressableAsset = null;
        if (GameData.Instance == null)
        {
            // Without the singleton, it looks for a GameData object, initializes its material path
            // table if needed, and loads without checking the path.
            if (FindObjectOfType<GameData>())
            {
                if (FindObjectOfType<GameData>().MaterialReferences.AllMaterialPaths == null)
                {
                    FindObjectOfType<GameData>().MaterialReferences.Start();
                }

                AsyncOperationHandle<Material> materialLoad =
                    FarmSceneManager.LoadAddressableImmediate<Material>(materialLocation);
                if (materialLoad.Status == AsyncOperationStatus.Succeeded)
                {

                    _materialHandle = materialLoad;
                    addressableAsset = materialLoad.Result;

                }
                else
                {
                    // A failed load's handle is released at once, since only a successful handle
                    // is kept.
                    Addressables.Release(materialLoad);
                }
            }
        }
        else
        {
            // With the singleton, only paths listed in the material table are loaded; any other
            // path returns null.
            if (GameData.Instance.MaterialReferences.AllMaterialPaths.ContainsKey(materialLocation))
            {
                AsyncOperationHandle<Material> materialLoad =
                    FarmSceneManager.LoadAddressableImmediate<Material>(materialLocation);
                if (materialLoad.Status == AsyncOperationStatus.Succeeded)
                {

                    _materialHandle = materialLoad;
                    addressableAsset = materialLoad.Result;
                }
                else
                {
                    Addressables.Release(materialLoad);
                }
            }

        }

        if (addressableAsset == null)
        {
            Debug.LogWarning("Could not load cosmetic: " + materialLocation);
        }

        return addressableAsset;
    }

    void OnDestroy()
    {

        // Detaches the material before releasing the handle that owns it.
        Renderer.material = null;
        if (_materialHandle.HasValue)
        {
            Addressables.Release(_materialHandle.Value);
            _materialHandle = null;
        }
    }
}
