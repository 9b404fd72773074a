/*
 * Draws each listed skill's level and experience bars from the player's experience, scaling the
 * bars vertically so that level 10 fills them. Start runs Update once so the bars are correct
 * before the first frame.
 */
using UnityEngine;

public class SkillsPage : MonoBehaviour
{
    public SkillPageInfo[] Infos;
    
    // Start is called before the first frame update
    void Start()
    {
        Update();
    }

    // Update is called once per frame
    void Update()
    {
        if (GameData.Instance != null && GameData.Instance.PlayerCharacter != null)
        {
            for (int i = 0; i < Infos.Length; i++)
            {
                var xp = GameData.Instance.PlayerCharacter.GetSkill(Infos[i].SkillName);
                var skillLevels = GameData.Instance.ConfigData.SkillLevels;
                int foundIndex = -1;
                // The skill's config entry is found by matching names; a name with no match leaves
                // its bars unchanged.
                for (int s = 0; s < skillLevels.All.Length; s++)
                {
                    if (skillLevels.All[s].Name == Infos[i].SkillName)
                    {
                        foundIndex = s;
                        break;
                    }
                }

                if (foundIndex != -1)
                {
                    var level = skillLevels.All[foundIndex].GetLevel(xp);
                    xp -= skillLevels.All[foundIndex].GetMinExp(level);
                    var sliceLevel = level / 10f;
                    Infos[i].SkillLevel.localScale = new Vector3(1,sliceLevel,1);
                    var min = skillLevels.All[foundIndex].GetMinExp(level);
                    if (level < skillLevels.All[foundIndex].ExperienceToLevel.Length)
                    {
                        // The experience bar adds this level's progress on top of the level bar.
                        // Level 3 with minimums 300 and 500 and 400 xp gives 0.3 + (100/200)/10 =
                        // 0.35. At the last level this bar is not updated.
                        Infos[i].SkillExperience.localScale = new Vector3(1,sliceLevel + ((float)xp / (float)(skillLevels.All[foundIndex].GetMinExp(level+1)-min))/10f,1);
                    }
                }
            }
        }
    }
}
