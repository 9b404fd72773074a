/*
 * Asset holding every ItemGroupInfo entry, creatable from the ScriptableObjects asset menu.
 */
using UnityEngine;

namespace ScriptableObjects
{
	[CreateAssetMenuAttribute(fileName = "ItemGroups", menuName = "ScriptableObjects/ItemGroups", order = 1)]
	public class ItemGroups : ScriptableObject
	{
		public ItemGroupInfo[] All;
	}
}
