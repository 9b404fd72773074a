/*
 * Asset holding an array of PrefabPath entries, creatable from the ScriptableObjects asset menu.
 */
namespace ScriptableObjects
{
	[UnityEngine.CreateAssetMenuAttribute(fileName = "PrefabReferencesData", menuName = "ScriptableObjects/PrefabReferencesData", order = 1)]
	public class PrefabReferencesData : UnityEngine.ScriptableObject
	{
		public PrefabPath[] PrefabPaths;
	}
}
