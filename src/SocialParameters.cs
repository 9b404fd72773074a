/*
 * Gathers the tuning values for villager social life into one ScriptableObject asset: proposals,
 * marriage and babies, appearance chances, farmhand tasks, social and graveyard visits, funerals,
 * weddings, village size limits, salaries, gifts and taxes. Nested serializable classes describe
 * the repeating entries, such as interaction scoring pieces, NPC interaction odds and
 * compatibility factors. Apart from NPCCompatibilityFactor.ToString, which formats a factor as
 * text, the file holds data only. Field initializers give the starting values of a new asset;
 * values saved in the asset replace them.
 */
using SocialSimulator.Data;
using System;
using UnityEngine;
using ScriptableObjects;

[CreateAssetMenu(fileName = "SocialParameters", menuName = "ScriptableObjects/SocialParameters", order = 1)]
public class SocialParameters : ScriptableObject {
    [Serializable]
    public class EntityStatusRequirement {
        public string Name;
        public bool LessThanOrEqual;
        public long Value;
    }

    [Serializable]
    public class FarmhandTask {
        public string Name;
        public string DisplayName;
        public long[] EntityIds;
        public string[] EntityTags;
        public EntityStatusRequirement[] EntityStatus;
        public EntityStatusRequirement[] ItemStatus;
        public long[] TaskIds;
        public string ToolTag;
        public Sprite Sprite;
        public long[] OtherEntityIds;
    }
    [Serializable]
    public class SocialLocationGroupInfo {
        public bool IsShop;
        public int ShopIndex;
        public string LocationGroup;
        public long StartTime;
        public long EndTime;
        public bool SeasonalTime;
        public float[] WeatherChance;
    }

    [Serializable]
    public class FuneralInfo {
        public string SpeakerScene;
        public string SpeakerLocation;
        public string LocationGroup;
    }

    [Serializable]
    public class SocialInteractionNetworkPiece {
        public int Add; //any piece can be negative
        public int AddPriority; //what order is this evaluated (lowest first)
        public float Multiply;
        public int MultiplyPriority; //what order this this evaluated (lowest first)
        public string[] Tags; // if empty, applies to all
        public string[] PlayerRelation; // if empty, all relations are valid
        public string[] TargetRelation; // if empty, all relations are valid
        public string[] TargetTag; // if this exists, it's only evaluated for the moment
        public int[] TargetRelationship;

        //score modifiers, if max = 0 it is unlimited
        public int MinPlayerScore;
        public int MaxPlayerScore;
        public int MinTargetScore;
        public int MaxTargetScore;
    }

    [Serializable]
    public class SocialInteractionPiece {
        public int Add; //any piece can be negative
        public int AddPriority; //what order is this evaluated (lowest first)
        /// <summary>
        /// Multiply has no initializer, so a new entry starts at 0, not 1.
        /// </summary>
        public float Multiply;
        public int MultiplyPriority; //what order this this evaluated (lowest first)
        public string[] Tags; // if empty, applies to all // 1 level recursive tag for NB conditions

        //score modifiers, if max = 0 it is unlimited
        public int MinScore;
        public int MaxScore;

        //only applies to adult relations, if empty it applies to all - also used for child adult social tags
        public string[] Relation;
    }

    [Serializable]
    public class SocialInteraction {
        public PlayerSocialInteractionType Type;
        public int Base;
        public SocialInteractionPiece[] Pieces;
        public SocialInteractionNetworkPiece[] NetworkPieces;
    }

    [Serializable]
    public class NPCSocialInteraction {
        public SocialEventType Type;
        public float SuccessBase;
        public float SuccessMax;
        public float SuccessMin;
        public int SuccessChange;
        public int FailureChange;

        public int MinCompatibility;
        public int MaxCompatibility;
    }

    [Serializable]
    public class NPCCompatibilityFactor {
        public int Delta;
        public string[] First;
        public string[] Second;
        public bool OneWay;

        /// <summary>
        /// Builds Delta, a space, the bracketed First list, the arrow and the bracketed Second
        /// list. Delta 5 with First {a, b}, Second {c} and OneWay false gives "5
        /// [a,b]&lt;-&gt;[c]". string.Join throws on a null array, so First and Second must be set.
        /// </summary>
        public override string ToString() {
            var sb = new System.Text.StringBuilder();
            sb.Append(Delta);
            sb.Append(" ");
            sb.Append("[");
            sb.Append(string.Join(",", First));
            sb.Append("]");
            if (OneWay) {
                sb.Append("->");
            } else {
                sb.Append("<->");
            }
            sb.Append("[");
            sb.Append(string.Join(",", Second));
            sb.Append("]");
            return sb.ToString();
        }
    }

    [Serializable]
    public class RelationshipDisplayName {
        public string Type;
        public SocialSimulator.Data.Gender Gender;
        public string DisplayText;
    }

