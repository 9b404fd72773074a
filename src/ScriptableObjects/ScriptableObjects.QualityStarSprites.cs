/*
 * Asset holding an array of quality star sprites, creatable from the ScriptableObjects asset menu.
 */
using UnityEngine;

namespace ScriptableObjects
{
	[CreateAssetMenuAttribute(fileName = "QualityStarSprites", menuName = "ScriptableObjects/QualityStarSprites", order = 1)]
	public class QualityStarSprites : ScriptableObject
	{
		public Sprite[] All;
	}
}
