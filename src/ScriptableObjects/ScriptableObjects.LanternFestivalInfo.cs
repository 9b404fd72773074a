/*
 * Asset type with no fields; it can be created from the menu but stores no data.
 */
using UnityEngine;

namespace ScriptableObjects
{
	[CreateAssetMenuAttribute(fileName = "LanternFestivalInfo", menuName = "ScriptableObjects/LanternFestivalInfo", order = 1)]
	public class LanternFestivalInfo : ScriptableObject
	{
	}
}
