/*
 * Saves a task as its base id, string status entries, integer target pairs, a target entity and a
 * destination pair.
 */
using System;
using System.Collections.Generic;
using SocialSimulator.Data;

namespace SocialSimulator.Data
{
    public class TaskSave 
    {
        public long BaseTaskId;
        public Dictionary<string, string> Status;
        public Dictionary<int, int> Targets;
        public long TargetEntity;
        public Tuple<string, string> Destination; 
    }
}
