/*
 * Lets the player pick one adult animal, listing each with its butcher cost and products. Each
 * OnEnable rebuilds the panels from the current simulation's characters and writes a description
 * from age, health, hunger and pregnancy. It also disables butcher buttons whose cost exceeds the
 * player's coins. A panel's button passes its animal to OnChoose and closes the chooser with true,
 * while the close button closes it with false. Update scrolls with the gamepad's right stick and
 * keeps the selected button in view; CanChoose is read only in OnEnable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SocialSimulator;
using SocialSimulator.Data;
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.EventSystems;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.UI;

public class AnimalChooserOverlay : MonoBehaviour
{
    private void Start()
    {
        CloseButton.onClick.AddListener(Close);
    }

    /// <summary>
    /// Passing false tells CloseAnimalChooser that no animal was chosen, unlike PanelClick.
    /// </summary>
    private void Close()
    {
        GameData.Instance.CloseAnimalChooser(false);
    }

    // Update is called once per frame
    void Update()
    {
        // Above a small dead zone, vertical stick tilt drives the scroll view through a synthetic
        // scroll event. The whole stick vector is negated before it is used as the scroll delta.
        if (GameInputManager.GamepadActive && Mathf.Abs(GameInputManager.RightStick.y) > 0.01f)
        {
            PointerEventData pData = new PointerEventData(EventSystem.current)
            {
                scrollDelta = -GameInputManager.RightStick
            };
            Scroll.OnScroll(pData);
        }

        if (EventSystem.current.currentSelectedGameObject != null)
        {
            // Finds the panel whose butcher button holds the selection. A result of -1 means the
            // selection is elsewhere, such as the close button, and nothing scrolls. Otherwise the
            // panel is brought into view along x, matching the left/right navigation set in
            // OnEnable.
            int i = -1;
            for (int j = 0; j < Panels.Count; ++j)
            {
                if (Panels[j].ButcherButton.gameObject == EventSystem.current.currentSelectedGameObject)
                {
                    i = j;
                    break;
                }
            }

            if (i != -1)
            {
                GameData.PutItemInContentInViewX(Panels[i].GetComponent<RectTransform>(), Scroll.content, Scroll.viewport);
            }
        }
    }

    /// <summary>
    /// The callback runs before the close call and is skipped when none is set; true tells
    /// CloseAnimalChooser that an animal was chosen.
    /// </summary>
    private void PanelClick(AnimalPanel panel)
    {
        SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);
        if (OnChoose != null)
        {
            OnChoose(panel.Animal);
        }
        GameData.Instance.CloseAnimalChooser(true);
    }

    void OnEnable()
    {
        // Panels is replaced on every enable, so it lists only the panels built here. Unity defers
        // Destroy to the end of the frame, so old children stay briefly in Content beside the new
        // ones.
        Panels = new List<AnimalPanel>();

        //Destroy prexisting objects
        foreach (Transform t in Content)
        {
            Destroy(t.gameObject);
        }

        // A player with no coin entry counts as having none, so any butcher cost above zero
        // disables its button.
        int money = GameData.Instance.PlayerCharacter.Inventory.ContainsKey(GameData.Coin) ? GameData.Instance.PlayerCharacter.Inventory[GameData.Coin] : 0;

        //Instantiate objects and lists
        for (int j = 0; j < GameData.Instance.CurrentSimulation.Characters.Count; ++j)
        {
            // By default only animals owned by the player are offered. A non-null CanChoose
            // replaces that test entirely: a listed character is offered whoever owns it, and an
            // unlisted one is hidden even if the player owns it.
            bool flag = GameData.Instance.CurrentSimulation.Characters[j].Owner == GameData.Instance.PlayerCharacter;
            if (CanChoose != null)
            {
                flag = CanChoose.Contains(GameData.Instance.CurrentSimulation.Characters[j]);
            }

            if (flag)
            {
                Character character = GameData.Instance.CurrentSimulation.Characters[j];
                AnimalPrefab info = GameData.Instance.AnimalTypeToInfo[character.Type];
                // Only adult animals whose type's house type is not 2 get a panel. An animal is
                // young while its tick age is under AdultAge days of ticks.
                if (!(info.AdultAge > 0 && character.GetStat("Age") < info.AdultAge * FarmTime.TICKS_IN_DAY) && info.HouseType != 2)
                {
                    GameObject newGameObject = Instantiate(AnimalPanel, Content);
                    AnimalPanel panel = newGameObject.GetComponent<AnimalPanel>();
                    Panels.Add(panel);

                    // The image is picked as in AnimalBoard: the variation entry when the index is
                    // in range and set, else the base prefab.
                    GameObject source = info.ImagePrefab;
                    long variation = character.GetStat("Variation", 0L);

                    if (info.AdultAge > 0 && character.GetStat("Age") < info.AdultAge * FarmTime.TICKS_IN_DAY)
                    {
                        if (info.ImageChildVariations.Length > variation && info.ImageChildVariations[variation] != null)
                        {
                            source = info.ImageChildVariations[variation];
                        }
                        else if (info.ImageChildPrefab != null)
                        {
                            source = info.ImageChildPrefab;
                        }
                    }
                    else
                    {
                        if (info.ImageVariations.Length > variation && info.ImageVariations[variation] != null)
                        {
                            source = info.ImageVariations[variation];
                        }
                    }

                    Instantiate(source, panel.Background.transform);

                    panel.Animal = character;
                    panel.AnimalName.text = character.DisplayFirstName;
                    panel.Description.text = string.Empty;

                    // Age text is young as above, adult when the type has no old age or the age is
                    // below OldAge days, and old otherwise. For example, OldAge 10 with an age of
                    // 12 days of ticks gives the old label.
                    if (info.AdultAge > 0 && character.GetStat("Age") < info.AdultAge * FarmTime.TICKS_IN_DAY)
                    {
                        panel.Description.text += string.Format("{0}.", GameData.GetLocalizedAnimalString("ANIMAL_AGE_YOUNG"));
                    }
                    else if (info.OldAge <= 0 || character.GetStat("Age") < info.OldAge * FarmTime.TICKS_IN_DAY)
                    {
                        panel.Description.text += string.Format("{0}.", GameData.GetLocalizedAnimalString("ANIMAL_AGE_ADULT"));
                    }
                    else
                    {
                        panel.Description.text += string.Format("{0}.", GameData.GetLocalizedAnimalString("ANIMAL_AGE_OLD"));
                    }

                    // Health and hunger are graded in quarters of the range's third value,
                    // dividing before multiplying. With 10 the cut-offs are 6, 4 and 2, so 7 reads
                    // good and 2 reads very bad.
                    long health = Character.GetStatRange("Health").Item3;
                    if (character.GetStat("Health") > health / 4 * 3)
                    {
                        panel.Description.text += string.Format(" {0}.", GameData.GetLocalizedAnimalString("ANIMAL_HEALTH_GOOD"));
                    }
                    else if (character.GetStat("Health") > health / 4 * 2)
                    {
                        panel.Description.text += string.Format(" {0}.", GameData.GetLocalizedAnimalString("ANIMAL_HEALTH_OKAY"));
                    }
                    else if (character.GetStat("Health") > health / 4)
                    {
                        panel.Description.text += string.Format(" {0}.", GameData.GetLocalizedAnimalString("ANIMAL_HEALTH_BAD"));
                    }
                    else
                    {
                        panel.Description.text += string.Format(" {0}.", GameData.GetLocalizedAnimalString("ANIMAL_HEALTH_VERY_BAD"));
                    }

                    // Higher hunger values read as fuller: the top quarter gives the full label
                    // and the bottom quarter gives starving.
                    long hunger = Character.GetStatRange("Hunger").Item3;
                    if (character.GetStat("Hunger") > hunger / 4 * 3)
                    {
                        panel.Description.text += string.Format(" {0}.", GameData.GetLocalizedAnimalString("ANIMAL_HUNGER_FULL"));
                    }
                    else if (character.GetStat("Hunger") > hunger / 4 * 2)
                    {
                        panel.Description.text += string.Format(" {0}.", GameData.GetLocalizedAnimalString("ANIMAL_HUNGER_PECKISH"));
                    }
                    else if (character.GetStat("Hunger") > hunger / 4)
                    {
                        panel.Description.text += string.Format(" {0}.", GameData.GetLocalizedAnimalString("ANIMAL_HUNGER_HUNGRY"));
                    }
                    else
                    {
                        panel.Description.text += string.Format(" {0}.", GameData.GetLocalizedAnimalString("ANIMAL_HUNGER_STARVING"));
                    }

                    if (character.GetStat("Pregnant", 0L) > 0L)
                    {
                        panel.Description.text += string.Format(" {0}.", GameData.GetLocalizedAnimalString("ANIMAL_PREGNANT"));
                    }

                    panel.CoinText.text = info.ButcherCost.ToString();

                    panel.Background.sprite = info.HouseType == 1 ? BirdBackground : NotBirdBackground;

                    // A cost equal to the coin count still allows butchering. The label color
                    // follows the same state as interactable.
                    if (info.ButcherCost > money)
                    {
                        panel.ButcherButton.interactable = false;
                        panel.ButcherButton.enabled = false;
                        panel.ButcherButton.enabled = true;
                        panel.ButcherButtonText.color = TextDisabled;
                    }
                    else
                    {
                        panel.ButcherButton.interactable = true;
                        panel.ButcherButton.enabled = false;
                        panel.ButcherButton.enabled = true;
                        panel.ButcherButtonText.color = TextEnabled;
                    }

                    // Each lambda captures its own loop-local panel, so every button reports the
                    // animal it was built for.
                    panel.ButcherButton.onClick.AddListener(() => { PanelClick(panel); });

                    // i is declared outside the product loop so the clearing loop below starts at
                    // the first unused item panel. For example, two products on four item panels
                    // blank panels 2 and 3. ItemPanels needs at least as many entries as the type
                    // has butcher products.
                    int i = 0;
                    ItemIdAndAmount[] products = GameData.Instance.AnimalTypeToInfo[character.Type].ButcherProducts;
                    for (; i < products.Length; i++)
                    {
                        BaseItem bitem = BaseItem.AllItemsById[products[i].ItemId];
                        int amount = 0;
                        foreach (KeyValuePair<StaticItem, int> current in GameData.Instance.PlayerCharacter.Inventory)
                        {
                            if (bitem == current.Key.BaseItem)
                            {
                                amount += current.Value;
                            }
                        }

                        panel.ItemPanels[i].AmountText.text = string.Format("x{0}", products[i].Amount);
                        (string, UnityEngine.UI.Image)[] layers = { ("BackImage", panel.ItemPanels[i].BackImage), ("Image", panel.ItemPanels[i].Image), ("FrontImage", panel.ItemPanels[i].FrontImage) };
                        for (int l = 0; l < layers.Length; ++l)
                        {
                            if (bitem.Values.ContainsKey(layers[l].Item1))
                            {
                                layers[l].Item2.enabled = true;
                                // Load yields either a ready sprite in Item1 or an Addressables
                                // handle in Item2. A succeeded handle supplies the sprite and is
                                // kept in the panel's SpriteHandles; any other status is released
                                // at once. A failed handle or a null result leaves the layer
                                // enabled with its earlier sprite.
                                Tuple<Sprite, AsyncOperationHandle<Sprite>?> tuple = SpriteReferences.Load(bitem.Values[layers[l].Item1]);
                                if (tuple != null)
                                {
                                    if (tuple.Item2.HasValue)
                                    {
                                        if (tuple.Item2.Value.Status == AsyncOperationStatus.Succeeded)
                                        {
                                            layers[l].Item2.sprite = tuple.Item2.Value.Result;
                                            panel.SpriteHandles.Add(tuple.Item2.Value);
                                        }
                                        else
                                        {
                                            Addressables.Release(tuple.Item2.Value);
                                        }
                                    }
                                    else
                                    {
                                        layers[l].Item2.sprite = tuple.Item1;
                                    }
                                }
                            }
                            else
                            {
                                layers[l].Item2.enabled = false;
                            }
                        }
                    }

                    for (; i < panel.ItemPanels.Length; i++)
                    {
                        panel.ItemPanels[i].AmountText.text = string.Empty;
                        panel.ItemPanels[i].BackImage.enabled = false;
                        panel.ItemPanels[i].FrontImage.enabled = false;
                        panel.ItemPanels[i].Image.enabled = false;
                    }
                }
            }
        }

        // Menu is registered and refilled in panel order, and each button is linked explicitly to
        // its neighbours. The first has no left target and the last no right target, so navigation
        // stops at the ends instead of wrapping.
        MenuManager.RegisterMenu(Menu);
        Menu.Clear();
        if (Panels.Count > 0)
        {
            for (int l = 0; l < Panels.Count; ++l)
            {
                Menu.Add(Panels[l].ButcherButton);
                Panels[l].ButcherButton.navigation = new Navigation()
                {
                    mode = Navigation.Mode.Explicit,
                    selectOnLeft = l == 0 ? null : Panels[l - 1].ButcherButton,
                    selectOnRight = l + 1 < Panels.Count ? Panels[l + 1].ButcherButton : null
                };
            }
        }
        else
        {
            // With no animal to offer, the close button is the only menu entry, so a gamepad still
            // has something to select.
            Menu.Add(CloseButton);
        }
    }

    /// <summary>
    /// The prefab must carry an AnimalPanel component, which OnEnable fetches right after
    /// instantiating it.
    /// </summary>
    public GameObject AnimalPanel;
    public Transform Content;
    public Button CloseButton;
    public List<AnimalPanel> Panels;

    public Sprite NotBirdBackground;
    public Sprite BirdBackground;

    public Color TextEnabled;
    public Color TextDisabled;

    public Action<Character> OnChoose;
    public SelectableMenu Menu;
    public ScrollRect Scroll;
    /// <summary>
    /// Null means the default owner test applies.
    /// </summary>
    public List<Character> CanChoose;
}
