/*
 * A quest entry with its offer terms (whether it can be rejected, days left, length, location
 * group and procedural type) plus a save mirror of it. Each class has a constructor that copies
 * every field from the other, converting the nested Quest to or from QuestSave using the shared
 * character list.
 */
using System.Collections.Generic;
using SocialSimulator.Data;

public class BoardQuest
{
    public Quest Quest;
    public bool CannotReject;
    public int DaysLeft;
    public long QuestLength;
    public string LocationGroup;
    public ProceduralQuestType Type;

    public BoardQuest()
    {
    }

    /// <summary>
    /// Rebuilds the entry from saved data. The nested Quest is rebuilt against the same
    /// allCharacters list that was used when saving.
    /// </summary>
    public BoardQuest(BoardQuestSave save, List<Character> allCharacters)
    {
        Quest = new Quest(save.Quest, allCharacters);
        CannotReject = save.CannotReject;
        DaysLeft = save.DaysLeft;
        QuestLength = save.QuestLength;
        LocationGroup = save.LocationGroup;
        Type = save.Type;
    }
}

public class BoardQuestSave
{
    public QuestSave Quest;
    public bool CannotReject;
    public int DaysLeft;
    public long QuestLength;
    public string LocationGroup;
    public ProceduralQuestType Type;

    public BoardQuestSave()
    {
    }

    /// <summary>
    /// Copies the runtime entry into save form, turning the nested Quest into a QuestSave with the
    /// same character list.
    /// </summary>
    public BoardQuestSave(BoardQuest quest, List<Character> allCharacters)
    {
        Quest = new QuestSave(quest.Quest, allCharacters);
        CannotReject = quest.CannotReject;
        DaysLeft = quest.DaysLeft;
        QuestLength = quest.QuestLength;
        LocationGroup = quest.LocationGroup;
        Type = quest.Type;
    }
}
