/*
 * Editor-authored house asset; ToHouse turns its fields into a runtime House object.
 */
using System.Linq;
using UnityEngine;

namespace ScriptableObjects
{
	[CreateAssetMenuAttribute(fileName = "House", menuName = "ScriptableObjects/House", order = 1)]
	public class HouseData : ScriptableObject
	{
		/// <summary>
		/// Copies every field into a new House and takes House.name from the asset's own object
		/// name. ToArray clones each slot array, but the ChoreSlot objects are the asset's own, so
		/// changing one through the House changes the asset's in-memory data. Any null slot array
		/// makes ToHouse throw.
		/// </summary>
		public House ToHouse()
		{
			return new House
			{
				HouseName = this.HouseName,
				HouseDisplayName = this.HouseDisplayName,
				BedScene = this.BedScene,
				BedLocation = this.BedLocation,
				FoodScene = this.FoodScene,
				FoodLocation = this.FoodLocation,
				BabyScene = this.BabyScene,
				BabyLocation = this.BabyLocation,
				BabyTest = this.BabyTest,
				VisitGroup = this.VisitGroup,
				ChoreSlots = this.ChoreSlots.ToArray<ChoreSlot>(),
				PianoSlots = this.PianoSlots.ToArray<ChoreSlot>(),
				PianoListenSlots = this.PianoListenSlots.ToArray<ChoreSlot>(),
				MaxPeople = this.MaxPeople,
				NoMeals = this.NoMeals,
				name = base.name
			};
		}

		public string HouseName;

		public string HouseDisplayName;

		public string BedScene;

		public string BedLocation;

		public string FoodScene;

		public string FoodLocation;

		public string BabyScene;

		public string BabyLocation;

		public bool BabyTest;

		public string VisitGroup;

		public ChoreSlot[] ChoreSlots;

		public ChoreSlot[] PianoSlots;

		public ChoreSlot[] PianoListenSlots;

		public int MaxPeople;

		public bool NoMeals;
	}
}
