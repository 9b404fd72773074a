/*
 * Pillar donation screen. On enable it finds the pillar whose config EntityId matches the
 * Interactable, rebuilds one PillarPanel per requirement and fills them through UpdatePanels. Item
 * requirements get a button that offers matching inventory items in the ItemChooser, and the
 * chosen item's stacks are moved into the pillar's stored progress. UpdatePanels recomputes each
 * requirement's text, navigation and overall completion, and grants the mana reward the first time
 * everything is met. _info and _data are taken from PillarInfos.All and PillarsData.All at the
 * same index, so those arrays must stay aligned.
 */
using SocialSimulator.Data;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using ScriptableObjects;

public class PillarScreen : MonoBehaviour
{
    public Button CloseButton;
    public Button CloseButton2;
    public SelectableMenu Menu;
    public PillarPanel PillarPanel;
    public Transform PanelParent;
    /// <summary>
    /// Must be set before the screen is enabled, since OnEnable reads its entity id.
    /// </summary>
    internal Interactable Interactable;
    private PillarPanel[] _panels;
    public TextMeshProUGUI Title;

    private PillarInfo _info;
    private PillarData _data;
    // Start is called before the first frame update
    void Start()
    {
        CloseButton.onClick.AddListener(Close);
        CloseButton2.onClick.AddListener(Close);
    }

    void Close()
    {
        GameData.Instance.CloseMenu();
    }

    // Update is called once per frame
    void Update()
    {

    }

    public void OnEnable()
    {
        MenuManager.RegisterMenu(Menu);
        List<GameObject> previous = new List<GameObject>();
        // Children are copied to a list first so that destroying them does not alter the transform
        // while it is being enumerated. DestroyImmediate removes them at once, whereas Destroy
        // would leave them under PanelParent next to the new panels until the end of the frame.
        foreach (Transform prev in PanelParent)
        {
            previous.Add(prev.gameObject);
        }
        foreach (GameObject obj in previous)
        {
            DestroyImmediate(obj);
        }
        int i = -1;
        for (int j = 0; j < GameData.Instance.ConfigData.PillarInfos.All.Length; j++)
        {
            if (GameData.Instance.ConfigData.PillarInfos.All[j].EntityId == Interactable.Data.EntityId)
            {
                i = j;
                break;
            }
        }
        if (i != -1)
        {
            _info = GameData.Instance.ConfigData.PillarInfos.All[i];
            _data = GameData.Instance.PillarsData.All[i];
            _panels = new PillarPanel[_info.Requirements.Length];
            for (int j = 0; j < _panels.Length; j++)
            {
                // k is a copy made on each pass; a lambda that captured j would see the loop's
                // final value in every listener.
                int k = j;
                _panels[j] = Instantiate(PillarPanel, PanelParent);
                _panels[j].Button.onClick.AddListener(() => { PanelClicked(k); });
            }
            UpdatePanels();
            Title.text = GameData.GetLocalizedPillarString(_info.Title);
        }
        else
        {
            // With no matching pillar, no panels or buttons are made and UpdatePanels is not run.
            _panels = new PillarPanel[0];
            _data = null;
            _info = null;
        }
    }

