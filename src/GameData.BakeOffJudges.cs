using System;
using System.Collections.Generic;
using SocialSimulator.Data;
using UnityEngine;
using static SimpleSchedule;

public partial class GameData : MonoBehaviour
{
    /// <summary>
    /// The bake-off's judges keep their places at the venue (BakeOff_Judge_01 and on, in
    /// Section_04_ForestField) from the sign-up until the bake-off's end: each judge doing
    /// something else walks there, and the walk goes on into the judging, which lasts until
    /// ReleaseBakeOffJudges ends it.
    /// </summary>
    void SeatBakeOffJudges()
    {
        BaseTask walk = BaseTask.AllTasksById[16340];
        BaseTask judging = BaseTask.AllTasksById[16341];
        for (int i = 0; i < BakeOffData.Judges.Length; i++)
        {
            Character judge = BakeOffData.Judges[i];
            if (judge.CurrentTask != null && (judge.CurrentTask.BaseTask == walk || judge.CurrentTask.BaseTask == judging))
            {
                continue;
            }
            UnityDestination seat = _atlas.DestinationsBySceneAndName["Section_04_ForestField"]["BakeOff_Judge_0" + (i + 1)];
            // A judge who is nowhere yet (one the game made, before the day books its place)
            // has nowhere to walk from: it comes to its seat.
            if (judge.Location == null)
            {
                judge.Location = new UnityLocation() { Scene = seat.Scene, First = seat, LastKnownLocation = new SerializableVector3(seat.Position) };
            }
            judge.CurrentTask = new CurrentTask()
            {
                BaseTask = walk,
                Destination = seat,
                Status = new Dictionary<string, string>(),
                Targets = new Dictionary<int, Item>()
            };
            judge.TaskTime = -1;
            _atlas.StartTravel(judge.Location, seat, judge.Allowances);
        }
    }

    /// <summary>
    /// Ends the judging: each judge still at it (or still sitting at its seat) leaves the seat
    /// for where its day has it now, its bed when the day books nothing then, as a queued move
    /// that is due.
    /// </summary>
    void ReleaseBakeOffJudges()
    {
        BaseTask walk = BaseTask.AllTasksById[16340];
        BaseTask judging = BaseTask.AllTasksById[16341];
        for (int i = 0; i < BakeOffData.Judges.Length; i++)
        {
            Character judge = BakeOffData.Judges[i];
            UnityDestination seat = _atlas.DestinationsBySceneAndName["Section_04_ForestField"]["BakeOff_Judge_0" + (i + 1)];
            bool seated = judge.Location != null && judge.Location.First == seat && !judge.Location.Traveling;
            if (!seated && (judge.CurrentTask == null || (judge.CurrentTask.BaseTask != walk && judge.CurrentTask.BaseTask != judging)))
            {
                continue;
            }
            judge.CancelTask();
            Slot slot = CurrentSlot.ContainsKey(judge) ? CurrentSlot[judge] : null;
            UnityDestination place = slot != null ? PlaceOf(slot)
                : CharacterToHouses.ContainsKey(judge) ? _atlas.DestinationsBySceneAndName[CharacterToHouses[judge].BedScene][CharacterToHouses[judge].BedLocation] : null;
            if (place != null)
            {
                NextSlot[judge] = slot;
                NextMove[judge] = new Tuple<long, UnityDestination, int, float>(CurrentSimulation.CurrentTime.CurrentTime, place, slot != null ? slot.WalkOverride : -1, 0);
            }
        }
    }
}