    public int MinProposal;
    public float MinProposalChance;
    /// <summary>
    /// The marriage defaults are fractions, not percentages: .10 and .01.
    /// </summary>
    public double MarriageChance = .10;
    public double MarriageChanceIncreaseDaily = .01;
    public long MarriageChanceStartsAfterNumDays = 3;
    public long MarriageDaysUntilFirst = 3;
    public float MaxProposalChance;
    public StartingInventory ProposalRings;
    public int ProposalSuccessChange;
    public int ProposalFailureChange;
    public int MarriageShield = 3;
    public float BabyChance;
    public int DaysAfterKidForBaby;
    public long BabyFoodTicksMin;
    public long BabyFoodTicksMax;
    public float ChildGlassesChance = .1f;
    public float AdultGlassesChance = .1f;
    public float BeardChance = .2f;
    public float ChildHatChance = .2f;
    public float AdultHatChance = .3f;
    public int HalloweenMultiplier = 5;
    public Profession Farmhand;
    public int MinApprentice;
    public FarmhandTask[] FarmhandTasks;
    public long MinSocialStay;
    public long MaxSocialStay;
    public SocialLocationGroupInfo[] SocialLocationGroups;
    public int MaxSocialVisits;
    public int MaxSocialVisitsSocial;
    public int MaxSocialVisitsShy;
    public float SocialChance;
    public float SocialChanceSocial;
    public float SocialChanceShy;
    /// <summary>
    /// The defaults are -70, -30, 30 and 30, so ScoreFriend and ScoreAlly start out equal.
    /// </summary>
    public int ScoreRival = -70;
    public int ScoreDislike = -30;
    public int ScoreFriend = 30;
    public int ScoreAlly = 30;
    public int GraveyardNum;
    public long GraveyardStartTime;
    public long GraveyardEndTime;
    public long GraveyardMinStay;
    public long GraveyardMaxStay;
    public FuneralInfo[] FuneralInfos;
    public long FuneralStartTime;
    public long FuneralEndTime;
    public long FuneralShoes;
    public long FuneralClothesFemaleAdult;
    public long FuneralClothesMaleAdult;
    public long FuneralClothesFemaleKid;
    public long FuneralClothesMaleKid;
    public int MinFuneral;
    public int MaxFuneral;
    public int FuneralMaxFriends;
    public int FuneralMaxEnemies;
    /// <summary>
    /// The population defaults allow at most 12 children and 12 young adults, and 30 to 50 people
    /// overall.
    /// </summary>
    public int MaxChildrenInVillage = 12;
    public int MaxYoungAdultsInVillage = 12;
    public int MinPeopleInVillage = 30;
    public int MaxPeopleInVillage = 50;
    public int DaysUntilNextBoatJobPriorityIncrease = 7;
    public long WeddingStartTime;
    public long WeddingEndTime;
    public long WeddingClothesFemaleAdult;
    public long WeddingShoesFemaleAdult;
    public long WeddingClothesMaleAdult;
    public long WeddingShoesMaleAdult;
    public long WeddingHatFemaleAdult;
    public int WeddingMin;
    public int WeddingMax;
    public int WeddingMaxFriends;
    public double PregnancyChance;
    public int MinVillageSizeToLeave;
    public int MinDaysToLeave;
    public int MinRelationshipToLeaveLetter;
    /// <summary>
    /// The salary multiplier defaults fall from 5 for the mayor through 3 and 2 to 1 for the low
    /// tier.
    /// </summary>
    public float SalaryMultiplierMayor = 5;
    public float SalaryMultiplierHigh = 3;
    public float SalaryMultiplierMiddle = 2;
    public float SalaryMultiplierLow = 1;
    public float ChanceOfApprenticePerDay = .03f;
    public float ChanceOfWorkerPerDay = .25f;
    public float ChanceOfFamilyWorkerPerDay = 1;
    public InkType[] HairColors;
    public SocialInteraction[] SocialInteractions;
    public NPCSocialInteraction[] NPCSocialInteractions;
    public double InoculateRate;
    /// <summary>
    /// This double is set from the float literal .25f; 0.25 is exact in binary, so the default is
    /// exactly 0.25.
    /// </summary>
    public double InoculateRateCurious = .25f;
    public double InoculateRateSuperstitious;
    public AnimationCurve NPCInitialRelationshipsCurve;
    /// <summary>
    /// Each personality array holds three chances that sum to 1 in the defaults. The set is
    /// mirrored: Rival {.05, .2, .75} reverses Ally {.75, .2, .05}, Dislike reverses Friend, and
    /// Neutral is symmetric.
    /// </summary>
    public float[] ChanceAdultPersonalityRival = new float[] { .05f, .2f, .75f };
    public float[] ChanceAdultPersonalityDislike = new float[] { .15f, .35f, .5f };
    public float[] ChanceAdultPersonalityNeutral = new float[] { .25f, .5f, .25f };
    public float[] ChanceAdultPersonalityFriend = new float[] { .5f, .35f, .15f };
    public float[] ChanceAdultPersonalityAlly = new float[] { .75f, .2f, .05f };
    /// <summary>
    /// The defaults scale by 2, 1 and .5 for friendly, polite and frustrated.
    /// </summary>
    public float FriendlyToFriendlyMultiplier = 2;
    public float FriendlyToPoliteMultiplier = 1;
    public float FriendlyToFrustratedMultiplier = .5f;
    public float ChildKeepHalloweenCostume = .1f;
    public float NBChance = .05f;
    public int NextBabyMin = 5;
    public int NextBabyMax = 10;
    public float BackerTouristChance = .5f;
    public float BackerWorkerChance = .5f;
    public float TouristLemonChance = .1f;
    public NPCCompatibilityFactor[] NPCCompatibilityFactors;
    //Inventory per age group (which is a reference to an inventory)
    public ProfessionInventory ChildInventory;
    public ProfessionInventory AdultInventory;
    public ProfessionInventory MermaidInventory;

    //how much gold is spent per job type (used to take money out of the economy)
    public int ApprenticeGold;
    public int WorkerGold;
    public int HeadGold;

    public RelationshipDisplayName[] RelationshipDisplayNames;

    public DestinationAnimations[] HouseAnimations;
    public long HouseAnimationMin;
    public long HouseAnimationMax;
    public float HouseAnimationIdleMin;
    public float HouseAnimationIdleMax;

    public StartingInventory ChildGifts;
    public StartingInventory AdultGifts;

    /// <summary>
    /// The three tax fields have no initializer, so a new asset starts them at zero.
    /// </summary>
    public int TaxBase;
    public int TaxWeeklyIncrease;
    public int TaxMax;
}