    /// <summary>
    /// Builds the list the ItemChooser offers. It holds inventory items that match the requirement
    /// by exact id or, for non-id requirements, by tags, and only items with Quality 2 when
    /// GoldQuality is set.
    /// </summary>
    public void PanelClicked(int index)
    {
        List<StaticItem> items = new List<StaticItem>();//I wanted to use KeyValuePair but it doesn't feel like you can modify it inplace if needed
        if (_info.Requirements[index].IsId)
        {
            foreach (KeyValuePair<StaticItem, int> item in GameData.Instance.PlayerCharacter.Inventory)
            {
                if (item.Key.BaseItem.Id == _info.Requirements[index].Id)
                {
                    if (!_info.Requirements[index].GoldQuality || (item.Key.Status.ContainsKey("Quality") && item.Key.Status["Quality"] == 2)){
                        bool success = false;
                        // Collapses duplicates so each id and quality appears once. An item is
                        // skipped when an earlier entry has the same id and either the item has no
                        // Quality or both Quality values match. For example, stacks of one id at
                        // Quality 1, 2 and 1 give two entries.
                        for (int i = 0; i < items.Count; i++)
                        {
                            if (items[i].BaseItem.Id == item.Key.BaseItem.Id)
                            {
                                if (!item.Key.Status.ContainsKey("Quality") || (items[i].Status.ContainsKey("Quality") && item.Key.Status["Quality"] == items[i].Status["Quality"]))
                                {
                                    success = true;
                                    break;
                                }
                            }
                        }
                        if (!success)
                        {
                            items.Add(item.Key);
                        }
                    }
                }
            }
        }
        else
        {
            string[] tags = _info.Requirements[index].Tags;
            foreach (KeyValuePair<StaticItem, int> item in GameData.Instance.PlayerCharacter.Inventory)
            {
                if (CollectionOverlay.MatchesTags(item.Key.BaseItem, tags))
                {
                    if (!_info.Requirements[index].GoldQuality || (item.Key.Status.ContainsKey("Quality") && item.Key.Status["Quality"] == 2))
                    {
                        bool success = false;
                        for (int i = 0; i < items.Count; i++)
                        {
                            if (items[i].BaseItem.Id == item.Key.BaseItem.Id)
                            {
                                if (!item.Key.Status.ContainsKey("Quality") || (items[i].Status.ContainsKey("Quality") && item.Key.Status["Quality"] == items[i].Status["Quality"]))
                                {
                                    success = true;
                                    break;
                                }
                            }
                        }
                        if (!success)
                        {
                            items.Add(item.Key);
                        }
                    }
                }
            }
        }

        // PanelClickedCallback treats a null pick as no donation.
        GameData.Instance.ItemChooser.OpenWithItems(items, (item) => { PanelClickedCallback(index, item); }, null, null, true);
    }

    /// <summary>
    /// Moves as many of the chosen item as the requirement still needs out of every inventory stack
    /// with the same id and records the amount in _data. Quality must match only when the chosen
    /// item has one.
    /// </summary>
    public void PanelClickedCallback(int index, StaticItem item)
    {
        if (item == null)
        {
            return;
        }
        // Example: Total 10 and Amount 3 give a cap of 7. Stacks of 5 and 4 then take all 5 (cap
        // 2, Amount 8), then 2 of the 4 (cap 0, Amount 10). After cap reaches 0, later matching
        // stacks are queued with 0 and left intact.
        int cap = _info.Requirements[index].Total - _data.Requirements[index].Amount;
        int totalGiven = 0;
        //<staticitem, amount>
        List<System.Tuple<StaticItem, int>> toSubtract = new List<System.Tuple<StaticItem, int>>();
        foreach (KeyValuePair<StaticItem, int> key in GameData.Instance.PlayerCharacter.Inventory)
        {
            if (key.Key.BaseItem.Id == item.BaseItem.Id)
            {
                if (!item.Status.ContainsKey("Quality") || (key.Key.Status.ContainsKey("Quality") && item.Status["Quality"] == key.Key.Status["Quality"]))
                {
                    // A stack exactly equal to cap goes to the else branch and is taken whole,
                    // which leaves Amount at Total.
                    if (cap > key.Value)
                    {
                        toSubtract.Add(new System.Tuple<StaticItem, int>(key.Key, key.Value));
                        cap -= key.Value;
                        _data.Requirements[index].Amount += key.Value;
                    }
                    else
                    {
                        toSubtract.Add(new System.Tuple<StaticItem, int>(key.Key, cap));
                        cap = 0;
                        _data.Requirements[index].Amount = _info.Requirements[index].Total;
                    }
                }
            }
        }
        // Subtraction happens after enumeration because changing the Dictionary inside its foreach
        // throws. A stack is removed when the amount taken is its whole count.
        foreach (System.Tuple<StaticItem, int> pair in toSubtract)
        {
            if (GameData.Instance.PlayerCharacter.Inventory[pair.Item1] > pair.Item2)
            {
                GameData.Instance.PlayerCharacter.Inventory[pair.Item1] -= pair.Item2;
            }
            else
            {
                GameData.Instance.PlayerCharacter.Inventory.Remove(pair.Item1);
            }
        }
        _data.Requirements[index].Amount += totalGiven;
        UpdatePanels();
    }

