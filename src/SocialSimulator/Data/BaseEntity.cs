/*
 * Template data for one kind of entity, registered by Id in BaseEntityById. Entity instances take
 * their default status, per-tick deltas, inclusive status ranges and child entities from it.
 */
using System;
using System.Collections.Generic;

namespace SocialSimulator.Data
{
    public class BaseEntity
    {
        public string Name;
        public long Id;
        public bool HasInventory;
        public List<EntityTaskRequirement> DefaultTaskId;
        public Dictionary<string, long> DefaultStatus;
        public Dictionary<string, Tuple<long, long>> StatusRange; // inclusive
        public Dictionary<string, List<ValueOrSource>> Deltas;
        public List<KeyValuePair<List<Conditional>, EntityChange>> ConditionalChanges;
        public Dictionary<string, string> Values;
        public List<string> Tags;
        /// <summary>
        /// Each entry is a child template Id plus status overrides, given as key and value pairs.
        /// </summary>
        public List<Tuple<long, List<Tuple<string, long>>>> ChildEntities;

        [NonSerialized]
        public Dictionary<string, long> ValuesLong;

        public static Dictionary<long, BaseEntity> BaseEntityById = new Dictionary<long, BaseEntity>();
    }
}
