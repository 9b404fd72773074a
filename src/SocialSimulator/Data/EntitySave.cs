/*
 * Flat save record of an Entity. Parent and children are held as UIds and the spawner plot as a
 * list index, -1 for none. Name is left out of the JSON when null.
 */
using UnityEngine;
using Newtonsoft.Json;

namespace SocialSimulator.Data
{
    public class EntitySave
    {
        public long UId;
        public bool MarkedForDelete;
        public bool NeedsLocation;
        public string SpawnArea;
        public long SpawnerId;
        public EntityStateSave EntityState;
        public string Scene;
        public string DestinationName;
        public int PlotSpawner;
        public long[] ChildEntities;
        public long ParentEntity;
        public long InitializedAs;
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string Name;
    }
}
