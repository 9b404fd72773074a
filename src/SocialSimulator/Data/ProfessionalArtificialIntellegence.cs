/*
 * Task-picking strategy holding an item template and a seeded random generator, whose PickTask
 * returns null for every call, so no task is chosen through it.
 */
using System;
using System.Collections.Generic;

namespace SocialSimulator.Data
{
    class ProfessionalArtificialIntellegence : ArtificialIntellegence
    {
        private List<BaseTask> _toDo = new List<BaseTask>();
        private Random r;
        private BaseItem baseItem;
        public bool ConsiderOwnedItems;
        public ProfessionalArtificialIntellegence(BaseItem baseItem, int seed) 
        {
            this.baseItem = baseItem;
            r = new Random(seed);
        }

        public override TaskChoice PickTask(Character character, FarmTime time, Simulation simulation)
        {
            return null;
        }
    }
}
