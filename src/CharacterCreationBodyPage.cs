/*
 * Builds the body page of character creation, where a pronoun dropdown sets gender, two eye boxes
 * put item 12001 or 12002 in the HEAD slot, nose boxes fill the NOSE slot and skin tone buttons
 * fill the SKIN slot of GameData.Instance.PlayerCharacter.Cosmetics. Setup waits for game data:
 * Start and Update both call InitWithGameData, whose body runs only on the first call that finds
 * GameData.Instance present, and then sets init. All click and dropdown listeners are attached
 * there, so no choice is recorded before that frame. InitSelectables and ClearSelectables add and
 * remove the same controls from the parent's SelectableMenu.
 */
using SocialSimulator.Data;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CharacterCreationBodyPage : CharacterCreationPage
{
    public TMPro.TMP_Dropdown2 PronounsDropdown;

    public TradeItemBox FemaleEyes;
    public TradeItemBox MaleEyes;

    /// <summary>
    /// Parallel to NoseIds: the box at index i shows the item whose id is NoseIds[i], so NoseIds
    /// needs at least as many entries as Noses.
    /// </summary>
    public TradeItemBox[] Noses;
    public long[] NoseIds;

    public SkinToneOption[] SkinTones;

    /// <summary>
    /// Item ids put into the hair, clothes and shoes slots when the current item lacks the "Female"
    /// tag; InitWithGameData also writes these three into those slots whatever the gender.
    /// </summary>
    public long FemaleDefaultHair;
    public long FemaleDefaultOutfit;
    public long FemaleDefaultShoes;

    /// <summary>
    /// Replacements used when switching to MALE and the current hair, clothes or shoes item lacks
    /// the "Male" tag.
    /// </summary>
    public long MaleDefaultHair;
    public long MaleDefaultOutfit;
    public long MaleDefaultShoes;

    /// <summary>
    /// Set once InitWithGameData has run, so listeners are added only once despite the call on
    /// every frame.
    /// </summary>
    bool init;

    /// <summary>
    /// Registers the dropdown, both eye buttons, every nose button and every skin button;
    /// ClearSelectables removes exactly this set, so a control added here must also be removed
    /// there.
    /// </summary>
    public override void InitSelectables()
    {
        Parent.SelectableMenu.Add(PronounsDropdown);
        Parent.SelectableMenu.Add(FemaleEyes.ThisButton);
        Parent.SelectableMenu.Add(MaleEyes.ThisButton);

        foreach (TradeItemBox item in Noses)
        {
            Parent.SelectableMenu.Add(item.ThisButton);
        }

        foreach (SkinToneOption skin in SkinTones)
        {
            Parent.SelectableMenu.Add(skin.Button);
        }
    }

    public override void ClearSelectables()
    {
        Parent.SelectableMenu.Remove(PronounsDropdown);
        Parent.SelectableMenu.Remove(FemaleEyes.ThisButton);
        Parent.SelectableMenu.Remove(MaleEyes.ThisButton);

        foreach (TradeItemBox item in Noses)
        {
            Parent.SelectableMenu.Remove(item.ThisButton);
        }

        foreach (SkinToneOption skin in SkinTones)
        {
            Parent.SelectableMenu.Remove(skin.Button);
        }
    }

    /// <summary>
    /// GameData.Instance may not exist yet at Start, so Update keeps retrying until
    /// InitWithGameData gets through.
    /// </summary>
    private void Start()
    {
        InitWithGameData();
    }

    private void Update()
    {
        InitWithGameData();
    }

    /// <summary>
    /// Stores the chosen nose in the NOSE slot, then refreshes every nose box's highlight to match.
    /// </summary>
    private void OnNoseClick(BaseItem baseItem)
    {
        GameData.Instance.PlayerCharacter.Cosmetics[CosmeticSlots.NOSE] = baseItem;
        DisableSelectedNose();
    }

    /// <summary>
    /// Highlights the box whose item is the one in the NOSE slot. If the slot is absent, box 0 is
    /// shown active even though no nose is stored.
    /// </summary>
    void DisableSelectedNose()
    {
        for (int i = 0; i < Noses.Length; ++i)
        {
            // && binds tighter than ||, so this reads as (slot present and item matches) or (slot
            // absent and i is 0).
            if (GameData.Instance.PlayerCharacter.Cosmetics.ContainsKey(CosmeticSlots.NOSE) && GameData.Instance.PlayerCharacter.Cosmetics[CosmeticSlots.NOSE] == Noses[i].StaticItem.BaseItem || !GameData.Instance.PlayerCharacter.Cosmetics.ContainsKey(CosmeticSlots.NOSE) && i == 0)
            { 
                Noses[i].State = TradeItemBoxState.ACTIVE;
            }
            else
            {
                Noses[i].State = TradeItemBoxState.NORMAL;
            }
        }
    }

    /// <summary>
    /// A call with the gender the character already has changes nothing. For NB only the Gender
    /// field changes: cosmetics and eye highlights stay as they were.
    /// </summary>
    public void SetGender(Gender gender)
    {
        Gender pastGender = GameData.Instance.PlayerCharacter.Gender;

        if (gender != pastGender)
        {
            GameData.Instance.PlayerCharacter.Gender = gender;

            // Switching to FEMALE keeps hair, clothes and shoes tagged "Female" and swaps the rest
            // for the female defaults.
            if (gender == Gender.FEMALE)
            {
                GameData.Instance.PlayerCharacter.Cosmetics[CosmeticSlots.HEAD] = BaseItem.AllItemsById[12001];

                if (!GameData.Instance.PlayerCharacter.Cosmetics[CosmeticSlots.HAIR].Tags.Contains("Female"))
                    GameData.Instance.PlayerCharacter.Cosmetics[CosmeticSlots.HAIR] = BaseItem.AllItemsById[FemaleDefaultHair];

                if (!GameData.Instance.PlayerCharacter.Cosmetics[CosmeticSlots.CLOTHES].Tags.Contains("Female"))
                    GameData.Instance.PlayerCharacter.Cosmetics[CosmeticSlots.CLOTHES] = BaseItem.AllItemsById[FemaleDefaultOutfit];

                if (!GameData.Instance.PlayerCharacter.Cosmetics[CosmeticSlots.SHOES].Tags.Contains("Female"))
                    GameData.Instance.PlayerCharacter.Cosmetics[CosmeticSlots.SHOES] = BaseItem.AllItemsById[FemaleDefaultShoes];

                // Only the female branch drops a beard, and only when a non-null beard is stored.
                if (GameData.Instance.PlayerCharacter.Cosmetics.ContainsKey(CosmeticSlots.BEARD) && GameData.Instance.PlayerCharacter.Cosmetics[CosmeticSlots.BEARD] != null)
                    GameData.Instance.PlayerCharacter.Cosmetics.Remove(CosmeticSlots.BEARD);

                GameData.Instance.PlayerCharacter.Cosmetics[CosmeticSlots.HEAD] = BaseItem.AllItemsById[12001];

                FemaleEyes.State = TradeItemBoxState.ACTIVE;
                MaleEyes.State = TradeItemBoxState.NORMAL;
            }
            else if (gender == Gender.MALE)
            {
                GameData.Instance.PlayerCharacter.Cosmetics[CosmeticSlots.HEAD] = BaseItem.AllItemsById[12002];

                if (!GameData.Instance.PlayerCharacter.Cosmetics[CosmeticSlots.HAIR].Tags.Contains("Male"))
                    GameData.Instance.PlayerCharacter.Cosmetics[CosmeticSlots.HAIR] = BaseItem.AllItemsById[MaleDefaultHair];

                if (!GameData.Instance.PlayerCharacter.Cosmetics[CosmeticSlots.CLOTHES].Tags.Contains("Male"))
                    GameData.Instance.PlayerCharacter.Cosmetics[CosmeticSlots.CLOTHES] = BaseItem.AllItemsById[MaleDefaultOutfit];

                if (!GameData.Instance.PlayerCharacter.Cosmetics[CosmeticSlots.SHOES].Tags.Contains("Male"))
                    GameData.Instance.PlayerCharacter.Cosmetics[CosmeticSlots.SHOES] = BaseItem.AllItemsById[MaleDefaultShoes];

                GameData.Instance.PlayerCharacter.Cosmetics[CosmeticSlots.HEAD] = BaseItem.AllItemsById[12002];

                FemaleEyes.State = TradeItemBoxState.NORMAL;
                MaleEyes.State = TradeItemBoxState.ACTIVE;
            }
        }
    }

    /// <summary>
    /// Only reached from listeners attached to options whose Id is in AllItemsById, so the lookup
    /// finds an item. Exactly one BackPlate, the chosen index, is left active.
    /// </summary>
    private void SelectSkinTone(int index)
    {
        GameData.Instance.PlayerCharacter.Cosmetics[CosmeticSlots.SKIN] = BaseItem.AllItemsById[SkinTones[index].Id];

        for (int i = 0; i < SkinTones.Length; ++i)
        {
            SkinTones[i].BackPlate.SetActive(index == i);
        }
    }

    public void InitWithGameData()
    {
        // Uses Unity's implicit bool conversion on GameData.Instance, so this waits until the
        // instance exists.
        if (!init && GameData.Instance)
        {
            // The argument is the character's current gender, so this call returns at once without
            // changing anything.
            SetGender(GameData.Instance.PlayerCharacter.Gender);
            // Hair, clothes and shoes start as the female defaults whatever the stored gender.
            GameData.Instance.PlayerCharacter.Cosmetics[CosmeticSlots.HAIR] = BaseItem.AllItemsById[FemaleDefaultHair];
            GameData.Instance.PlayerCharacter.Cosmetics[CosmeticSlots.CLOTHES] = BaseItem.AllItemsById[FemaleDefaultOutfit];
            GameData.Instance.PlayerCharacter.Cosmetics[CosmeticSlots.SHOES] = BaseItem.AllItemsById[FemaleDefaultShoes];

            PronounsDropdown.onValueChanged.AddListener(delegate
            {
                // Dropdown index 0 gives FEMALE, 1 gives MALE, and any other index gives NB.
                SetGender(PronounsDropdown.value == 0 ? Gender.FEMALE : (PronounsDropdown.value == 1 ? Gender.MALE : Gender.NB));
                SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);
            });

            PronounsDropdown.OnShow = () =>
            {
                SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);
            };

            // Clicking an eye box sets only the HEAD item and the highlight. Gender and the other
            // slots stay as they are.
            FemaleEyes.ThisButton.onClick.AddListener(delegate
            {
                SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);
                GameData.Instance.PlayerCharacter.Cosmetics[CosmeticSlots.HEAD] = BaseItem.AllItemsById[12001];
                FemaleEyes.State = TradeItemBoxState.ACTIVE;
                MaleEyes.State = TradeItemBoxState.NORMAL;
            });

            // Each eye box shows its head item with an empty quantity label and is then refreshed
            // with Update.
            FemaleEyes.SetQuantityText(string.Empty);
            FemaleEyes.StaticItem = new StaticItem(BaseItem.AllItemsById[12001]);
            FemaleEyes.Update();

            MaleEyes.ThisButton.onClick.AddListener(delegate
            {
                SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);
                GameData.Instance.PlayerCharacter.Cosmetics[CosmeticSlots.HEAD] = BaseItem.AllItemsById[12002];
                FemaleEyes.State = TradeItemBoxState.NORMAL;
                MaleEyes.State = TradeItemBoxState.ACTIVE;
            });

            MaleEyes.SetQuantityText(string.Empty);
            MaleEyes.StaticItem = new StaticItem(BaseItem.AllItemsById[12002]);
            MaleEyes.Update();

            // The female eyes start highlighted whatever the stored gender or HEAD item.
            FemaleEyes.State = TradeItemBoxState.ACTIVE;
            MaleEyes.State = TradeItemBoxState.NORMAL;

            // Picks an index in [0, Length); with 5 options it is 0 to 4. If the chosen option's
            // Id is missing from AllItemsById, no skin tone is stored or highlighted.
            int randomSkinToneIndex = new System.Random().Next(SkinTones.Length);

            for (int i = 0; i < SkinTones.Length; ++i)
            {
                if(BaseItem.AllItemsById.ContainsKey(SkinTones[i].Id))
                {
                    if (i == randomSkinToneIndex)
                    {
                        GameData.Instance.PlayerCharacter.Cosmetics[CosmeticSlots.SKIN] = BaseItem.AllItemsById[SkinTones[i].Id];
                        SkinTones[i].BackPlate.SetActive(true);
                    }

                    // Copy of i for the closure. Capturing the loop variable would hand every
                    // listener the final value of i.
                    int index = i;
                    SkinTones[i].Button.onClick.AddListener(delegate
                    {
                        SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);
                        SelectSkinTone(index);
                    });
                }
            }

            // A box whose id is missing keeps its old StaticItem and gets no listener, so clicking
            // it does nothing.
            for (int i = 0; i < Noses.Length; ++i)
            {
                if (BaseItem.AllItemsById.ContainsKey(NoseIds[i]))
                {
                    BaseItem item = BaseItem.AllItemsById[NoseIds[i]];

                    Noses[i].StaticItem = new StaticItem(item);
                    Noses[i].ThisButton.onClick.AddListener(delegate
                    {
                        SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);
                        OnNoseClick(item);
                    });

                    Noses[i].SetQuantityText(string.Empty);
                    Noses[i].Update();
                }
            }

            // Runs after the nose boxes have their StaticItem, because it compares against
            // StaticItem.BaseItem.
            DisableSelectedNose();

            init = true;
        }
    }
}
