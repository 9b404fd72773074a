using System;
using UnityEngine;

/// <summary>
/// One skill's row of the skills page: the skill's name, its level and experience bars (scaled
/// on y) and its perk boxes.
/// </summary>
[Serializable]
public class SkillPageInfo
{
    public string SkillName;
    public Transform SkillLevel;
    public Transform SkillExperience;
    public SkillPerkBox[] Boxes;
}
