/*
 * Asset holding two relationship integers, named for a cave door and a letter, and a TimeUntilDead
 * duration.
 */
using UnityEngine;

namespace ScriptableObjects
{
	[CreateAssetMenuAttribute(fileName = "RickettsInfo", menuName = "ScriptableObjects/RickettsInfo", order = 1)]
	public class RickettsInfo : ScriptableObject
	{
		public int RelationshipCaveDoor;

		public int RelationshipLetter;

		public long TimeUntilDead;
	}
}
