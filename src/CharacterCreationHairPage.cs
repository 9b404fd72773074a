/*
 * Builds the hair page of character creation, where colour buttons set the ink of both the HAIR
 * and BEARD slots and hair boxes choose the HAIR cosmetic of GameData.Instance.PlayerCharacter.
 * Item setup waits for game data: Start and Update call InitWithGameData, whose body runs once,
 * the first time GameData.Instance exists. Colour listeners are attached in Start whether or not
 * that setup has run.
 */
using System.Collections.Generic;
using SocialSimulator.Data;
using UnityEngine;
using UnityEngine.Serialization;

public class CharacterCreationHairPage : CharacterCreationPage
{
    /// <summary>
    /// Ink written to both the HAIR and BEARD slots during setup. Start highlights every colour
    /// option whose Ink equals it.
    /// </summary>
    public InkType Default;

    public HairColorOption[] HairColors;

    /// <summary>
    /// Parallel to HairIds: the box at index i shows the item whose id is HairIds[i].
    /// </summary>
    public TradeItemBox[] HairBoxes;
    public long[] HairIds;

    bool init;

    public override void InitSelectables()
    {
        foreach (HairColorOption item in HairColors)
        {
            Parent.SelectableMenu.Add(item.SelectButton);
        }

        foreach (TradeItemBox item in HairBoxes)
        {
            Parent.SelectableMenu.Add(item.ThisButton);
        }
    }

    public override void ClearSelectables()
    {
        foreach (HairColorOption item in HairColors)
        {
            Parent.SelectableMenu.Remove(item.SelectButton);
        }

        foreach (TradeItemBox item in HairBoxes)
        {
            Parent.SelectableMenu.Remove(item.ThisButton);
        }
    }

    /// <summary>
    /// Only options matching Default are highlighted here; the others keep the ActiveColor state
    /// set in the scene.
    /// </summary>
    private void Start()
    {
        InitWithGameData();

        for (int i = 0; i < HairColors.Length; ++i)
        {
            int index = i;
            HairColors[i].SelectButton.onClick.AddListener(delegate { OnHairColorClick(index); });

            if (HairColors[i].Ink == Default)
            {
                SetColorState(i, true);
            }
        }
    }

    /// <summary>
    /// Beard ink always follows hair ink. Every hair box is retinted through GameData.InkToItem,
    /// and only the clicked option stays highlighted.
    /// </summary>
    void OnHairColorClick(int index)
    {
        SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);

        InkType newInk = HairColors[index].Ink;
        GameData.Instance.PlayerCharacter.CosmeticInks[CosmeticSlots.HAIR] = newInk;
        GameData.Instance.PlayerCharacter.CosmeticInks[CosmeticSlots.BEARD] = newInk;

        for(int i = 0; i < HairBoxes.Length; ++i)
        {
            HairBoxes[i].Ink = GameData.InkToItem[newInk];
        }

        for (int i = 0; i < HairColors.Length; ++i)
        {
            SetColorState(i, i == index);
        }
    }

    void SetColorState(int index, bool selected)
    {
        HairColors[index].ActiveColor.SetActive(selected);
    }

    /// <summary>
    /// Matches by equality between the stored HAIR item and each box's BaseItem, so no box is
    /// highlighted when the stored hair is not one of the offered items.
    /// </summary>
    public void UpdateSelectedHair()
    {
        for (int i = 0; i < HairBoxes.Length; ++i)
        {
            if (GameData.Instance.PlayerCharacter.Cosmetics[CosmeticSlots.HAIR] == HairBoxes[i].StaticItem.BaseItem)
            { 
                HairBoxes[i].State = TradeItemBoxState.ACTIVE;
            }
            else
            {
                HairBoxes[i].State = TradeItemBoxState.NORMAL;
            }
        }
    }

    private void Update()
    {
        InitWithGameData();
    }

    public void InitWithGameData()
    {
        if (!init && GameData.Instance)
        {
            SetHairItems();
            init = true;
        }
    }

    
    void SetHairItems()
    {
        // Resets both inks to Default before the boxes read the HAIR ink, so every box starts
        // tinted with Default.
        GameData.Instance.PlayerCharacter.CosmeticInks[CosmeticSlots.HAIR] = Default;
        GameData.Instance.PlayerCharacter.CosmeticInks[CosmeticSlots.BEARD] = Default;

        for (int i = 0; i < HairBoxes.Length; ++i)
        {
            if (BaseItem.AllItemsById.ContainsKey(HairIds[i]))
            {
                BaseItem item = BaseItem.AllItemsById[HairIds[i]];

                HairBoxes[i].StaticItem = new StaticItem(item);
                HairBoxes[i].ThisButton.onClick.AddListener(delegate
                {
                    SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);
                    GameData.Instance.PlayerCharacter.Cosmetics[CosmeticSlots.HAIR] = item;
                    UpdateSelectedHair();
                });
                
                HairBoxes[i].Ink = GameData.InkToItem[GameData.Instance.PlayerCharacter.CosmeticInks[CosmeticSlots.HAIR]];
                HairBoxes[i].SetQuantityText(string.Empty);
                HairBoxes[i].Update();
            }
        }

        UpdateSelectedHair();
    }
}
