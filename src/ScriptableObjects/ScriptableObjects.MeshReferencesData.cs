/*
 * Asset holding an array of MeshPath entries, creatable from the ScriptableObjects asset menu.
 */
using UnityEngine;

namespace ScriptableObjects
{
	[CreateAssetMenuAttribute(fileName = "MeshReferencesData", menuName = "ScriptableObjects/MeshReferencesData", order = 1)]
	public class MeshReferencesData : ScriptableObject
	{
		public MeshPath[] MeshPaths;
	}
}
