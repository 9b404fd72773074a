/*
 * Lists each adult animal the player owns that can be butchered, one panel per animal, and lets
 * the player slaughter one for its ButcherCost and products. OnEnable rebuilds Panels from the
 * current simulation every time the screen is shown. It wires each panel's butcher button to
 * ButcherClick and chains the buttons left to right for gamepad navigation through Menu.
 * ButcherClick asks for confirmation, then removes the animal from the simulation, charges the
 * player's coin stack, adds the products to the inventory and closes through GameData. Update
 * scrolls with the right stick and keeps the selected panel horizontally in view.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;
using System;
using SocialSimulator.Data;

public class ButcherScreen : MonoBehaviour
{
    /// <summary>
    /// Prefab instantiated under Content once per listed animal; it must carry an AnimalPanel
    /// component.
    /// </summary>
    public GameObject AnimalPanel;
    public Transform Content;
    public Button[] CloseButtons;
    /// <summary>
    /// Rebuilt from scratch in OnEnable; its order is both the left-to-right navigation order and
    /// the list Update searches for the selected button.
    /// </summary>
    public List<AnimalPanel> Panels;
    /// <summary>
    /// Chosen per panel by the animal info's HouseType: 1 gets BirdBackground, any other value gets
    /// NotBirdBackground.
    /// </summary>
    public Sprite NotBirdBackground;
    public Sprite BirdBackground;
    /// <summary>
    /// Butcher button text colours, picked in OnEnable by whether the player's coins cover
    /// ButcherCost.
    /// </summary>
    public Color TextEnabled;
    public Color TextDisabled;
    public SelectableMenu Menu;
    public ScrollRect Scroll;

    /// <summary>
    /// Every close button routes to the same Close, which asks GameData to close the menu rather
    /// than disabling this object directly.
    /// </summary>
    void Start()
    {
        foreach (var button in CloseButtons)
        {
            button.onClick.AddListener(Close);
        }
    }

    private void Close()
    {
        GameData.Instance.CloseButcherMenu();
    }

    // Update is called once per frame
    void Update()
    {
        // The 0.01 dead zone ignores stick noise, and the stick vector is negated before it is
        // passed as the scroll delta, so the scroll runs opposite to the raw stick value.
        if (GameInputManager.GamepadActive && MathF.Abs(GameInputManager.RightStick.y) > 0.01f)
        {
            Scroll.OnScroll(
                new PointerEventData(EventSystem.current)
                { scrollDelta = -GameInputManager.RightStick });
        }
        // Finds which panel owns the selected butcher button by linear search; a selection outside
        // the panels, such as a close button, leaves index at -1 and nothing is scrolled.
        if (EventSystem.current.currentSelectedGameObject != null)
        {
            int index = -1;
            for (int i = 0; i < Panels.Count; i++)
            {
                if (Panels[i].ButcherButton.gameObject == EventSystem.current.currentSelectedGameObject)
                {
                    index = i;
                    break;
                }
            }
            if (index != -1)
            {
                // Keeps the focused panel inside the viewport along X as gamepad navigation moves
                // across the row.
                GameData.PutItemInContentInViewX(Panels[index].GetComponent<RectTransform>(),
                    Scroll.content, Scroll.viewport);
            }
        }
    }

    /// <summary>
    /// Runs when a panel's butcher button is clicked. All the work happens inside the dialog
    /// callback and only on a yes answer, so cancelling leaves the animal and inventory untouched;
    /// the callback's second parameter is not used.
    /// </summary>
    private void ButcherClick(AnimalPanel panel)
    {
        SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);
        GameData.Instance.OpenYesNoDialog(string.Format(GameData.GetLocalizedUIString("Butcher Alert"), panel.Animal.DisplayFirstName),
            (yes, cancel) =>
                 {
                     if (yes)
                     {
                         GameData.Instance.ClaimAchievement(Achievement.ACH_BUTCHER_ANIMAL);
                         var animal = panel.Animal;
                         var info = GameData.Instance.AnimalTypeToInfo[animal.Type];
                         // Clearing the owner and removing the animal from the character list and
                         // from CattleState detaches it from the simulation before any rewards are
                         // granted.
                         animal.Owner = null;
                         GameData.Instance.CurrentSimulation.Characters.Remove(animal);
                         if (GameData.Instance.CattleState.ContainsKey(animal))
                         {
                             GameData.Instance.CattleState.Remove(animal);
                         }
                         // A missing coin entry counts as zero; the cost is subtracted and written
                         // back, e.g. 120 coins and a ButcherCost of 50 leave 70.
                         int value = GameData.Instance.PlayerCharacter.Inventory.ContainsKey(GameData.Coin) ? GameData.Instance.PlayerCharacter.Inventory[GameData.Coin] : 0;
                         GameData.Instance.PlayerCharacter.Inventory[GameData.Coin] = value - info.ButcherCost;
                         for (int j = 0; j < info.ButcherProducts.Length; j++)
                         {
                             var item = BaseItem.AllItemsById[info.ButcherProducts[j].ItemId];
                             var qualityAmounts = new int[3];
                             // Items tagged "Variable" are split by quality: the listed amount is
                             // scaled by GetMultiplier(6) and floored, and each resulting unit
                             // rolls its own quality.
                             if (item.Tags.Contains("Variable"))
                             {
                                 // Example: an Amount of 3 and a multiplier of 1.5 give floor(4.5)
                                 // = 4 rolls; the bound is re-evaluated on every pass but yields
                                 // the same value each time.
                                 for (int q = 0; q < Mathf.FloorToInt(info.ButcherProducts[j].Amount * GameData.Instance.GetMultiplier(6)); q++)
                                 {
                                     // The rolled quality indexes a three-slot array, so it must
                                     // lie in 0–2 or this throws.
                                     qualityAmounts[GameData.Instance.ConfigData.SkillLevels.GenerateQuality("Farming", item, 0)]++;
                                 }
                                 for (int q = 0; q < qualityAmounts.Length; q++)
                                 {
                                     if (qualityAmounts[q] > 0)
                                     {
                                         // Copies the item's base stats and overwrites only the
                                         // "Quality" entry with the rolled level, so each quality
                                         // becomes its own StaticItem and its own inventory stack.
                                         var dic = new Dictionary<string, long>();
                                         foreach (var kv in item.BaseStats)
                                         {
                                             if (kv.Key == "Quality")
                                             {
                                                 dic[kv.Key] = q;
                                             }
                                             else
                                             {
                                                 dic[kv.Key] = kv.Value;
                                             }
                                         }
                                         StaticItem staticItem = new StaticItem(item, dic);
                                         // The new StaticItem is used as a dictionary key, so
                                         // whether it adds to an existing stack depends on how
                                         // StaticItem compares for equality.
                                         int value2 = GameData.Instance.PlayerCharacter.Inventory.ContainsKey(staticItem) ? GameData.Instance.PlayerCharacter.Inventory[staticItem] : 0;
                                         GameData.Instance.PlayerCharacter.Inventory[staticItem] = value2 + qualityAmounts[q];
                                         GameData.Instance.ItemDropOverlay.AddItem(staticItem, qualityAmounts[q]);
                                     }
                                 }
                             }
                             else
                             {
                                 // Non-variable products are added as one stack at their listed
                                 // Amount, without the multiplier.
                                 StaticItem staticItem = new StaticItem(item, null);
                                 int value2 = GameData.Instance.PlayerCharacter.Inventory.ContainsKey(staticItem) ? GameData.Instance.PlayerCharacter.Inventory[staticItem] : 0;
                                 GameData.Instance.PlayerCharacter.Inventory[staticItem] = value2 + info.ButcherProducts[j].Amount;
                                 GameData.Instance.ItemDropOverlay.AddItem(staticItem, info.ButcherProducts[j].Amount);
                             }
                         }
                         // Clears the animal's spot and then closes the screen, so the list is
                         // rebuilt by OnEnable the next time the screen opens.
                         GameData.Instance.RemoveAnimalSpot(animal);
                         Close();
                     }
                 });
    }

    /// <summary>
    /// Runs each time the screen is shown. Destroy is deferred to the end of the frame, so old
    /// panels stay in Content until then, but Panels is replaced first, so only the new panels are
    /// tracked.
    /// </summary>
    private void OnEnable()
    {
        Panels = new List<AnimalPanel>();
        foreach (Transform child in Content)
        {
            Destroy(child.gameObject);
        }
        // Coins are read once here, so each button's state reflects this snapshot and is not
        // refreshed while the screen stays open.
        var purse = GameData.Instance.PlayerCharacter.Inventory.ContainsKey(GameData.Coin) ? GameData.Instance.PlayerCharacter.Inventory[GameData.Coin] : 0;
        for (int i = 0; i < GameData.Instance.CurrentSimulation.Characters.Count; i++)
        {
            // An animal is listed only if the player owns it, its "FallFestival" stat is 0, its
            // type is not NoButcher, and it is adult: an AdultAge of 0 or less counts as always
            // adult, otherwise Age must reach AdultAge days in ticks.
            if (GameData.Instance.CurrentSimulation.Characters[i].Owner == GameData.Instance.PlayerCharacter)
            {
                if (GameData.Instance.CurrentSimulation.Characters[i].GetStat("FallFestival", 0L) == 0)
                {
                    AnimalPanel animalPanel;
                    var house = GameData.Instance.CurrentSimulation.Characters[i];
                    var animalInfo = GameData.Instance.AnimalTypeToInfo[house.Type];
                    if (!animalInfo.NoButcher)
                    {
                        if (animalInfo.AdultAge <= 0 || house.GetStat("Age") >= animalInfo.AdultAge * FarmTime.TICKS_IN_DAY)
                        {
                            var animalPanelObject = Instantiate(AnimalPanel, Content);
                            animalPanel = animalPanelObject.GetComponent<AnimalPanel>();
                            Panels.Add(animalPanel);
                            // Starts from the type's base image and swaps in a variation prefab
                            // when the "Variation" stat indexes a non-null entry of the matching
                            // list; out-of-range or null entries keep the fallback.
                            var prefab = animalInfo.ImagePrefab;
                            var variation = house.GetStat("Variation", 0L);
                            if (animalInfo.AdultAge > 0 && house.GetStat("Age") < animalInfo.AdultAge * FarmTime.TICKS_IN_DAY)
                            {
                                if (animalInfo.ImageChildVariations.Length > variation && animalInfo.ImageChildVariations[variation] != null)
                                {
                                    prefab = animalInfo.ImageChildVariations[variation];
                                }
                                else if (animalInfo.ImageChildPrefab != null)
                                {
                                    prefab = animalInfo.ImageChildPrefab;
                                }
                            }
                            else if (animalInfo.ImageVariations.Length > variation && animalInfo.ImageVariations[variation] != null)
                            {
                                prefab = animalInfo.ImageVariations[variation];
                            }
                            // The chosen image prefab is spawned as a child of the panel
                            // background.
                            Instantiate(prefab, animalPanel.Background.transform);
                            animalPanel.Animal = house;
                            animalPanel.AnimalName.text = house.DisplayFirstName;
                            animalPanel.Description.text = string.Empty;
                            // The description is built by appending localized phrases: the age
                            // band, then health, then hunger, then an optional pregnancy note,
                            // each ending with a period.
                            if (animalInfo.AdultAge > 0 && house.GetStat("Age") < animalInfo.AdultAge * FarmTime.TICKS_IN_DAY)
                            {
                                animalPanel.Description.text += string.Format("{0}.", GameData.GetLocalizedAnimalString("ANIMAL_AGE_YOUNG"));
                            }
                            else if (animalInfo.OldAge <= 0 || house.GetStat("Age") < animalInfo.OldAge * FarmTime.TICKS_IN_DAY)
                            {
                                animalPanel.Description.text += string.Format("{0}.", GameData.GetLocalizedAnimalString("ANIMAL_AGE_ADULT"));
                            }
                            else
                            {
                                animalPanel.Description.text += string.Format("{0}.", GameData.GetLocalizedAnimalString("ANIMAL_AGE_OLD"));
                            }
                            // Health falls into quarter bands of the stat range's third value;
                            // with 100 that gives above 75 good, above 50 okay, above 25 bad,
                            // otherwise very bad. Hunger below uses the same bands.
                            if (house.GetStat("Health") > Character.GetStatRange("Health").Item3 / 4 * 3)
                            {
                                animalPanel.Description.text += string.Format(" {0}.", GameData.GetLocalizedAnimalString("ANIMAL_HEALTH_GOOD"));
                            }
                            else if (house.GetStat("Health") > Character.GetStatRange("Health").Item3 / 4 * 2)
                            {
                                animalPanel.Description.text += string.Format(" {0}.", GameData.GetLocalizedAnimalString("ANIMAL_HEALTH_OKAY"));
                            }
                            else if (house.GetStat("Health") > Character.GetStatRange("Health").Item3 / 4)
                            {
                                animalPanel.Description.text += string.Format(" {0}.", GameData.GetLocalizedAnimalString("ANIMAL_HEALTH_BAD"));
                            }
                            else
                            {
                                animalPanel.Description.text += string.Format(" {0}.", GameData.GetLocalizedAnimalString("ANIMAL_HEALTH_VERY_BAD"));
                            }
                            if (house.GetStat("Hunger") > Character.GetStatRange("Hunger").Item3 / 4 * 3)
                            {
                                animalPanel.Description.text += string.Format(" {0}.", GameData.GetLocalizedAnimalString("ANIMAL_HUNGER_FULL"));
                            }
                            else if (house.GetStat("Hunger") > Character.GetStatRange("Hunger").Item3 / 4 * 2)
                            {
                                animalPanel.Description.text += string.Format(" {0}.", GameData.GetLocalizedAnimalString("ANIMAL_HUNGER_PECKISH"));
                            }
                            else if (house.GetStat("Hunger") > Character.GetStatRange("Hunger").Item3 / 4)
                            {
                                animalPanel.Description.text += string.Format(" {0}.", GameData.GetLocalizedAnimalString("ANIMAL_HUNGER_HUNGRY"));
                            }
                            else
                            {
                                animalPanel.Description.text += string.Format(" {0}.", GameData.GetLocalizedAnimalString("ANIMAL_HUNGER_STARVING"));
                            }
                            if (house.GetStat("Pregnant", 0) > 0)
                            {
                                animalPanel.Description.text += string.Format(" {0}.", GameData.GetLocalizedAnimalString("ANIMAL_PREGNANT"));
                            }
                            animalPanel.CoinText.text = animalInfo.ButcherCost.ToString();
                            animalPanel.Background.sprite = animalInfo.HouseType == 1 ? BirdBackground : NotBirdBackground;
                            // A cost above the purse makes the button non-interactable with greyed
                            // text. Toggling enabled off and on runs the Selectable's OnDisable
                            // and OnEnable, which reapplies its visual state.
                            if (animalInfo.ButcherCost > purse)
                            {
                                animalPanel.ButcherButton.interactable = false;
                                animalPanel.ButcherButton.enabled = false;
                                animalPanel.ButcherButton.enabled = true;
                                animalPanel.ButcherButtonText.color = TextDisabled;
                            }
                            else
                            {
                                animalPanel.ButcherButton.interactable = true;
                                animalPanel.ButcherButton.enabled = false;
                                animalPanel.ButcherButton.enabled = true;
                                animalPanel.ButcherButtonText.color = TextEnabled;
                            }
                            // The lambda captures this iteration's animalPanel local, so each
                            // button butchers its own animal.
                            animalPanel.ButcherButton.onClick.AddListener(() => ButcherClick(animalPanel));
                            // x is declared outside the loop so the following loop can clear the
                            // item slots this one leaves unused; ItemPanels must have at least as
                            // many slots as the type has ButcherProducts.
                            int x = 0;
                            for (; x < GameData.Instance.AnimalTypeToInfo[house.Type].ButcherProducts.Length; x++)
                            {
                                var item = BaseItem.AllItemsById[GameData.Instance.AnimalTypeToInfo[house.Type].ButcherProducts[x].ItemId];
                                int count = 0;
                                foreach (var entry in GameData.Instance.PlayerCharacter.Inventory)
                                {
                                    if (item == entry.Key.BaseItem)
                                    {
                                        count += entry.Value;
                                    }
                                }
                                // Shows the listed Amount only, without the multiplier applied at
                                // butcher time.
                                animalPanel.ItemPanels[x].AmountText.text = string.Format("x{0}", animalInfo.ButcherProducts[x].Amount);
                                (string, Image)[] images = { new("BackImage", animalPanel.ItemPanels[x].BackImage), new("Image", animalPanel.ItemPanels[x].Image), new("FrontImage", animalPanel.ItemPanels[x].FrontImage) };
                                for (int y = 0; y < images.Length; y++)
                                {
                                    if (item.Values.ContainsKey(images[y].Item1))
                                    {
                                        images[y].Item2.enabled = true;
                                        // SpriteReferences.Load yields either a direct sprite in
                                        // Item1 or an addressable handle in Item2. A succeeded
                                        // handle is kept in the panel's SpriteHandles, and any
                                        // other handle is released at once.
                                        var spriteStuff = SpriteReferences.Load(item.Values[images[y].Item1]);
                                        if (spriteStuff != null)
                                        {
                                            if (spriteStuff.Item2 != null)
                                            {
                                                if (spriteStuff.Item2.Value.Status == UnityEngine.ResourceManagement.AsyncOperations.AsyncOperationStatus.Succeeded)
                                                {
                                                    images[y].Item2.sprite = spriteStuff.Item2.Value.Result;
                                                    animalPanel.SpriteHandles.Add(spriteStuff.Item2.Value);
                                                }
                                                else
                                                {
                                                    UnityEngine.AddressableAssets.Addressables.Release(spriteStuff.Item2.Value);
                                                }
                                            }
                                            else
                                            {
                                                images[y].Item2.sprite = spriteStuff.Item1;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        images[y].Item2.enabled = false;
                                    }
                                }
                            }
                            // Hides the item slots past the last product, e.g. two products and
                            // three slots leave slot 2 blank.
                            for (; x < animalPanel.ItemPanels.Length; x++)
                            {
                                animalPanel.ItemPanels[x].AmountText.text = string.Empty;
                                animalPanel.ItemPanels[x].BackImage.enabled = false;
                                animalPanel.ItemPanels[x].FrontImage.enabled = false;
                                animalPanel.ItemPanels[x].Image.enabled = false;
                            }
                        }
                    }
                }
            }
        }
        // Registers Menu and refills it with the new buttons; the explicit navigation links each
        // button only to its neighbours, with nothing beyond the first and last.
        MenuManager.RegisterMenu(Menu);
        Menu.Clear();
        if (Panels.Count > 0)
        {
            for (int i = 0; i < Panels.Count; i++)
            {
                Menu.Add(Panels[i].ButcherButton);
                Panels[i].ButcherButton.navigation = new Navigation()
                {
                    mode = Navigation.Mode.Explicit,
                    selectOnLeft = i == 0 ? null : Panels[i - 1].ButcherButton,
                    selectOnRight = i + 1 < Panels.Count ? Panels[i + 1].ButcherButton : null,
                };
            }
        }
        else
        {
            // With no animal listed, the first close button is the only menu entry, so
            // CloseButtons must not be empty.
            Menu.Add(CloseButtons[0]);
        }
    }
}
