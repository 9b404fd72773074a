/*
 * Stored form of ScheduleSlot, holding the character as an int index into the character list used
 * when loading.
 */
using System;
using SocialSimulator.Data;
using UnityEngine.ResourceManagement.AsyncOperations;
using ScriptableObjects;

public class ScheduleSlotSave
{
    public int Character;
    public long Start, Finish;
    public ScheduleSlotType Type;
    public ProfessionSlot Slot = null;
    public ChoreSlot Chore = null;
    public int SubChore;
    public int N;
    public long Day;
    public bool Early;
}