    /// <summary>
    /// Rebuilds Menu from the panels still accepting items and refreshes each panel's text from its
    /// localized description, formatted with the current and target counts. It then links the
    /// active buttons for navigation and pays the reward on completion. Requirement types the
    /// switch does not handle leave completed untouched.
    /// </summary>
    public void UpdatePanels()
    {
        Menu.Clear();
        bool completed = true;
        for (int i = 0; i < _panels.Length; i++)
        {
            //GIFT
            if (_info.Requirements[i].Type == PillarRequirementType.ITEM && _data.Requirements[i].Amount < _info.Requirements[i].Total)
            {
                _panels[i].Button.gameObject.SetActive(true);
                Menu.Add(_panels[i].Button);
            }
            else
            {
                _panels[i].Button.gameObject.SetActive(false);
            }
            switch (_info.Requirements[i].Type)
            {
                case PillarRequirementType.COLLECTION:
                    {
                        int have = 0;
                        int total = 0;
                        string[] tags = _info.Requirements[i].Tags;
                        // total counts every known item that matches the tags, and have counts
                        // those among them found in GameData.Collected.
                        foreach (var pair in BaseItem.AllItemsById)
                        {
                            if (CollectionOverlay.MatchesTags(pair.Value, tags)){
                                total++;
                                if (GameData.Instance.Collected.Contains(pair.Value.Id))
                                {
                                    have++;
                                }
                            }
                        }
                        // Math.Round rounds halves to even by default. 45 matching items at Ratio
                        // 0.5 give 22.5, which rounds to 22, while 23 items give 11.5, which
                        // rounds to 12.
                        double tot = System.Math.Round(total * _info.Requirements[i].Ratio);
                        _panels[i].Text.text = string.Format(GameData.GetLocalizedPillarString(_info.Requirements[i].Description), have, tot);
                        if (have < tot)
                        {
                            completed = false;
                        }
                    }
                    break;
                case PillarRequirementType.RECIPES:
                    {
                        int have = 0;
                        // Counts the player's known recipes among Recipe.All and compares them
                        // against the fixed Total.
                        foreach (Recipe recipe in Recipe.All)
                        {
                            if (GameData.Instance.CurrentSimulation.KnownRecipes.Contains(recipe.Id))
                            {
                                have++;
                            }
                        }
                        _panels[i].Text.text = string.Format(GameData.GetLocalizedPillarString(_info.Requirements[i].Description), have, _info.Requirements[i].Total);
                        if (have < _info.Requirements[i].Total)
                        {
                            completed = false;
                        }
                    }
                    break;
                case PillarRequirementType.ITEM:
                case PillarRequirementType.FRIENDS:
                case PillarRequirementType.GIFT_FAVORITE:
                case PillarRequirementType.QUESTS:
                    {
                        // These types read progress already stored in _data; on this screen only
                        // ITEM is advanced.
                        int have = _data.Requirements[i].Amount;
                        _panels[i].Text.text = string.Format(GameData.GetLocalizedPillarString(_info.Requirements[i].Description), have, _info.Requirements[i].Total);
                        if (have < _info.Requirements[i].Total)
                        {
                            completed = false;
                        }
                    }
                    break;
                case PillarRequirementType.MARRIAGE:
                    // Marriage shows its description without counts but still needs Amount to
                    // reach Total.
                    _panels[i].Text.text = GameData.GetLocalizedPillarString(_info.Requirements[i].Description);
                    if (_data.Requirements[i].Amount < _info.Requirements[i].Total)
                    {
                        completed = false;
                    }
                    break;
            }
        }
        // This second pass runs after every button has been shown or hidden, since neighbours are
        // chosen by activeInHierarchy. Each active button links to the nearest active button above
        // and below it, skipping hidden ones.
        for (int i = 0; i < _panels.Length; i++)
        {
            //This checks all panels besides the gift one because that one is never active and we don't want to connect the one above.
            if (_panels[i].Button.gameObject.activeInHierarchy)
            {
                Button above = null;
                for (int j = i - 1; j >= 0; j--)
                {
                    if (_panels[j].Button.gameObject.activeInHierarchy)
                    {
                        above = _panels[j].Button;
                        break;
                    }
                }
                Button below = null;
                for (int j = i + 1; j < _panels.Length; j++)
                {
                    if (_panels[j].Button.gameObject.activeInHierarchy)
                    {
                        below = _panels[j].Button;
                        break;
                    }
                }
                _panels[i].Button.navigation = new Navigation
                {
                    mode = Navigation.Mode.Explicit,
                    selectOnUp = above,
                    selectOnDown = below
                };
            }
        }
        if (completed)
        {
            // Finished guards the mana reward and the blessing dialog so they happen only the
            // first time all requirements are met.
            if (!_data.Finished)
            {
                GameData.Instance.AddToPlayerInventory(new System.Tuple<StaticItem, int>(GameData.Mana, GameData.Instance.ConfigData.PillarInfos.ManaReward));
                GameData.Instance.BlessingDialog.Initialize();
            }
            _data.Finished = true;
        }
    }
}
