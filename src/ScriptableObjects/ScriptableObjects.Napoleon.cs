/*
 * Defines a trait name with an integer weight, and the NapoleonInfo asset. That asset holds a
 * tourist character, a boat type, two float chances, hat, clothes and shoes item ids, an
 * inventory, weighted traits and a quest id.
 */
using System;
using UnityEngine;

namespace ScriptableObjects
{
	[Serializable]
	public class WeightedTrait
	{
		public string Trait;

		public int Weight;
	}

	[CreateAssetMenuAttribute(fileName = "NapoleonInfo", menuName = "ScriptableObjects/NapoleonInfo", order = 1)]
	public class NapoleonInfo : ScriptableObject
	{
		public StartingCharacter Tourist;

		public BoatType BoatType;

		public float ChanceToBoat;

		public float ChancePerRoll;

		public long HatId;

		public long ClothesId;

		public long ShoesId;

		public ProfessionInventory Inventory;

		public WeightedTrait[] Traits;

		public long QuestId;
	}
}
