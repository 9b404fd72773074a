using System;
using UnityEngine;
using UnityEngine.AddressableAssets;

// Entries of the asset reference lists (MaterialReferencesData, MeshReferencesData,
// PrefabReferencesData, SpriteReferencesData): the path that the game looks an asset up by.

[Serializable]
public class MaterialPath
{
    public string Path;
    public AssetReferenceT<Material> MaterialReference;
}

[Serializable]
public class MeshPath
{
    public string Path;
}

[Serializable]
public class PrefabPath
{
    public string Path;
}

[Serializable]
public class SpritePath
{
    public string Path;
}
