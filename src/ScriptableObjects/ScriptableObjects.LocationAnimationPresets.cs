/*
 * Asset holding every named location animation preset, creatable from the ScriptableObjects asset
 * menu.
 */
using UnityEngine;

namespace ScriptableObjects
{
	[CreateAssetMenuAttribute(fileName = "LocationAnimationPresets", menuName = "ScriptableObjects/LocationAnimationPresets", order = 1)]
	public class LocationAnimationPresets : ScriptableObject
	{
		public LocationAnimationPreset[] All;
	}
}
