/*
 * Runs a modal choice between two perks for one skill level. ShowDialog fills both options from
 * the choice made at the previous level, and a click on an option marks it selected. The Yes
 * button records the chosen perk id in GameData and refreshes every SkillPerkBox, while a
 * background click closes the dialog without recording anything.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

[Serializable]
public class SkillPerkUI
{
    public Image Image;
    public TextMeshProUGUI Text;
    public Button Button;
    public int Perk;
}

public class SkillPerkDialog : MonoBehaviour
{
    public Button BackgroundButton;
    public Button YesButton;

    public TextMeshProUGUI DialogText;
    
    public SkillPerkUI[] Perks;
    public ColorBlock[] Colors;

    /// <summary>
    /// Index into Perks of the chosen option, -1 while none is chosen; Yes stays non-interactable
    /// at -1.
    /// </summary>
    private int _selected;

    // Start is called before the first frame update
    void Start()
    {
        BackgroundButton.onClick.AddListener(CloseNoBackground);
        YesButton.onClick.AddListener(CloseYes);

        for (int i = 0; i < Perks.Length; i++)
        {
            // Copying i gives each listener its own index instead of the shared loop variable.
            var index = i;
            Perks[i].Button.onClick.AddListener(() => OnPerkClick(index));
        }
    }

    void OnPerkClick(int i)
    {
        if (_selected != i)
        {
            SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);
            _selected = i;
            UpdateButtonStates();
        }
    }

    // Update is called once per frame
    void Update()
    {
        
    }
    
    void CloseNoBackground()
    {
        CloseDialog(false, true);
    }

    void CloseNo()
    {
        SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);
        CloseDialog(false);
    }
    
    void CloseYes()
    {
        // The interactable check keeps a click from recording a perk when no option is selected.
        if (YesButton.interactable)
        {
            SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);
            CloseDialog(true);
        }
    }

    public void ShowDialog(int skillIndex, int level)
    {
        _selected = -1;
        //open modal window!
        gameObject.SetActive(true);
        for (int i = 0; i < 2; i++)
        {
            int perkSkillIndex = 0;
            if (level != 0)
            {
                // Above level 0, the pair offered depends on the perk taken one level down. For
                // skill 2, a previous id of 202 gives 2, so the options are Perks[4] and Perks[5]
                // with ids 205 and 206; at level 0 the same skill offers ids 201 and 202.
                perkSkillIndex = GameData.Instance.GetPerkId(skillIndex, level - 1) - skillIndex * 100;
            }
            var perk = GameData.Instance.ConfigData.SkillLevels.All[skillIndex].Perks[perkSkillIndex* 2 + i];
            Perks[i].Image.sprite = perk.Sprite;
            Perks[i].Text.text = GameData.GetLocalizedSkillString(perk.Name) + "\n"+GameData.GetLocalizedSkillString(perk.Description);
            Perks[i].Perk = skillIndex * 100 + perkSkillIndex*2 + 1 + i;
        }

        UpdateButtonStates();
    }

    //0: BUTTON
    //1: BUTTON HL
    public void UpdateButtonStates()
    {
        for (int i = 0; i < Perks.Length; i++)
        {
            if (_selected == i)
            {
                Perks[i].Button.colors = Colors[1];
            }
            else
            {
                Perks[i].Button.colors = Colors[0];
            }
        }

        YesButton.interactable = _selected != -1;
    }

    public void CloseDialog(bool yes, bool cancel = false)
    {
        if (yes)
        {
            GameData.Instance.SkillPerks.Add(Perks[_selected].Perk);
            // Every box recomputes CanSkill and its sprite, so the new perk and the next level's
            // availability show at once.
            foreach (SkillPerkBox skillPerkBox in SkillPerkBox.All)
            {
                skillPerkBox.UpdateButton();
            }
        }
        gameObject.SetActive(false);
    }
}
