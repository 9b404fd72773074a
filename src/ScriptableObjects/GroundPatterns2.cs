/*
 * Editor-created asset holding a wet tint color and an array of four-corner sprite patterns.
 */
using UnityEngine;

namespace ScriptableObjects
{
	[CreateAssetMenu(fileName = "GroundPatterns2", menuName = "ScriptableObjects/GroundPatterns2", order = 1)]
	public class GroundPatterns2 : ScriptableObject
	{
		public Color WetTint;

		public Pattern2[] Patterns;
	}
}
