/*
 * Defines ChoreSlot, a location given by type, scene, point or group, with stay and length ranges
 * and notes, and House, a plain runtime object with a house's scenes, locations, slot arrays and
 * limits. ChoreSlot.Copy duplicates every field. House.Copy makes new slot arrays that still share
 * the ChoreSlot objects.
 */
using System;
using System.Linq;
using UnityEngine;

namespace ScriptableObjects
{
	[Serializable]
	public class ChoreSlot
	{
		public override string ToString()
		{
			return this.Name;
		}

		/// <summary>
		/// Returns a field-by-field copy. Every field is a string, a number or an enum, so editing
		/// the copy never touches the original.
		/// </summary>
		public ChoreSlot Copy()
		{
			return new ChoreSlot
			{
				LocationType = this.LocationType,
				Location = this.Location,
				LocationGroup = this.LocationGroup,
				MaxLength = this.MaxLength,
				MaxStay = this.MaxStay,
				MinLength = this.MinLength,
				MinStay = this.MinStay,
				Name = this.Name,
				Notes = this.Notes,
				Scene = this.Scene
			};
		}

		public SlotType LocationType;

		public string Scene;

		public string Location;

		public string LocationGroup;

		public string Name = "(new chore slot)";

		public long MinStay;

		public long MaxStay;

		public long MinLength;

		public long MaxLength;

		[TextArea(15, 20)]
		public string Notes;
	}

	public class House
	{
		/// <summary>
		/// ToArray gives each slot list its own array, so replacing an element in the copy leaves
		/// the original alone. Editing a ChoreSlot inside either array affects both. A null slot
		/// array makes this throw.
		/// </summary>
		internal House Copy()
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
				name = this.name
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

		public string name;
	}
}
