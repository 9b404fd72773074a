/*
 * Builds a collection screen: a grid of every item in BaseItem.AllItemsById that matches the
 * chosen category's tags and, if present, the chosen subcategory's tags, with a collected/total
 * count. Collected items come first as normal boxes and uncollected ones follow as disabled boxes.
 * Category buttons call OnCategoryClicked, which highlights the button, fills or hides the
 * dropdown and calls UpdateItems. OnDropdownChange switches the subcategory and calls UpdateItems
 * too. UpdateItems recreates all boxes and then calls UpdateNavigation to rewire the explicit
 * gamepad links. Update turns right-stick input into scrolling, and both cancel and the close
 * button lead to GameData.CloseCollectionScreen.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Localization;
using UnityEngine.EventSystems;
using TMPro;


/// <summary>
/// A subcategory entry: StringId and StringTable give its localized dropdown text, and Tags filter
/// items with the same rules as MatchesTags.
/// </summary>
[System.Serializable]
public class TagsWithName
{
    public string Name;
    public string StringId;
    public StringTableId StringTable;
    public string[] Tags;
}

/// <summary>
/// Compare decides whether collected boxes show their number backplate, for cooked recipes or for
/// caught fish.
/// </summary>
[System.Serializable]
public class CategoryInfo
{
    public Button Button;
    public string[] Tags;
    public TagsWithName[] SubCategories;
    public AchievementCompare Compare;
}

public class CollectionOverlay : MonoBehaviour, ICancelHandler
{
    public GameObject CollectionItemPrefab;
    public GameObject ContentContainer;
    public TMP_Dropdown2 Dropdown;
    public CategoryInfo[] CategoryInfo;
    public Button CloseButton;
    public TextMeshProUGUI Amount;
    public ScrollRect ScrollRect;
    public ColorBlock[] Colors;
    public int NumPerRow = 5;
    public SelectableMenu Menu;

    /// <summary>
    /// -1 means no category has been chosen yet, so the first OnCategoryClicked(0) passes its
    /// inequality check and recolours no previous button.
    /// </summary>
    private int _category = -1;
    private int _subCategory;

    /// <summary>
    /// Boxes in grid order, collected first; UpdateNavigation works out rows from indices into this
    /// list.
    /// </summary>
    private List<TradeItemBox> _boxes = new List<TradeItemBox>();

    /// <summary>
    /// On the first enable Start has not run and _category is still -1, so the first build is left
    /// to Start; each later enable rebuilds the grid so it shows anything collected since.
    /// </summary>
    private bool _initialized;

    // Start is called before the first frame update
    void Start()
    {
        CloseButton.onClick.AddListener(Close);
        for(int i = 0;i < CategoryInfo.Length;++i)
        {
            // A per-iteration copy, because every lambda would otherwise capture the single loop
            // variable and see its final value, CategoryInfo.Length.
            int j = i;
            CategoryInfo[i].Button.onClick.AddListener(() => 
            { 
                SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.TAB);
                OnCategoryClicked(j); 
            });
        }

        OnCategoryClicked(0);
    }

    public void OnEnable()
    {
        if(_initialized)
        {
            UpdateItems();
        }
        _initialized = true;
        MenuManager.RegisterMenu(Menu);
    }

    /// <summary>
    /// Clicking the category already shown does nothing; otherwise the view scrolls to the top (1
    /// is the top edge), Colors[1] marks the new button and Colors[0] restores the old one.
    /// </summary>
    public void OnCategoryClicked(int index)
    {
        if(_category != index)
        {
            ScrollRect.verticalNormalizedPosition = 1;
            // Skips the recolour when no category was shown before (_category is -1).
            if(_category >= 0 && _category < CategoryInfo.Length)
            {
                CategoryInfo[_category].Button.colors = Colors[0];
            }
            CategoryInfo[index].Button.colors = Colors[1];

            Dropdown.navigation = new Navigation()
            {
                mode = Navigation.Mode.Explicit,
                selectOnUp = CategoryInfo[index].Button,
            };

            var c = CategoryInfo[index];
            _category = index;
            _subCategory = 0;
            Dropdown.value = _subCategory;

            // With no subcategories the dropdown is hidden, and UpdateItems then filters by the
            // category tags alone, since _subCategory 0 is not below a length of 0.
            if(c.SubCategories.Length > 0)
            {
                Dropdown.gameObject.SetActive(true);
                Dropdown.options = c.SubCategories.Select(sub => new TMP_Dropdown2.OptionData()
                {
                    text = GameData.GetLocalizedString(sub.StringId, sub.StringTable),
                    StringId = sub.StringId,
                    StringTable = sub.StringTable,
                }).ToList();
            }
            else
            {
                Dropdown.gameObject.SetActive(false);
            }

            UpdateItems();
        }
    }

    public void OnDropdownChange(int value)
    {
        _subCategory = value;
        UpdateItems();
    }

    /// <summary>
    /// Each entry of tags is a comma-separated list of alternatives, and the item must satisfy at
    /// least one alternative from every entry. An alternative starting with '!' is satisfied when
    /// the item lacks that tag. Example: {"fish, bug", "!rare"} matches tags {fish} but not {fish,
    /// rare}. An empty tags array matches everything. Each alternative must be non-empty after
    /// trimming, since its first character is read.
    /// </summary>
    public static bool MatchesTags(SocialSimulator.Data.BaseItem item, string[] tags)
    {
        bool good = true;
        foreach(var tag in tags)
        {
            var myTags = tag.Split(",");
            bool found = false;
            foreach(var myTag in myTags)
            {
                string newTag = myTag.Trim();
                if(newTag[0] == '!')
                {
                    // Having the excluded tag fails only this alternative, so the search moves on
                    // to the next one.
                    if(item.Tags.Contains(newTag.Substring(1)))
                    {
                        continue;
                    }
                    found = true;
                    break;
                }
                else
                {
                    if(item.Tags.Contains(newTag))
                    {
                        found = true;
                        break;
                    }
                }
                
            }
            if(!found)
            {
                good = false;
                break;
            }
        }    
        return good;
    }

    public void UpdateItems()
    {
        // Children are listed first because DestroyImmediate takes each one out of the hierarchy
        // at once, which would disturb a walk over the transform's children.
        var children = new List<GameObject>();

        foreach(Transform t in ContentContainer.transform)
        {
            children.Add(t.gameObject);
        }

        foreach(var child in children)
        {
            // DestroyImmediate rather than Destroy, so the old boxes are gone before the new ones
            // are added to the same container.
            DestroyImmediate(child);
        }

        var goodItems = new List<SocialSimulator.Data.BaseItem>();
        var badItems = new List<SocialSimulator.Data.BaseItem>();

        var cat = CategoryInfo[_category];

        foreach(var kvp in SocialSimulator.Data.BaseItem.AllItemsById)
        {
            bool good = MatchesTags(kvp.Value, cat.Tags);
            if(good && _subCategory < cat.SubCategories.Length)
            {
                good = MatchesTags(kvp.Value, cat.SubCategories[_subCategory].Tags);
            }

            if(good)
            {
                if(GameData.Instance.Collected.Contains(kvp.Value.Id))
                {
                    goodItems.Add(kvp.Value);
                }
                else
                {
                    badItems.Add(kvp.Value);
                }
            }
        }

        _boxes.Clear();
        foreach(var item in goodItems)
        {
            var tib = Instantiate(CollectionItemPrefab, ContentContainer.transform).GetComponent<TradeItemBox>();
            tib.StaticItem = new SocialSimulator.Data.StaticItem(item, null);
            tib.Update();
            _boxes.Add(tib);

            if(cat.Compare == AchievementCompare.COOKING)
            {
                if(GameData.Instance.HasCookedRecipe(item.Id))
                {
                    tib.NumberBackplate.gameObject.SetActive(true);
                }
            }
            else if(cat.Compare == AchievementCompare.FISHING)
            {
                if(GameData.Instance.HasCaughtFish(item.Id))
                {
                    tib.NumberBackplate.gameObject.SetActive(true);
                }
            }
        }

        foreach(var item in badItems)
        {
            var tib = Instantiate(CollectionItemPrefab, ContentContainer.transform).GetComponent<TradeItemBox>();
            // With HoverInfo off, UpdateNavigation leaves uncollected boxes out of the menu and
            // out of gamepad navigation.
            tib.HoverInfo = false;
            tib.StaticItem = new SocialSimulator.Data.StaticItem(item, null);
            tib.SetEnabled(false);
            tib.Update();
            _boxes.Add(tib);
        }

        // Example: 3 collected and 5 uncollected matching items give "3/8".
        Amount.text = string.Format("{0}/{1}", goodItems.Count, goodItems.Count + badItems.Count);

        UpdateNavigation();
    }

    private void Close()
    {
        GameData.Instance.CloseCollectionScreen();
    }


    private void Update()
    {
        // handle scroll through controller
        if(GameInputManager.GamepadActive && Mathf.Abs(GameInputManager.RightStick.y) > 0.01f)
        {
            var our = new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current);
            our.scrollDelta = GameInputManager.RightStick;
            ScrollRect.OnScroll(our);
        }


        // Keeps the selected box scrolled into view as the gamepad moves through the grid.
        if(EventSystem.current.currentSelectedGameObject != null && EventSystem.current.currentSelectedGameObject.transform.IsChildOf(ScrollRect.transform))
        {
            GameData.PutItemInContentInView(EventSystem.current.currentSelectedGameObject.GetComponent<RectTransform>(), ScrollRect.content, ScrollRect.viewport);
        } 
    }

    /// <summary>
    /// Builds explicit gamepad links: category buttons in a row, then the dropdown, then the grid.
    /// An empty category leaves the links down into the grid empty.
    /// </summary>
    private void UpdateNavigation()
    {
        Menu.Clear();
        for(int i = 0;i < CategoryInfo.Length;++i)
        {
            var cat = CategoryInfo[i];
            Menu.Add(cat.Button);

            cat.Button.navigation = new Navigation()
            {
                mode = Navigation.Mode.Explicit,
                selectOnDown = Dropdown.gameObject.activeInHierarchy ? Dropdown : (_boxes.Count > 0 ? _boxes[0].ThisButton : null),
                selectOnLeft = i == 0 ? null : CategoryInfo[i-1].Button,
                selectOnRight = i + 1 < CategoryInfo.Length ? CategoryInfo[i+1].Button : null,
            };
        }

        Menu.Add(Dropdown);

        Dropdown.navigation = new Navigation()
        {
            mode = Navigation.Mode.Explicit,
            selectOnUp = CategoryInfo[_category].Button,
            selectOnDown = _boxes.Count > 0 ? _boxes[0].ThisButton : null,
        };

        for (int i = 0; i < _boxes.Count; i++)
        {
            if(_boxes[i].HoverInfo)
            {
                Menu.Add(_boxes[i].ThisButton);

                Selectable belowButton = null;
                // Looks for a box below: first at i+NumPerRow, then one index earlier each step
                // down to i+1, taking the first that exists and has HoverInfo. Example: NumPerRow
                // 5, 12 boxes, i = 8: indices 13 and 12 are out of range, so 11 is tried next.
                for(int j = 0; j < NumPerRow; ++j)
                {
                    if(i + NumPerRow - j < _boxes.Count && _boxes[i + NumPerRow - j].HoverInfo)
                    {
                        belowButton = _boxes[i + NumPerRow - j].ThisButton;
                        break;
                    }
                }

                _boxes[i].ThisButton.navigation = new Navigation
                {
                    mode = Navigation.Mode.Explicit,
                    selectOnDown = belowButton,
                    selectOnRight = i + 1 < _boxes.Count ? _boxes[i + 1].ThisButton : null,
                    selectOnLeft = i == 0 ? null : _boxes[i - 1].ThisButton,
                    selectOnUp = i < NumPerRow ? (Dropdown.gameObject.activeInHierarchy ? Dropdown : CategoryInfo[_category].Button) : _boxes[i - NumPerRow].ThisButton,
                };
            }
        }
    }

    public void OnCancel(BaseEventData eventData)
    {
        Close();
    }
}
