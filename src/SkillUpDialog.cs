/*
 * Shows the dialog for a skill reaching a new level and applies its reward to the current
 * simulation. At levels 5 and 10, Initialize offers two perks, and the perk buttons wired in Start
 * store the one picked. At other levels it grants one unknown product, trying guaranteed rewards
 * first, then the high-level pool, then the low-level pool. CheckIfKnown filters candidates, and
 * FindRecipe or FindBlueprint records the winner as known.
 */
using System;
using System.Collections.Generic;
using SocialSimulator.Data;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SkillUpDialog : MonoBehaviour
{
    public TextMeshProUGUI TitleText;
    public TextMeshProUGUI RewardText;
    public TextMeshProUGUI RecipesText;
    public ItemDropBox RecipeBox;
    public Button ConfirmButton;

    public GameObject DefaultDialog;
    public GameObject SkillChoiceDialog;
    /// <summary>
    /// Initialize fills two entries for the perk choice, and Start gives every entry a click
    /// handler.
    /// </summary>
    public SkillPerkUI[] Perks;
    public ColorBlock[] Colors;

    public bool MightReload;

    public void Initialize(int skillIndex, int newLevel)
    {
        var choice = false;
        var choiceIndex = 0;
        // Level 5 gives choiceIndex 0 and level 10 gives 1; every other level takes the reward
        // path.
        if (newLevel == 5 || newLevel == 10)
        {
            choice = true;
            choiceIndex = (newLevel - 5) / 5;
        }

        var info = GameData.Instance.ConfigData.SkillLevels.All[skillIndex];

        TitleText.text = string.Format(GameData.GetLocalizedUIString("Skill Up - Title"), GameData.GetLocalizedSkillString(info.DisplayName));


        // SKILL EXPERT
        if (choice)
        {
            SkillChoiceDialog.SetActive(true);
            DefaultDialog.SetActive(false);
            for (var i = 0; i < 2; i++)
            {
                var x = 0;
                // At level 10, x is the offset of the perk taken earlier within this skill's id
                // range. For example, an id of 302 for skill 3 gives x = 2, so perks 4 and 5 are
                // shown. At level 5, x stays 0 and perks 0 and 1 are shown.
                if (choiceIndex != 0) x = GameData.Instance.GetPerkId(skillIndex, choiceIndex-1) - skillIndex*100;
                var perk = info.Perks[x*2 + i];

                Perks[i].Image.sprite = perk.Sprite;
                Perks[i].Text.text = GameData.GetLocalizedSkillString(perk.Name) + "\n" + GameData.GetLocalizedSkillString(perk.Description);
                // Perk ids are skillIndex*100 plus a one-based slot, so skill 3 at level 5 offers
                // 301 and 302.
                Perks[i].Perk = skillIndex*100 + x*2 + 1 + i;

                // Both offered ids are removed first so that only the clicked one is added back in
                // OnPerkClick.
                GameData.Instance.SkillPerks.Remove(Perks[i].Perk);
            }
        }
        else
        {
            SkillChoiceDialog.SetActive(false);
            DefaultDialog.SetActive(true);
            BaseItem item = null;

            // Find one of the guaranteed rewards we don't have
            if (info.GuaranteedReward != null)
            {
                var items = info.GuaranteedReward.Items;
                foreach (var itemInfo in items)
                {
                    // For guaranteed entries, Amount is the exact unlock level. The first unknown
                    // match wins and is used without blueprint or recipe mapping.
                    if (itemInfo.Amount != newLevel) continue;
                    if (CheckIfKnown(itemInfo.Item)) continue;

                    item = BaseItem.AllItemsById[itemInfo.Item];
                    break;
                }
            }

            // If we couldn't find a guaranteed reward, pick one from the high level pool
            if (item == null && info.HighLevelPool != null && newLevel > 5)
            {
                var itemIds = new List<long>();

                var items = info.HighLevelPool.Items;
                foreach (var itemInfo in items)
                {
                    // Here Amount is a minimum level, so entries above the new level are skipped.
                    if (itemInfo.Amount > newLevel) continue;

                    var id = itemInfo.Item;

                    // Blueprint and Recipe items name their target through a Values string parsed
                    // as an id. The candidate becomes that product, so CheckIfKnown and FindRecipe
                    // or FindBlueprint can match it.
                    if (BaseItem.AllItemsById[id].Tags.Contains("Blueprint")) id = Blueprint.BlueprintsById[long.Parse(BaseItem.AllItemsById[id].Values["Blueprint"])].ProductId;
                    else if (BaseItem.AllItemsById[id].Tags.Contains("Recipe")) id = Recipe.RecipesById[long.Parse(BaseItem.AllItemsById[id].Values["Recipe"])].ProductId;

                    if (CheckIfKnown(id)) continue;

                    itemIds.Add(id);
                }

                // Picks uniformly among the remaining candidates. If none remain, item stays null
                // and the low-level pool is tried.
                if(itemIds.Count > 0) item = BaseItem.AllItemsById[itemIds[new System.Random().Next(itemIds.Count)]];
            }

            // If we couldn't find a high-level reward, pick one from the low-level pool
            if (item == null && info.LowLevelPool != null)
            {
                var itemIds = new List<long>();

                var items = info.LowLevelPool.Items;
                foreach (var itemInfo in items)
                {
                    // This uses the same filtering as the high-level pool but without the above-5
                    // requirement, so it is the fallback at every non-choice level.
                    if (itemInfo.Amount > newLevel) continue;

                    var id = itemInfo.Item;

                    if (BaseItem.AllItemsById[id].Tags.Contains("Blueprint")) id = Blueprint.BlueprintsById[long.Parse(BaseItem.AllItemsById[id].Values["Blueprint"])].ProductId;
                    else if (BaseItem.AllItemsById[id].Tags.Contains("Recipe")) id = Recipe.RecipesById[long.Parse(BaseItem.AllItemsById[id].Values["Recipe"])].ProductId;

                    if (CheckIfKnown(id)) continue;

                    itemIds.Add(id);
                }

                if (itemIds.Count > 0) item = BaseItem.AllItemsById[itemIds[new System.Random().Next(itemIds.Count)]];
            }

            if (string.IsNullOrWhiteSpace(info.SkillUpStringExtra))
            {
                RewardText.text = GameData.GetLocalizedUIString(info.SkillUpStringBase);
            }
            else
            {
                RewardText.text = string.Format(GameData.GetLocalizedUIString(info.SkillUpStringBase), GameData.GetLocalizedUIString(info.SkillUpStringExtra));
            }

            if (item != null)
            {
                RecipesText.gameObject.SetActive(true);
                RecipeBox.gameObject.SetActive(true);
                RecipeBox.StaticItem = new StaticItem(BaseItem.AllItemsById[item.Id], null);
                RecipeBox.Update();

                // A matching recipe takes precedence, and a blueprint is looked up only when no
                // recipe matches. Only blueprints trigger the achievement check.
                var recipe = FindRecipe(item.Id);
                if (recipe != -1)
                {
                    GameData.Instance.CurrentSimulation.KnownRecipes.Add(recipe);
                }
                else
                {
                    var blueprint = FindBlueprint(item.Id);
                    if (blueprint != -1)
                    {
                        GameData.Instance.CurrentSimulation.KnownBlueprints.Add(blueprint);
                        GameData.Instance.CheckBlueprintsAchievement();
                    }
                    else
                    {
                        Debug.LogError("Could not find blueprint or recipe for: " + item);
                    }
                }
            }
            else
            {
                RecipesText.gameObject.SetActive(false);
                RecipeBox.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Compares product ids rather than recipe or blueprint ids, so any known entry yielding the
    /// same product counts.
    /// </summary>
    private bool CheckIfKnown(long id)
    {
        foreach (var knownBlueprint in GameData.Instance.CurrentSimulation.KnownBlueprints)
        {
            if (Blueprint.BlueprintsById[knownBlueprint].ProductId == id) return true;
        }

        foreach (var knownRecipe in GameData.Instance.CurrentSimulation.KnownRecipes)
        {
            if (Recipe.RecipesById.ContainsKey(knownRecipe) && Recipe.RecipesById[knownRecipe].ProductId == id) return true;
        }

        return false;
    }

    /// <summary>
    /// Returns the first recipe whose product matches, or -1 if none does; FindBlueprint works the
    /// same way over blueprints.
    /// </summary>
    private long FindRecipe(long id)
    {
        foreach (var recipe in Recipe.All)
        {
            if (recipe.ProductId == id) return recipe.Id;
        }

        return -1;

    }

    private long FindBlueprint(long id)
    {
        foreach (var blueprint in Blueprint.All)
        {
            if (blueprint.ProductId == id) return blueprint.Id;
        }

        return -1;
    }

    // Start is called before the first frame update
    void Start()
    {
        ConfirmButton.onClick.AddListener(Close);

        for (var i = 0; i < Perks.Length; i++)
        {
            // Copies the index so each lambda keeps its own value; capturing i directly would give
            // every button the final value of i.
            var i1 = i;
            Perks[i].Button.onClick.AddListener(() => OnPerkClick(i1));
        }
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    void OnPerkClick(int i)
    {
        // Adds the perk id that Initialize stored on this entry.
        GameData.Instance.SkillPerks.Add(Perks[i].Perk);
        Close();
    }

    private void Close()
    {
        SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);
        GameData.Instance.CloseSkillUpDialog();
    }
}
