// Stand-in for Unity's Addressables AssetReference and AssetReferenceT<T>: a serialized reference to an asset, holding the asset's key (Unity's AssetGUID); Addressables loads it by that key.
namespace UnityEngine.AddressableAssets
{
    public class AssetReference
    {
        public AssetReference(string guid)
        {
            AssetGUID = guid;
        }

        public string AssetGUID { get; }

        public object RuntimeKey
        {
            get { return AssetGUID; }
        }
    }

    public class AssetReferenceT<TObject> : AssetReference where TObject : Object
    {
        public AssetReferenceT(string guid) : base(guid)
        {
        }
    }
}
