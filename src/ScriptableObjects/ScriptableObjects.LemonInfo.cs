/*
 * Asset holding StartingCharacter entries named Tourist and Ghost, a boat type, two float chances,
 * hat, clothes and shoes item ids, and a ProfessionInventory.
 */
using UnityEngine;

namespace ScriptableObjects
{
	[CreateAssetMenuAttribute(fileName = "LemonInfo", menuName = "ScriptableObjects/LemonInfo", order = 1)]
	public class LemonInfo : ScriptableObject
	{
		public StartingCharacter Tourist;

		public StartingCharacter Ghost;

		public BoatType BoatType;

		public float ChanceToBoat;

		public float ChancePerRoll;

		public long HatId;

		public long ClothesId;

		public long ShoesId;

		public ProfessionInventory Inventory;
	}
}
