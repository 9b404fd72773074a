using System;
using System.Collections.Generic;
using UnityEngine;

namespace SocialSimulator.Data
{
    /// <summary>
    /// An element in the network of planners, this allows
    /// planners to perform a function directly on a list of items to be changed,
    /// being given a chance to determine how well it is able to fit multiple items,
    /// their times, their tags, etc.
    /// </summary>
    public abstract class Planner : ICloneable
    {
        protected Character _character;
        public long CurrentTime;
        public Dictionary<StaticItem, Tuple<int, long>> ItemsPlanned;
        public Planner(Character c)
        {
            _character = c;
        }

        /// <summary>
        /// Takes a planner, and feeds it items that need to be added, the planner responds with the
        /// items that can't be accommodated by the proposed score.
        /// </summary>
        /// <param name="ToChange">a list of items to change with their counts and times</param>
        /// <returns>a list of possible items that can be removed, scored</returns>
        public abstract List<Tuple<long, List<Tuple<StaticItem, int, long>>>> ValueToAdd(List<Tuple<StaticItem, int, long>> ToChange);
        /// <summary>
        /// causes the planner to accept the item from the period, so that if similar planned items are changed after the planning session,
        /// it is more likely to take that into consideration.
        /// </summary>
        public abstract void Confirm(int choice);

        /// <summary>
        /// Returns a list of items that can be removed entirely from the planner without affecting its future value.
        /// </summary>
        public abstract List<Tuple<long, List<Tuple<StaticItem, int, long>>>> IndependentOutputs();
        /// <summary>
        /// The choice index refers to the list from the most recent IndependentOutputs call.
        /// </summary>
        public abstract void ConfirmIndependent(int choice);
        public abstract object Clone();
        public abstract List<Tuple<long, long, UnityDestination>> PlanDay(FarmTime time);

        public abstract TaskChoice PickTask(FarmTime time, Simulation simulation);
    }
}
