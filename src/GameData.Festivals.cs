using System;
using System.Collections.Generic;
using System.Linq;
using SocialSimulator.Data;
using UnityEngine;
using static StartingInventory;

public partial class GameData : MonoBehaviour
{
    /// <summary>
    /// The festivals' turns that come with the hour: the bake-off's judges keep to the venue from
    /// the sign-up, and go on with their day once it is judged; the clock stops (Run) at the end of the
    /// fishing (16:00) and at the crafting contest (15:00) until the player who signed up is moved
    /// to the venue; the bake-off is judged at its end time; in the tent, the player's entry is
    /// chosen as the contest's cutscene begins.
    /// </summary>
    void UpdateFestivals()
    {
        if (UnloadingScene || Sleeping || Fading || MenuOpen)
        {
            return;
        }
        long timeOfDay = CurrentSimulation.CurrentTime.GetTimeOfDay();
        if (CutsceneMode == CutsceneMode.NONE)
        {
            if (BakeOffData != null && timeOfDay >= ConfigData.BakeOffInfo.SignUpStart && timeOfDay < ConfigData.BakeOffInfo.EndTime && IsHoliday() == "BakeOff")
            {
                SeatBakeOffJudges();
            }
            // Out of its hours (once the bake-off is judged) its judges go on with their day.
            else if (BakeOffData != null && !BakeOffData.Running)
            {
                ReleaseBakeOffJudges();
            }
            if (FishingData != null && FishingData.Accepted && !FishingData.Teleported && timeOfDay >= FarmTime.TICKS_IN_DAY - 28800 && IsHoliday() == "FishingDay")
            {
                FishingData.Teleported = true;
                SceneAndLocation venue = ConfigData.FishingDayInfo.LocationReserve[0];
                LoadScene(venue.Scene, venue.Location);
            }
            else if (CraftingContestData != null && CraftingContestData.Accepted && !CraftingContestData.Teleported && timeOfDay >= FarmTime.TICKS_IN_DAY - 32400 && IsHoliday() == "CraftingContest")
            {
                CraftingContestData.Teleported = true;
                LoadScene("Section_03_TentInterior", "Contest_Entry");
            }
            else if (BakeOffData != null && BakeOffData.Running && timeOfDay >= ConfigData.BakeOffInfo.EndTime)
            {
                JudgeBakeOff();
                // The venue is entered again, where its end cutscene announces the winner.
                LoadScene("Section_04_ForestField", "02_Contestant_Counter_01");
            }
        }
        else if (CutsceneMode == CutsceneMode.TOTAL && _currentScene == "Section_03_TentInterior" && CraftingContestData != null && CraftingContestData.Accepted && !CraftingContestData.Selected)
        {
            List<StaticItem> entries = PlayerCharacter.Inventory.Keys.Where(item => CanCraftingContest(item.BaseItem)).ToList();
            OpenWithItemsAndStopTime(entries, choice =>
            {
                OnCraftingContestItemChosen(choice);
                if (CraftingContestData.Winner == 3)
                {
                    foreach (InventoryInfo info in ConfigData.CraftingContestInfo.Winnings.Items)
                    {
                        AddToPlayerInventory(new Tuple<StaticItem, int>(info.GetItem(), info.Amount));
                    }
                }
                Time.timeScale = SpeedMultiplier;
            });
        }
    }

    /// <summary>
    /// Ends the bake-off: the dishes given score TotalScore, and the player wins with ToWin or
    /// more, else one of the other contestants; the contest's kitchen is left and the player's
    /// own items come back, with the rewards for a win.
    /// </summary>
    void JudgeBakeOff()
    {
        BakeOffData.Running = false;
        BakeOffData.Finished = true;
        if (BakeOffData.TotalScore >= ConfigData.BakeOffInfo.ToWin || BakeOffData.Contestants.Length == 0)
        {
            BakeOffData.Winner = PlayerCharacter;
        }
        else
        {
            BakeOffData.Winner = BakeOffData.Contestants[r.Next(BakeOffData.Contestants.Length)];
        }
        ReturnBakeOffItems();
        if (BakeOffData.Winner == PlayerCharacter && ConfigData.BakeOffInfo.Rewards != null)
        {
            foreach (InventoryInfo info in ConfigData.BakeOffInfo.Rewards.Items)
            {
                AddToPlayerInventory(new Tuple<StaticItem, int>(info.GetItem(), info.Amount));
            }
        }
    }
}
