/*
 * Converts a runtime quest, with its requirements and rewards, into save objects built only from
 * values, strings, arrays and lists. QuestSave builds one QuestRequirementSave per requirement and
 * one QuestRewardSave per reward. It also builds one QuestRequirementsSave per alternate
 * requirement set, which builds its own QuestRequirementSave entries. Characters are stored as
 * their index in the AllCharacters list passed down the whole chain, so the same list in the same
 * order is needed to turn the indices back into characters.
 */
using System.Collections.Generic;
using System.Linq;
using SocialSimulator;
using SocialSimulator.Data;
using UnityEngine;

public class QuestRequirementSave
{
    public QuestRequirementType Type;
    public ItemSave Item;
    public int CurrentAmount;
    public int Amount;
    public bool Unlimited;

    public List<int> Characters;
    public List<int> TalkedTo;

    public string[] Tags;
    public string[] Dialogs;
    
    public string Description;
    public string Scene;

    public QuestRequirementSave() { }

    /// <summary>
    /// Characters maps every entry through IndexOf without filtering, so a character missing from
    /// AllCharacters is stored as -1. A null Characters or TalkedTo list stays null.
    /// </summary>
    public QuestRequirementSave(QuestRequirement questRequirement, List<Character> AllCharacters)
    {
        Amount = questRequirement.Amount;
        Characters = questRequirement.Characters?.Select(character => AllCharacters.IndexOf(character)).ToList();
        CurrentAmount = questRequirement.CurrentAmount;
        Description = questRequirement.Description;
        Dialogs = questRequirement.Dialogs;
        Item = ItemSave.Create(questRequirement.Item);
        Tags = questRequirement.Tags;
        // TalkedTo first drops characters not found in AllCharacters, so its indices are never -1
        // and it can be shorter than the source list.
        TalkedTo = questRequirement.TalkedTo?.Where(character => AllCharacters.Contains(character)).Select(character => AllCharacters.IndexOf(character)).ToList();
        Type = questRequirement.Type;
        Scene = questRequirement.Scene;
        Unlimited = questRequirement.Unlimited;
    }
}

public class QuestRequirementsSave
{
    public string TurnInText;
    public QuestRequirementSave[] Requirements;
    public string TurnInDialog;

    public QuestRequirementsSave() { }

    public QuestRequirementsSave(QuestRequirements questRequirement, List<Character> AllCharacters)
    {
        TurnInText = questRequirement.TurnInText;
        // Requirements is enumerated without a null check, so the source set must have a non-null
        // Requirements collection.
        Requirements = questRequirement.Requirements.Select(requirement => new QuestRequirementSave(requirement, AllCharacters)).ToArray();
        TurnInDialog = questRequirement.TurnInDialog;
    }
}

public class QuestRewardSave
{
    public QuestRewardType Type;
    public ItemSave Item;
    public int Amount;
    public string TrainSkill;
    public long QuestId;
    public QuestRewardSave() { }
    
    public QuestRewardSave(QuestReward questReward)
    {
        Amount = questReward.Amount;
        Item = ItemSave.Create(questReward.Item);
        Type = questReward.Type;
        TrainSkill = questReward.TrainSkill;
        QuestId = questReward.QuestId;
    }
}


[System.Serializable]
public class QuestSave
{
    public QuestStatus Status;
    public string Title;
    public string Description;
    public List<QuestTags> QuestTags;
    public List<string> Tags;
    public long TimeUntilExpires;
    public List<QuestRequirementSave> Requirements;
    public List<QuestRequirementsSave> AlternateRequirements;
    public List<QuestRewardSave> Rewards;
    public List<QuestRewardSave>[] AlternateRewards;
    public int QuestGiver;
    public List<bool> RewardCollected;
    public bool GameOverOnFailure;
    public bool AutoComplete;
    public bool Read;
    public List<UniqueSoldItem> UniqueSoldItems;
    public UniqueCollectable Collectable;
    public long BaseId;
    public string TurnInText;
    public string TurnInDialog;
    public int RequirementSatisfied;
    public bool HideRewards;
    public bool DiseaseQuest;

    /// <summary>
    /// Leaves every field at its default so an instance can be created empty and filled field by
    /// field.
    /// </summary>
    public QuestSave() { }

    public QuestSave(Quest q, List<Character> AllCharacters)
    {
        Status = q.Status;
        Title = q.Title;
        Description = q.Description;
        QuestTags = q.QuestTags.ToList<QuestTags>();
        Tags = q.Tags.ToList<string>();
        TimeUntilExpires = q.TimeUntilExpires;
        // Requirements and Rewards are enumerated directly and must be non-null.
        // AlternateRequirements and AlternateRewards go through ?. and stay null when the quest
        // has none.
        Requirements = q.Requirements.Select(questRequirement => new QuestRequirementSave(questRequirement, AllCharacters)).ToList();
        AlternateRequirements = q.AlternateRequirements?.Select(requirement => new QuestRequirementsSave(requirement, AllCharacters)).ToList();
        Rewards = q.Rewards.Select(questReward => new QuestRewardSave(questReward)).ToList();
        // Each alternate reward group becomes its own list, giving an array with one list of
        // QuestRewardSave per group, in the same order.
        AlternateRewards = q.AlternateRewards?.Select(reward => reward.Select(questReward => new QuestRewardSave(questReward)).ToList()).ToArray();
        // QuestGiver is -1 when the giver is not found in AllCharacters.
        QuestGiver = AllCharacters.IndexOf(q.QuestGiver);
        RewardCollected = q.RewardCollected;
        GameOverOnFailure = q.GameOverOnFailure;
        AutoComplete = q.AutoComplete;
        Read = q.Read;
        UniqueSoldItems = q.UniqueSoldItems;
        Collectable = q.Collectable;
        BaseId = q.BaseId;
        TurnInText = q.TurnInText;
        TurnInDialog = q.TurnInDialog;
        RequirementSatisfied = q.RequirementSatisfied;
        HideRewards = q.HideRewards;
        DiseaseQuest = q.DiseaseQuest;
    }
}
