/*
 * Edits the gender and the HEAD, SKIN and NOSE cosmetics of GameData.Instance.NewYouCharacter
 * through a dropdown, two eye boxes, a grid of skin tone buttons and a row of nose boxes, and
 * writes each choice into that shared character as soon as it is made. The parent overlay calls
 * InitSelectables when this page is shown and ClearSelectables when it is hidden. InitSelectables
 * first runs InitWithGameData, which sets the widget states from the character and attaches the
 * click handlers. It then registers every control with the parent's SelectableMenu and wires
 * explicit controller navigation between these controls and the parent's tabs, Flip button and
 * Confirm button.
 */
using SocialSimulator.Data;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class NewYouBodyPage : NewYouPage
{
    public TMP_Dropdown2 PronounsDropdown;
    public TradeItemBox FemaleEyes;
    public TradeItemBox MaleEyes;
    public TradeItemBox[] Noses;
    /// <summary>
    /// Parallel to Noses: NoseIds[i] is the item id shown in Noses[i], so it needs at least as many
    /// entries as Noses.
    /// </summary>
    public long[] NoseIds;
    /// <summary>
    /// The navigation below treats this array as two rows of seven, with indices 0 to 6 in the
    /// upper row and 7 to 13 in the lower row.
    /// </summary>
    public SkinToneOption[] SkinTones;

    public override void InitSelectables()
    {
        // Runs before registration so the widgets already reflect the character's current gender
        // and cosmetics.
        InitWithGameData();

        Parent.SelectableMenu.Add(PronounsDropdown);
        Parent.SelectableMenu.Add(FemaleEyes.ThisButton);
        Parent.SelectableMenu.Add(MaleEyes.ThisButton);

        foreach (TradeItemBox noseBox in Noses)
        {
            Parent.SelectableMenu.Add(noseBox.ThisButton);
        }

        foreach(SkinToneOption option in SkinTones)
        {
            Parent.SelectableMenu.Add(option.Button);
        }

        // Explicit mode uses only the neighbours assigned here, so any direction left unset leads
        // nowhere from that control.
        Parent.Tabs[0].navigation = new Navigation()
        {
            mode = Navigation.Mode.Explicit,
            selectOnDown = PronounsDropdown,
            selectOnRight = Parent.Tabs[1]
        };

        Parent.Tabs[1].navigation = new Navigation()
        {
            mode = Navigation.Mode.Explicit,
            selectOnDown = FemaleEyes.ThisButton,
            selectOnLeft = Parent.Tabs[0]
        };

        // The dropdown sits above skin tones 0 to 2, so its down link and those tones' up links
        // point at each other.
        PronounsDropdown.navigation = new Navigation()
        {
            mode = Navigation.Mode.Explicit,
            selectOnDown = SkinTones[0].Button,
            selectOnLeft = Parent.FlipButton,
            selectOnUp = Parent.Tabs[0],
            selectOnRight = FemaleEyes.ThisButton
        };

        // Down targets fall inside the column ranges that the tone loop maps back up: tones 3 to 4
        // lead up to FemaleEyes and tones 5 to 6 lead up to MaleEyes.
        FemaleEyes.ThisButton.navigation = new Navigation()
        {
            mode = Navigation.Mode.Explicit,
            selectOnDown = SkinTones[4].Button,
            selectOnLeft = PronounsDropdown,
            selectOnUp = Parent.Tabs[1],
            selectOnRight = MaleEyes.ThisButton
        };

        MaleEyes.ThisButton.navigation = new Navigation()
        {
            mode = Navigation.Mode.Explicit,
            selectOnDown = SkinTones[5].Button,
            selectOnLeft = FemaleEyes.ThisButton,
            selectOnUp = Parent.Tabs[1]
        };

        // This needs at least 14 tones and 3 noses, or the indexing throws. In the lower row,
        // tones 7 to 8 lead down to the first nose, 9 to 10 to the second, 11 to the third, and 12
        // to 13 to Confirm. Columns 0 and 7 go left to Flip, and 6 and 13 have no right neighbour.
        // Example for i = 9: down is Noses[1] because 9 < 11, left is SkinTones[8], right is
        // SkinTones[10], and up is SkinTones[2] (9 - 7).
        for (int i = 0; i < SkinTones.Length; i++)
        {
            Button button = SkinTones[i].Button;
            var nav = new Navigation()
            {
                mode = Navigation.Mode.Explicit,
                selectOnDown = i switch
                {
                    < 7 => SkinTones[i + 7].Button,
                    < 9 => Noses[0].ThisButton,
                    < 11 => Noses[1].ThisButton,
                    < 12 => Noses[2].ThisButton,
                    _ => Parent.ConfirmButton
                },
                selectOnLeft = (i == 0 || i == 7) ? Parent.FlipButton : SkinTones[i - 1].Button,
                selectOnRight = (i == 6 || i == 13) ? null : SkinTones[i + 1].Button,
                selectOnUp = i switch
                {
                    <= 2 => PronounsDropdown,
                    <= 4 => FemaleEyes.ThisButton,
                    <= 6 => MaleEyes.ThisButton,
                    _ => SkinTones[i - 7].Button
                }
            };
            button.navigation = nav;
        }

        // The nose row's up links point back into the lower tone row (8, 9, 11), matching the down
        // ranges assigned in the loop.
        Noses[0].ThisButton.navigation = new Navigation()
        {
            mode = Navigation.Mode.Explicit,
            selectOnUp = SkinTones[8].Button,
            selectOnLeft = Parent.FlipButton,
            selectOnRight = Noses[1].ThisButton
        };

        Noses[1].ThisButton.navigation = new Navigation()
        {
            mode = Navigation.Mode.Explicit,
            selectOnUp = SkinTones[9].Button,
            selectOnLeft = Noses[0].ThisButton,
            selectOnRight = Noses[2].ThisButton
        };

        Noses[2].ThisButton.navigation = new Navigation()
        {
            mode = Navigation.Mode.Explicit,
            selectOnUp = SkinTones[11].Button,
            selectOnLeft = Noses[1].ThisButton,
            selectOnRight = Parent.ConfirmButton
        };

        Parent.ConfirmButton.navigation = new Navigation()
        {
            mode = Navigation.Mode.Explicit,
            selectOnUp = SkinTones[13].Button,
            selectOnLeft = Noses[2].ThisButton
        };

        // Only a right link is set, so leaving Flip by controller can only go to the first nose.
        Parent.FlipButton.navigation = new Navigation()
        {
            mode = Navigation.Mode.Explicit,
            selectOnRight = Noses[0].ThisButton
        };
    }

    /// <summary>
    /// Undoes the registrations made by InitSelectables. Navigation and the click listeners stay as
    /// they are.
    /// </summary>
    public override void ClearSelectables() {
        Parent.SelectableMenu.Remove(PronounsDropdown);
        Parent.SelectableMenu.Remove(FemaleEyes.ThisButton);
        Parent.SelectableMenu.Remove(MaleEyes.ThisButton);

        foreach (TradeItemBox noseBox in Noses)
        {
            Parent.SelectableMenu.Remove(noseBox.ThisButton);
        }

        foreach (SkinToneOption option in SkinTones)
        {
            Parent.SelectableMenu.Remove(option.Button);
        }
    }

    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    /// <summary>
    /// Stores the clicked nose in the NOSE slot, then refreshes every nose box so the match is
    /// highlighted.
    /// </summary>
    void OnNoseClick(BaseItem baseItem)
    {
        GameData.Instance.NewYouCharacter.Cosmetics[CosmeticSlots.NOSE] = baseItem;
        DisableSelectedNose();
    }

    /// <summary>
    /// Marks ACTIVE the box whose item equals (==) the stored NOSE cosmetic and marks all others
    /// NORMAL. With no NOSE entry, box 0 is shown active as the default. A stored nose that matches
    /// no box leaves every box NORMAL.
    /// </summary>
    void DisableSelectedNose()
    {
        for (int i = 0; i < Noses.Length; i++)
        {
            if (GameData.Instance.NewYouCharacter.Cosmetics.ContainsKey(CosmeticSlots.NOSE) && GameData.Instance.NewYouCharacter.Cosmetics[CosmeticSlots.NOSE] == Noses[i].StaticItem.BaseItem
                || !GameData.Instance.NewYouCharacter.Cosmetics.ContainsKey(CosmeticSlots.NOSE) && i == 0)
            { Noses[i].State = TradeItemBoxState.ACTIVE; }
            else { Noses[i].State = TradeItemBoxState.NORMAL; }
        }
    }

    /// <summary>
    /// Writes the gender only when it differs from the current one.
    /// </summary>
    public void SetGender(Gender gender)
    {
        Gender origGender = GameData.Instance.NewYouCharacter.Gender;
        if (gender != origGender)
        {
            GameData.Instance.NewYouCharacter.Gender = gender;
        }
    }

    /// <summary>
    /// index is a position in SkinTones, not an item id. The tone's Id is looked up in
    /// AllItemsById, and the back plate of the chosen tone is the only one left visible.
    /// </summary>
    void SelectSkinTone(int index)
    {
        GameData.Instance.NewYouCharacter.Cosmetics[CosmeticSlots.SKIN] = BaseItem.AllItemsById[SkinTones[index].Id];
        for (int i = 0; i < SkinTones.Length; i++)
        {
            SkinTones[i].BackPlate.SetActive(index == i);
        }
    }

    public void InitWithGameData()
    {
        // Dropdown options are ordered NB, MALE, FEMALE; any other gender shows as option 2.
        // The listener below must use the same mapping.
        PronounsDropdown.value = GameData.Instance.NewYouCharacter.Gender switch {
            Gender.NB => 0,
            Gender.MALE => 1,
            _ => 2,
        };

        // The inverse of the mapping above. For example, value 1 gives MALE, and any value other
        // than 0 or 1 gives FEMALE.
        PronounsDropdown.onValueChanged.AddListener((value) =>
        {
            SetGender(value switch { 1 => Gender.MALE, 0 => Gender.NB, _ => Gender.FEMALE });
            SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);
        });

        // Assignment replaces any handler stored earlier, whereas the listeners above are added.
        PronounsDropdown.OnShow = () =>
        {
            SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);
        };

        FemaleEyes.ThisButton.onClick.AddListener(() =>
        {
            SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);
            // The age checks pick 12004 for an elder, 12005 for a kid and 12001 otherwise, and the
            // elder test wins if both are true.
            GameData.Instance.NewYouCharacter.Cosmetics[CosmeticSlots.HEAD] = GameData.Instance.NewYouCharacter.IsElder() ? BaseItem.AllItemsById[12004] : GameData.Instance.NewYouCharacter.IsKid() ? BaseItem.AllItemsById[12005] : BaseItem.AllItemsById[12001];
            FemaleEyes.State = TradeItemBoxState.ACTIVE;
            MaleEyes.State = TradeItemBoxState.NORMAL;
        });
        FemaleEyes.SetQuantityText(string.Empty);
        // The box always shows item 12001 regardless of age, while a click stores the age-specific
        // item.
        FemaleEyes.StaticItem = new SocialSimulator.Data.StaticItem(BaseItem.AllItemsById[12001], null);
        FemaleEyes.Update();
        // True when the stored HEAD id is any of the three ids the female handler can write. Any
        // other id, including the male ones, highlights MaleEyes instead. HEAD is read without a
        // ContainsKey check, so the character is expected to have one.
        bool isFemaleEyes = GameData.Instance.NewYouCharacter.Cosmetics[CosmeticSlots.HEAD].Id == 12004 || GameData.Instance.NewYouCharacter.Cosmetics[CosmeticSlots.HEAD].Id == 12005 || GameData.Instance.NewYouCharacter.Cosmetics[CosmeticSlots.HEAD].Id == 12001;
        FemaleEyes.State = isFemaleEyes ? TradeItemBoxState.ACTIVE : TradeItemBoxState.NORMAL;

        MaleEyes.ThisButton.onClick.AddListener(() =>
        {
            SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);
            // Elder 12003, kid 12006, otherwise adult 12002.
            GameData.Instance.NewYouCharacter.Cosmetics[CosmeticSlots.HEAD] = GameData.Instance.NewYouCharacter.IsElder() ? BaseItem.AllItemsById[12003] : GameData.Instance.NewYouCharacter.IsKid() ? BaseItem.AllItemsById[12006] : BaseItem.AllItemsById[12002];
            FemaleEyes.State = TradeItemBoxState.NORMAL;
            MaleEyes.State = TradeItemBoxState.ACTIVE;
        });
        MaleEyes.SetQuantityText(string.Empty);
        MaleEyes.StaticItem = new SocialSimulator.Data.StaticItem(BaseItem.AllItemsById[12002], null);
        MaleEyes.Update();
        MaleEyes.State = isFemaleEyes ? TradeItemBoxState.NORMAL : TradeItemBoxState.ACTIVE;

        // When no SKIN is stored, this falls back to the first item named "Warm Ivory", and First
        // throws if no such item exists. The fallback only drives the highlight and is not written
        // to the character.
        BaseItem origSkin = GameData.Instance.NewYouCharacter.Cosmetics.ContainsKey(CosmeticSlots.SKIN) ? GameData.Instance.NewYouCharacter.Cosmetics[CosmeticSlots.SKIN] : BaseItem.AllItemsById.Values.First( (item) => { return item.Name == "Warm Ivory"; } );
        for (int i = 0; i < SkinTones.Length; i++)
        {
            // A tone whose Id is not a known item gets no click handler and keeps its back plate
            // as it was.
            if (BaseItem.AllItemsById.ContainsKey(SkinTones[i].Id))
            {
                if (BaseItem.AllItemsById[SkinTones[i].Id] == origSkin) { SkinTones[i].BackPlate.SetActive(true); }
                else { SkinTones[i].BackPlate.SetActive(false); }

                // Copies the counter so each handler keeps its own index. Capturing i directly
                // would hand every handler the loop's final value, SkinTones.Length.
                int x = i;
                SkinTones[i].Button.onClick.AddListener(() =>
                {
                    SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);
                    SelectSkinTone(x);
                });
            }
        }

        for (int i = 0; i < Noses.Length; i++)
        {
            // A nose whose id is unknown is skipped. item is declared inside the loop, so each
            // handler keeps its own nose.
            if (BaseItem.AllItemsById.ContainsKey(NoseIds[i]))
            {
                BaseItem item = BaseItem.AllItemsById[NoseIds[i]];
                Noses[i].StaticItem = new SocialSimulator.Data.StaticItem(item, null);
                Noses[i].ThisButton.onClick.AddListener(() =>
                {
                    SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);
                    OnNoseClick(item);
                });
                Noses[i].SetQuantityText(string.Empty);
                Noses[i].Update();
            }
        }

        // Sets the nose highlight once all boxes have their items.
        DisableSelectedNose();
    }
}
