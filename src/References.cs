/*
 * Builds lookup tables from asset path to Addressables reference, using ScriptableObject data.
 * Only MaterialReferences stores the references. The mesh, prefab and sprite tables store null
 * values, so their keys act as the set of known paths. SpriteReferences keeps its tables static,
 * built by the first instance to start. Its Load returns either a sprite registered in
 * ExtraSpritePaths or a handle from FarmSceneManager's addressable loader.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using ScriptableObjects;

public class MaterialReferences : MonoBehaviour
{
    public MaterialReferencesData Data;

    public Dictionary<string, AssetReferenceT<Material>> AllMaterialPaths;
    public string GroupName;

    public void Start()
    {
        AllMaterialPaths = new Dictionary<string, AssetReferenceT<Material>>();
        for (int i = 0; i < Data.MaterialPaths.Length; ++i)
        {
            // When a path appears more than once, the last entry's reference is kept.
            AllMaterialPaths[Data.MaterialPaths[i].Path] = Data.MaterialPaths[i].MaterialReference;
        }
    }
}

public class MeshReferences : MonoBehaviour
{
    public MeshReferencesData Data;

    public Dictionary<string, AssetReferenceT<Mesh>> AllMeshPaths;

    public string GroupName;

    void Start()
    {
        AllMeshPaths = new Dictionary<string, AssetReferenceT<Mesh>>();
        for (int i = 0; i < Data.MeshPaths.Length; ++i)
        {
            AllMeshPaths[Data.MeshPaths[i].Path] = null;
        }
    }

    void Update()
    {

    }
}

public class PrefabReferences : MonoBehaviour
{
    public PrefabReferencesData Data;

    public Dictionary<string, AssetReferenceT<GameObject>> AllPrefabPaths;
    public string GroupName;

    void Start()
    {
        AllPrefabPaths = new Dictionary<string, AssetReferenceT<GameObject>>();
        for (int i = 0; i < Data.PrefabPaths.Length; ++i)
        {
            AllPrefabPaths[Data.PrefabPaths[i].Path] = null;
        }
    }

    void Update()
    {

    }
}

public class SpriteReferences : MonoBehaviour
{
    public SpriteReferencesData Data;

    public static Dictionary<string, AssetReferenceT<Sprite>> AllSpritePaths;
    public static Dictionary<string, Sprite> ExtraSpritePaths = new Dictionary<string, Sprite>();
    public string GroupName;

    // Start is called before the first frame update
    public void Start()
    {
        // The static table is built only once, so later instances leave it unchanged. If Data is
        // missing, the table stays empty.
        if (AllSpritePaths == null)
        {
            AllSpritePaths = new Dictionary<string, AssetReferenceT<Sprite>>();

            if (Data && Data.SpritePaths != null)
            {
                for (int i = 0; i < Data.SpritePaths.Length; ++i)
                {
                    AllSpritePaths[Data.SpritePaths[i].Path] = null;
                }
            }
        }
    }

    void Update()
    {

    }

    public static bool ValidPath(string path)
    {
        // ExtraSpritePaths is checked first, so paths found there work even before any Start has
        // created AllSpritePaths.
        return ExtraSpritePaths.ContainsKey(path) || AllSpritePaths.ContainsKey(path);
    }

    public static System.Tuple<Sprite, AsyncOperationHandle<Sprite>?> Load(string path)
    {
        if (ExtraSpritePaths.ContainsKey(path))
        {
            // A registered sprite needs no load, so the handle slot is null. Otherwise the sprite
            // slot is null and the caller reads the result from the handle.
            return new System.Tuple<Sprite, AsyncOperationHandle<Sprite>?>(ExtraSpritePaths[path], null);
        } 
        return new System.Tuple<Sprite, AsyncOperationHandle<Sprite>?>(null, FarmSceneManager.LoadAddressableImmediate<Sprite>(path));


    }
}
