/*
 * Defines an int pair struct and a serializable record of what the player has done on the farm,
 * made of sets of animals, items and events plus a last-on-farm time.
 */
using SocialSimulator.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public struct IntPair
{
    public int Item1;
    public int Item2;

    public IntPair(int item1,int item2)
    {
        Item1 = item1;
        Item2 = item2;
    }
}

//This is just achievement data from what the player's done in the farm.
[Serializable]
public class AchievementData
{
    public int CoinsSold;
    public int Dye;
    /// <summary>
    /// Hash sets hold each entry once, so their counts are of distinct values, not totals.
    /// </summary>
    public HashSet<AnimalType> AnimalsPet = new HashSet<AnimalType>();

    //Fish
    public HashSet<long> FishCaught = new HashSet<long>();
    //Food
    public HashSet<long> Cooked = new HashSet<long>();
    public HashSet<HolidayEvent> EventsWon = new HashSet<HolidayEvent>();

    public HashSet<AnimalType> FarmAnimals = new HashSet<AnimalType>();
    /// <summary>
    /// Set from FarmTime.InitialTime.CurrentTime when the record is constructed.
    /// </summary>
    public long LastTimeOnFarm = FarmTime.InitialTime.CurrentTime;
    public HashSet<long> Harvested = new HashSet<long>();
    public HashSet<long> DairyProduced = new HashSet<long>();
    public HashSet<long> DyesProduced = new HashSet<long>();
}
