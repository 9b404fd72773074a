/*
 * Asset that wraps the array of all HobbyInfo entries and can be created from the asset menu.
 */
using UnityEngine;

namespace ScriptableObjects
{
	[CreateAssetMenuAttribute(fileName = "HobbyInfos", menuName = "ScriptableObjects/HobbyInfos", order = 1)]
	public class HobbyInfos : ScriptableObject
	{
		public HobbyInfo[] All;
	}
}
