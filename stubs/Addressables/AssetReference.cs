// Stand-in for Unity's Addressables AssetReferenceT<T>: a serialized reference to an asset (src only declares fields of it).
namespace UnityEngine.AddressableAssets
{
    public class AssetReferenceT<TObject> where TObject : Object
    {
    }
}
