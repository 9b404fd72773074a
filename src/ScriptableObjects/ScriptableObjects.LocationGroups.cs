/*
 * Asset listing all location groups; Groups starts as an empty array, so a newly created asset
 * holds no null array.
 */
using UnityEngine;

namespace ScriptableObjects
{
	[CreateAssetMenuAttribute(fileName = "LocationGroups", menuName = "ScriptableObjects/LocationGroups", order = 1)]
	public class LocationGroups : ScriptableObject
	{
		public LocationGroup[] Groups = new LocationGroup[0];
	}
}
