/*
 * Runtime quest requirement and reward types, each rebuilt from its save counterpart. Requirement
 * character lists come back from saved integer indices into a shared allCharacters list.
 * QuestRequirements wraps a list of requirements with turn-in text and dialog. QuestReward can
 * also be built from a QuestRewardInfo, which looks the item up by id.
 */
using System.Collections.Generic;
using System.Linq;
using SocialSimulator.Data;
using static StartingQuests;

public class QuestRequirement
{
    public QuestRequirementType Type;
    public StaticItem Item;
    public int CurrentAmount;
    public int Amount;
    public List<Character> Characters;
    public List<Character> TalkedTo;
    public string[] Tags;
    public string[] Dialogs;
    public string Description;
    public string Scene;
    public bool Unlimited;

    public QuestRequirement()
    {
    }
    
    public QuestRequirement(QuestRequirementSave requirement, List<Character> allCharacters)
    {
        Amount = requirement.Amount;
        // Saved indices outside 0..Count-1 are dropped rather than throwing: with 3 characters,
        // indices [0, 5, 2] yield characters 0 and 2. A null saved list stays null.
        Characters = requirement.Characters?.Where(i => 0 <= i && i < allCharacters.Count).Select(i => allCharacters[i]).ToList();
        CurrentAmount = requirement.CurrentAmount;
        Description = requirement.Description;
        Dialogs = requirement.Dialogs;
        Item = StaticItem.Create(requirement.Item);
        Tags = requirement.Tags;
        TalkedTo = requirement.TalkedTo?.Where(i => 0 <= i && i < allCharacters.Count).Select(i => allCharacters[i]).ToList();
        Type = requirement.Type;
        Scene = requirement.Scene;
        Unlimited = requirement.Unlimited;
    }
}

public class QuestRequirements
{
    public List<QuestRequirement> Requirements;
    public string TurnInText;
    public string TurnInDialog;

    public QuestRequirements()
    {
    }
    
    public QuestRequirements(QuestRequirementsSave requirements, List<Character> allCharacters)
    {
        TurnInText = requirements.TurnInText;
        // Each saved requirement maps one-to-one, in order, to a new QuestRequirement that shares
        // the same allCharacters list.
        Requirements = requirements.Requirements.Select(requirement => new QuestRequirement(requirement, allCharacters)).ToList();
        TurnInDialog = requirements.TurnInDialog;
    }
}

public class QuestReward
{
    public QuestRewardType Type;
    public StaticItem Item;
    public int Amount;
    public string TrainSkill;
    public long QuestId;

    public QuestReward()
    {
    }
    
    public QuestReward(QuestRewardSave reward)
    {
        Amount = reward.Amount;
        Item = StaticItem.Create(reward.Item);
        Type = reward.Type;
        QuestId = reward.QuestId;
        TrainSkill = reward.TrainSkill;
    }

    public QuestReward(QuestRewardInfo reward)
    {
        Type = reward.Type;
        Amount = reward.Amount;
        // An id missing from AllItemsById leaves Item null instead of throwing. A found item is
        // wrapped in a new StaticItem with null as its second argument.
        Item = BaseItem.AllItemsById.ContainsKey(reward.ItemId) ? new StaticItem(BaseItem.AllItemsById[reward.ItemId], null) : null;
        QuestId = reward.QuestId;
        TrainSkill = reward.TrainSkill;
    }
}
