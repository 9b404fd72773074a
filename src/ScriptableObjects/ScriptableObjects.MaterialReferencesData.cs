/*
 * Asset holding an array of MaterialPath entries, creatable from the ScriptableObjects asset menu.
 */
using UnityEngine;

namespace ScriptableObjects
{
	[CreateAssetMenuAttribute(fileName = "MaterialReferencesData", menuName = "ScriptableObjects/MaterialReferencesData", order = 1)]
	public class MaterialReferencesData : ScriptableObject
	{
		public MaterialPath[] MaterialPaths;
	}
}
