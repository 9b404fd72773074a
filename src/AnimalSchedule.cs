using System;
using SocialSimulator.Data;

/// <summary>
/// An animal that an event brings in, with the stats it starts with.
/// </summary>
[Serializable]
public class AnimalSchedule
{
    public AnimalType Type;
    public StartingCharacter.StartingAnimalStat[] StartingAnimalStats;
}
