using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace SocialSimulator.Data
{
    /// <summary>
    /// Planning structure that takes a list of items to separate amongst
    /// a number of potential planner. Originally considered a network of
    /// things that connect to one another with different priorities.
    /// 
    /// Current it is just a list of planners to loop through, but could
    /// be changed back.
    /// 
    /// This structure of a network allows for certain behaviors to act in a
    /// dependent way. For instance, when a dependent behavior is checked to see
    /// if it can "absorb" the items already, the things that can be taken off
    /// of the dependent behavior would open up other things that could then
    /// absorb that lost amount. This network structure is naturally able to
    /// allow that kind of negotiation to take     place.
    /// 
    /// </summary>
    public class CharacterPlanner
    {
        /// <summary>
        /// Keys pair an item with a time; the value is how many of that item remain to place.
        /// </summary>
        public Dictionary<Tuple<StaticItem, FarmTime>, int> UnplannedItems;//null means no time defined, it can just go anywhere
        public Dictionary<Tuple<StaticItem, FarmTime>, int> PlannedItems;//planned timed items
        public List<Planner> Planners;

        private long _currentScore = 0;

        /// <summary>
        /// Places unplanned items one unit at a time, then repeatedly moves independent outputs to
        /// the earliest time where relocating them raises the score.
        /// </summary>
        public void Initialize(FarmTime currentTime)
        {
            long planningTime;

            foreach (var plan in Planners)
            {
                plan.CurrentTime = currentTime.CurrentTime;
            }
            //Start planning in order
            while (UnplannedItems.Keys.Count > 0)
            {
                // Taking one unit per pass lets each unit pick its own best chain of planners
                // given what earlier units already claimed.
                var key = UnplannedItems.Keys.First();
                var itemsToChange = new List<Tuple<StaticItem, int, long>> { new Tuple<StaticItem, int, long>(key.Item1, 1, currentTime.CurrentTime) };
                UnplannedItems[key] = UnplannedItems[key] - 1;
                if (UnplannedItems[key] == 0)
                    UnplannedItems.Remove(key);
                var result = CalculateBestValue(Planners, itemsToChange);
                // Zero-score placements are not applied, yet the unit is still counted as planned
                // below, so the loop always ends.
                if (result.Item1 > 0)
                {
                    var item = itemsToChange;
                    for (int i = 0; i < result.Item2.Count; i++) {
                        foreach (var x in item) {
                            Console.WriteLine(string.Format("{0} x{1} at {2} to {3}", x.Item1, x.Item2, new FarmTime(x.Item3), Planners[result.Item2[i].Item1]));
                        }
                        // Each step feeds the chosen planner the items the previous one displaced,
                        // replaying the chain CalculateBestValue found on the real planners;
                        // ValueToAdd must be called before Confirm so the choice index refers to
                        // that list.
                        item = Planners[result.Item2[i].Item1].ValueToAdd(item)[result.Item2[i].Item2].Item2;
                        Planners[result.Item2[i].Item1].Confirm(result.Item2[i].Item2);
                    }
                    _currentScore += result.Item1;
                }
                if (PlannedItems.ContainsKey(key))
                    PlannedItems[key]++;
                else
                    PlannedItems.Add(key, 1);
            }
            planningTime = currentTime.CurrentTime;
            {
                //Move things that are independently available as far left as possible until nothing independently useful is left.
                var allIndependentOutputs = new Dictionary<Planner, List<Tuple<long, List<Tuple<StaticItem, int, long>>>>>();
                foreach (var planner in Planners)
                {
                    // Independent outputs are read here and read again after each successful move.
                    allIndependentOutputs[planner] = planner.IndependentOutputs();
                }
                bool doSomethingAtStart = true;
                while (doSomethingAtStart)
                {
                    //Pull out the first moveable item, if there are any
                    var plannerIndices = new List<Tuple<Planner, int>> { };
                    long firstBeginning = long.MaxValue;
                    foreach (var planner in Planners)
                    {
                        for (int i = 0; i < allIndependentOutputs[planner].Count; i++)
                        {
                            var output = allIndependentOutputs[planner][i];
                            long firstTime = long.MaxValue;
                            foreach (var itemChange in output.Item2)
                            {
                                if (itemChange.Item3 < firstTime)
                                    firstTime = itemChange.Item3;
                            }
                            // Only outputs starting at or after planningTime are candidates; ties
                            // at the earliest start are all gathered and tried.
                            if (firstTime < firstBeginning && firstTime >= planningTime)
                            {
                                firstBeginning = firstTime;
                                plannerIndices = new List<Tuple<Planner, int>> { new Tuple<Planner, int>(planner, i) } ; //add operation
                            }
                            else if (firstTime == firstBeginning)
                            {
                                plannerIndices.Add(
                                    new Tuple<Planner, int>(planner, i)
                                ); //add operation
                            }
                        }
                    }
                    if (firstBeginning < long.MaxValue)
                    {
                        bool modifications = false;
                        //Try each one in turn, see if it actually helps
                        planningTime = firstBeginning;
                        foreach (var plannerIndex in plannerIndices)
                        {
                            var output = allIndependentOutputs[plannerIndex.Item1][plannerIndex.Item2];
                            // The stored score is negated to give the value of the current
                            // placement, which a move must beat.
                            long outputOriginalValue = -output.Item1;
                            //See if we gain any value by rearranging this

                            var fromMovingResult = CalculateBestValue(Planners, output.Item2);
                            var newGain = fromMovingResult.Item1;
                            if (newGain > outputOriginalValue)
                            {
                                var item = output.Item2;
                                foreach (var x in output.Item2) {
                                    Console.WriteLine(string.Format("{0} x{1} at {2} from {3}", x.Item1, x.Item2, new FarmTime(x.Item3), plannerIndex.Item1));
                                }
                                plannerIndex.Item1.ConfirmIndependent(plannerIndex.Item2);
                                modifications = true;

                                for (int i = 0; i < fromMovingResult.Item2.Count; i++) {
                                    foreach (var x in item) {
                                        Console.WriteLine(string.Format("{0} x{1} at {2} to {3}", x.Item1, x.Item2, new FarmTime(x.Item3), Planners[fromMovingResult.Item2[i].Item1]));
                                    }
                                    item = Planners[fromMovingResult.Item2[ i].Item1].ValueToAdd(item)[fromMovingResult.Item2[i].Item2].Item2;
                                    Planners[fromMovingResult.Item2[i].Item1].Confirm(fromMovingResult.Item2[i].Item2);
                                }
                                _currentScore += fromMovingResult.Item1;
                                foreach (var planner in Planners)
                                {
                                    allIndependentOutputs[planner] = planner.IndependentOutputs();
                                }
                                break;
                            }
                        }
                        // If nothing moved, planningTime advances by one so the same start time is
                        // skipped next pass.
                        if (!modifications)
                            planningTime++;
                    }
                    else
                    {
                        doSomethingAtStart = false;
                        // No candidate remains, so the scan stops.
                        planningTime = firstBeginning + 1;
                    }
                }
            }
        }

        /// <summary>
        /// Given our current network of planners, calculates the current best possible score to incorporate all of our items
        /// in arbitrary order.
        /// </summary>
        /// <param name="planners">List of current parallel planners to try in any order.</param>
        /// <param name="maxDepth">The maximum number of chained planners that we are going to check.</param>
        /// <returns>A tuple that returns the score, and a list of planners to call in order along with which possibility of those planners to use.</returns>
        private static Tuple<long, List<Tuple<int, int>>> CalculateBestValue(List<Planner> planners, List<Tuple<StaticItem, int, long>> itemsToAdd, int maxDepth = 5)
        {
            long maxVal = 0;
            List<Tuple<int, int>> currentOperations = new List<Tuple<int, int>>();
            for (int i = 0; i < planners.Count; i++)
            {
                var adds = planners[i].ValueToAdd(itemsToAdd);
                for (int j = 0; j < adds.Count; j++)
                {
                    var add = adds[j];
                    Tuple<long, List<Tuple<int, int>>> finalVal = null;
                    // Recursion happens only when the option displaces items and depth remains; at
                    // depth 0 displaced items contribute nothing.
                    if (add.Item2.Count > 0 && maxDepth > 0)
                    {
                        // All planners are cloned so the recursive branch sees the confirmed
                        // choice without affecting siblings being compared.
                        var plannerClone = planners.Select(plannerToClone => (Planner)plannerToClone.Clone()).ToList();
                        plannerClone[i].Confirm(j); // we don't need the output anyway, but this is important to keep track of what has been added.
                        finalVal = CalculateBestValue(plannerClone, add.Item2, maxDepth - 1);
                    }
                    // Strictly greater keeps the first option on ties; if nothing beats 0, an
                    // empty operation list with score 0 is returned.
                    if ((add.Item1 + (finalVal == null ? 0 : finalVal.Item1)) > maxVal)
                    {
                        maxVal = (add.Item1 + (finalVal == null ? 0 : finalVal.Item1));
                        if (finalVal != null)
                        {
                            // The chain is built front to back: this planner's choice precedes the
                            // choices that absorb its displaced items.
                            finalVal.Item2.Insert(0, new Tuple<int, int>(i, j));
                            currentOperations = finalVal.Item2;
                        }
                        else
                        {
                            currentOperations = new List<Tuple<int, int>> { new Tuple<int, int>(i, j) };
                        }
                    }
                }
            }
            return new Tuple<long, List<Tuple<int, int>>>(maxVal, currentOperations);
        }

        public void Equalize()
        {

        }
    }

    class ItemPlanner
    {
        public List<ItemPlan> ItemsAcquired;
        public Dictionary<long, int> ItemLinks;
    }
}
