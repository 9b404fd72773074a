/*
 * Describes one villager for the initial world as a ScriptableObject asset: name, age group,
 * gender, schedule, profession, house, inventories, traits, animals and cosmetics. Parents,
 * spouse, children and siblings are references to other StartingCharacter assets, so a family
 * forms a graph of linked assets.
 */
using SocialSimulator.Data;
using System;
using UnityEngine;
using ScriptableObjects;

[CreateAssetMenu(fileName = "StartingCharacter", menuName = "ScriptableObjects/StartingCharacter", order = 1)]
public class StartingCharacter : ScriptableObject {
    [Serializable]
    public class StartingAnimalStat {
        public string Key;
        public long Value;
    }
    [Serializable]
    public class StartingAnimal {
        public AnimalType AnimalType;
        public StartingAnimalStat[] StartingStats;
    }
    public string FirstName;
    public string LastName;
    public string FirstNameToken;
    public string LastNameToken;
    public bool Dead;
    public StartingCharacterAgeGroup AgeGroup;
    public float AgeRatioToNext;
    public Gender Gender;
    public StartingCharacter Parent0;
    public StartingCharacter Parent1;
    public StartingCharacter Married;

    public int IdleType;
    public int WalkType;
    public int TalkType;
    public SimpleSchedule Schedule;
    public Profession Profession;
    public ProfessionRanking ProfessionRanking;
    public HouseData House;
    public string[] Tags;
    public StartingInventory TradingInventory;
    public StartingInventory Favorites;
    public string[] Traits;
    public StartingAnimal[] StartingAnimals;
    public FLAGGED_LOCATION_ALLOWANCES Allowances;
    /// <summary>
    /// Both cosmetic arrays are sized to the number of CosmeticSlots enum values when the object is
    /// built, giving one entry per slot.
    /// </summary>
    public long[] CosmeticItems = new long[Enum.GetValues(typeof(CosmeticSlots)).Length];
    public InkType[] CosmeticInks = new InkType[Enum.GetValues(typeof(CosmeticSlots)).Length];
    /// <summary>
    /// Defaults to -1 rather than 0.
    /// </summary>
    public int OverrideFaceState = -1;
    public bool Pregnant;

    /// <summary>
    /// These start as empty arrays, not null.
    /// </summary>
    public StartingCharacter[] Children = new StartingCharacter[0];
    public StartingCharacter[] Siblings = new StartingCharacter[0];
}
