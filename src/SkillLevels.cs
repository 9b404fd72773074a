/*
 * Stores skill definitions and quality-roll tables, turning experience into levels and levels into
 * a random item quality. GenerateQuality(skill, ...) calls GetIncrease, which calls
 * GetLevel(string) to find the skill by name and GetLevel(int) to read the player's experience.
 * Condition modifiers and additive bonuses are then added, and the final level picks a
 * QualityRates row for a weighted copper, silver or gold roll. The level methods look skills up
 * through GameData.Instance.ConfigData.SkillLevels, not through this object's All, while the roll
 * reads this object's QualityRates.
 */
using System;
using SocialSimulator.Data;
using UnityEngine;

[CreateAssetMenu(fileName = "SkillLevels", menuName = "ScriptableObjects/SkillLevels", order = 1)]
public class SkillLevels : ScriptableObject {
    [Serializable]
    public class SkillPerkInfo {
        public string Name;
        public string Description;
        public Sprite Sprite;
        public float Multiplier;
    }

    [Serializable]
    public class SkillInfo {
        public string Name;
        public string DisplayName;
        /// <summary>
        /// Both level loops stop at the first threshold above the experience, so the entries must
        /// rise in order; entry i is the experience needed for level i+1.
        /// </summary>
        public int[] ExperienceToLevel;
        public SkillPerkInfo[] Perks;
        public string SkillUpStringBase;
        public string SkillUpStringExtra;
        public StartingInventory GuaranteedReward;
        public StartingInventory LowLevelPool;
        public StartingInventory HighLevelPool;

        /// <summary>
        /// Counts the thresholds at or below exp. With {100, 300, 600}, exp 350 passes 100 and 300
        /// and stops at 600, giving level 2; exp 600 or more gives 3, and an empty array gives 0.
        /// </summary>
        public int GetLevel(long exp) {
            int ret = 0;
            for (; ExperienceToLevel.Length > ret && ExperienceToLevel[ret] <= exp; ret++)
                ;
            return ret;
        }

        /// <summary>
        /// The reverse of GetLevel: level L needs ExperienceToLevel[L-1], so with {100, 300, 600}
        /// level 2 returns 300. Level 0 or below returns 0, and any level at or past the array
        /// length returns the last threshold.
        /// </summary>
        public long GetMinExp(int level) {
            if (level <= 0)
                return 0;
            if (level >= ExperienceToLevel.Length)
                return ExperienceToLevel[ExperienceToLevel.Length - 1];
            return ExperienceToLevel[level - 1];
        }
    }

    [Serializable]
    public class QualityRate {
        /// <summary>
        /// These are relative weights, not percentages: the three are summed, and each gets its
        /// share of the roll.
        /// </summary>
        public int CopperRate;
        public int SilverRate;
        public int GoldRate;
    }

    public SkillInfo[] All;
    public QualityRate[] QualityRates;

    public long SocialTalkExp;
    public long SocialInsultExp;
    public long SocialGreatGiftExp;
    public long SocialGoodGiftExp;
    public long SocialMehGiftExp;
    public long SocialBadGiftExp;

    /// <summary>
    /// Matches the exact name against the shared config's All. An unknown name leaves the index at
    /// -1, which GetLevel(int) turns into level 0.
    /// </summary>
    public int GetLevel(string skill) {
        SkillLevels levels = GameData.Instance.ConfigData.SkillLevels;
        int foundIndex = -1;
        for (int i = 0; i < levels.All.Length; i++) {
            if (levels.All[i].Name == skill) {
                foundIndex = i;
                break;
            }
        }
        return GetLevel(foundIndex);
    }

    /// <summary>
    /// Returns 0 for -1 before any lookup. Otherwise it reads the player's experience for that
    /// skill and counts thresholds the same way SkillInfo.GetLevel does.
    /// </summary>
    public int GetLevel(int foundIndex) {
        int skillLevel = 0;
        if (foundIndex == -1)
            return skillLevel;
        SkillInfo info = GameData.Instance.ConfigData.SkillLevels.All[foundIndex];
        long exp = GameData.Instance.PlayerCharacter.GetSkill(info.Name);
        if (foundIndex != -1) {
            for (; skillLevel < info.ExperienceToLevel.Length && exp >= info.ExperienceToLevel[skillLevel]; skillLevel++)
                ;
        }
        return skillLevel;
    }

    /// <summary>
    /// Starts from the raw level, adds the modifier for this skill name from every active player
    /// condition, then adds one skill-specific additive. The Farming additive needs an item tagged
    /// Crop; the other four skills get theirs whatever the item. The sum is not bounded here;
    /// GenerateQuality(int) clamps it.
    /// </summary>
    public int GetIncrease(string skill, BaseItem baseItem = null) {
        int skillLevel = GetLevel(skill);

        foreach (CurrentCondition cc in GameData.Instance.PlayerCharacter.Conditions) {
            if (cc.BaseCondition.SkillModifier != null && cc.BaseCondition.SkillModifier.ContainsKey(skill))
                skillLevel += cc.BaseCondition.SkillModifier[skill];
        }

        if (skill == "Farming" && baseItem != null && baseItem.Tags.Contains("Crop"))
            skillLevel += GameData.Instance.GetAdditive(1);
        else if (skill == "Foraging")
            skillLevel += GameData.Instance.GetAdditive(103);
        else if (skill == "Fishing")
            skillLevel += GameData.Instance.GetAdditive(203);
        else if (skill == "Crafting")
            skillLevel += GameData.Instance.GetAdditive(402);
        else if (skill == "Cooking")
            skillLevel += GameData.Instance.GetAdditive(502);
        return skillLevel;
    }

    /// <summary>
    /// increase is added after all other bonuses, so a skill at level 2 with increase 1 rolls on
    /// row 3.
    /// </summary>
    public int GenerateQuality(string skill, BaseItem baseItem = null, int increase = 0) {
        int skillLevel = GetIncrease(skill, baseItem);
        Debug.Log($"Generating quality for {baseItem} with {skill} at level {skillLevel} + ({increase} -> {skillLevel + increase})");
        return GenerateQuality(skillLevel + increase);
    }

    /// <summary>
    /// A level past the table uses the last row, so level 7 with five rows uses row 4.
    /// </summary>
    public int GenerateQuality(int level) {
        // Both bounds are clamped, so a negative level uses the first row.
        if (QualityRates.Length <= level)
            level = QualityRates.Length - 1;
        if (level < 0)
            level = 0;
        int total = QualityRates[level].CopperRate + QualityRates[level].SilverRate + QualityRates[level].GoldRate;
        int rand = GameData.Instance.r.Next(total);
        Debug.Log($"Random roll was {rand}/{total} with 0/{QualityRates[level].CopperRate}/{QualityRates[level].CopperRate + QualityRates[level].SilverRate} -> {(QualityRates[level].CopperRate * 100) / total}%/{(QualityRates[level].SilverRate * 100) / total}%/{(QualityRates[level].GoldRate * 100) / total}%");
        // The roll falls into consecutive bands. With rates 60/30/10, rolls 0-59 give 0 (copper),
        // 60-89 give 1 (silver) and 90-99 give 2 (gold); a rate of 0 leaves its band empty.
        if (rand < QualityRates[level].CopperRate) {
            Debug.Log("Generated copper");
            return 0;
        }
        if (rand < QualityRates[level].CopperRate + QualityRates[level].SilverRate) {
            Debug.Log("Generated silver");
            return 1;
        }
        Debug.Log("Generated gold");
        return 2;
    }
}
