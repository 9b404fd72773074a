/*
 * Holds one character's saved state as plain public fields: names, stats and skills as name/value
 * tuples, the current task, inventories keyed by ItemSave, cosmetics, conditions and location.
 * Separate save types (TaskSave, ItemSave, CurrentConditionSave, UnityLocationSave) hold the
 * nested parts, and nothing here checks or fills them.
 */
using System;
using System.Collections.Generic;
using SocialSimulator.Data;
using UnityEngine;

namespace SocialSimulator.Data
{
    public class CharacterSave
    {
        public Gender Gender;
        public string GivenName;
        public string Surname;
        /// <summary>
        /// Both name tables start as UNIQUE_NAMES, so a save that never sets them still refers to a
        /// table.
        /// </summary>
        public StringTableId FirstNameTable = StringTableId.UNIQUE_NAMES;
        public StringTableId LastNameTable = StringTableId.UNIQUE_NAMES;
        public string FirstNameToken;
        public string LastNameToken;
        public List<Tuple<string, long>> Stats;
        public List<Tuple<string, long>> Skills;
        public long TaskTime;
        public TaskSave CurrentTask;
        public List<KeyValuePair<ItemSave, int>> Inventory;
        public List<KeyValuePair<ItemSave, int>> ResellerInventory;
        public List<KeyValuePair<CosmeticSlots, long>> Cosmetics;
        public List<KeyValuePair<CosmeticSlots, InkType>> CosmeticInks;
        public List<ItemSave> WorkedInventory;
        public List<Tuple<long, Dictionary<int, ItemSave>>> ProgrammedActions;
        public List<CurrentConditionSave> Conditions;
        public UnityLocationSave Location;
        public AnimalType Type;
        public int Owner;
        public bool LivesOff;
        public int BackerCharacter;
    }
}
