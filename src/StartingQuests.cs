/*
 * Defines quest data as a ScriptableObject asset. Each QuestInfo carries an id, status, text, the
 * character or tags it belongs to, requirements with optional alternate sets, rewards with
 * optional alternate sets, and flags for how it is offered and ended. Apart from ToString, it is
 * data only.
 */
using System;
using SocialSimulator.Data;
using UnityEngine;

[CreateAssetMenu(fileName = "StartingQuests", menuName = "ScriptableObjects/StartingQuests", order = 1)]
public class StartingQuests : ScriptableObject {
    [Serializable]
    public class QuestRequirementInfo {
        public QuestRequirementType Type;
        public long ItemId;
        public int Amount;
        public StartingCharacter[] Characters;
        public string[] CharacterTags;
        public string[] Dialogs;
        public string Description;
        public string Scene;
        public bool Unlimited;
    }

    [Serializable]
    public class QuestRequirementInfos {
        public QuestRequirementInfo[] Infos;
        public string TurnInText;
        public string TurnInDialog;
    }

    [Serializable]
    public class QuestRewardInfo {
        public QuestRewardType Type;
        public long ItemId;
        public int Amount;
        public string TrainSkill;
        public long QuestId;
    }

    [Serializable]
    public class AlternateQuestRewardInfo {
        public QuestRewardInfo[] Rewards;
    }

    [Serializable]
    public class QuestInfo {
        public long Id;
        public QuestStatus Status;
        public string Title;
        public string Description;
        public QuestTags[] QuestTags;
        public StartingCharacter Character;
        public string[] CharacterTags;
        public long TimeUntilExpires;
        public QuestRequirementInfo[] Requirements;
        public string TurnInText;
        public string TurnInDialog;
        public QuestRequirementInfos[] AlternateRequirements;
        public UniqueSoldItem[] UniqueSoldItems;
        public QuestRewardInfo[] Rewards;
        public AlternateQuestRewardInfo[] AlternateRewards;
        public bool GameOverOnFailure;
        public bool AutoComplete;
        public bool BoardQuest;
        public bool PeopleQuest;
        public bool CannotReject;
        public bool HideRewards;
        public string LocationGroup;
        public bool FindNapoleon;

        /// <summary>
        /// Returns Title, so lists and logs show the quest by its title.
        /// </summary>
        public override string ToString() {
            return Title;
        }
    }

    public QuestInfo[] Quests;
}
