/*
 * Builds the inventory tab's grid of item boxes and links every box, lock button, the garbage can
 * and the sort dropdown with explicit gamepad navigation. It registers these selectables with the
 * parent menu while enabled. Sort choices and row-lock clicks are passed to GameData. Each frame,
 * Update points the garbage can's left link back to whichever row end or dropdown was selected
 * last, handles the gamepad alternate action, and keeps the lock icons in sync with
 * GameData.Instance.LockedInventoryRows.
 */
using System.Collections.Generic;
using System.Linq;
using SocialSimulator.Data;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ItemTab : MonoBehaviour
{

  public TabbedMenu Parent;
  public FitItemsToScreen Rows;
  public Selectable GarbageCan;
  public TMP_Dropdown2 SortDropdown;
  public Button[] LockButtons;
  public Image[] LockImages;
  public Sprite RowUnlocked;
  public Sprite RowLocked;

  /// <summary>
  /// One array of boxes per row of Rows.Rows, in child order. Awake reads [i - 1][j] and [i +
  /// 1][j], so each row must hold at least as many boxes as its neighbours.
  /// </summary>
  private ItemBox[][] _items;
  private List<ItemBox> _itemsList = new List<ItemBox>();
  /// <summary>
  /// Maps a box's GameObject to the box, so the current EventSystem selection can be checked and
  /// resolved.
  /// </summary>
  private Dictionary<GameObject, ItemBox> _selectables = new Dictionary<GameObject, ItemBox>();
  /// <summary>
  /// Lets Update run its retargeting only on frames where the selection changed.
  /// </summary>
  private GameObject _lastSelected;

  private void Start()
  {
    SortDropdown.onValueChanged.AddListener(OnSortDropdownChanged);
    for (int i = 0; i < LockButtons.Length; i++)
    {
      // Each lambda captures its own copy of the index; capturing i itself would give every button
      // the final loop value.
      int ind = i;
      LockButtons[i].onClick.AddListener(() => OnLockClick(ind));
    }
  }

  private void OnLockClick(int j)
  {
    SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);
    // LockButtons and LockedInventoryRows share indexes, so button j toggles row j.
    GameData.Instance.LockedInventoryRows[j] = !GameData.Instance.LockedInventoryRows[j];
  }

  /// <summary>
  /// Index 0 works as a neutral entry. Resetting the value to 0 after a sort lets the same choice
  /// be picked again, and if that reset raises the listener, index 0 returns at once. Only the
  /// freshness sort passes true as the third argument.
  /// </summary>
  private void OnSortDropdownChanged(int index)
  {
    if (index == 0)
    {
      return;
    }
    if (index == 1)
    {
      GameData.Instance.UpdatePlayerInventory(true, GameData.Instance.TagComparer, false);
    }
    else if (index == 2)
    {
      GameData.Instance.UpdatePlayerInventory(true, GameData.Instance.FreshnessComparer, true);
    }
    else if (index == 3)
    {
      GameData.Instance.UpdatePlayerInventory(true, GameData.Instance.AlphaComparer, false);
    }
    else if (index == 4)
    {
      GameData.Instance.UpdatePlayerInventory(true, GameData.Instance.IdComparer, false);
    }

    SortDropdown.value = 0;
  }

  /// <summary>
  /// For example, the box at row 0, column 2 moves up to the first tab button, down to row 1,
  /// column 2, and left and right to columns 1 and 3. First-column boxes move left to their row's
  /// lock button, last-column boxes move right to the garbage can, and bottom-row boxes move down
  /// to the dropdown.
  /// </summary>
  private void Awake()
  {
    _selectables.Clear();
    _items = new ItemBox[Rows.Rows.Length][];
    for (int i = 0; i < Rows.Rows.Length; i++)
    {
      var row = Rows.Rows[i];
      _items[i] = row.GetComponentsInChildren<ItemBox>();
    }

    for (int i = 0; i < _items.Length; i++)
    {
      for (int j = 0; j < _items[i].Length; j++)
      {
        _itemsList.Add(_items[i][j]);
        var up = i == 0 ? Parent.TabButtons[0] : _items[i - 1][j].ThisButton;
        var down = i == _items.Length - 1 ? (Selectable)SortDropdown : _items[i + 1][j].ThisButton;
        var left = j == 0 ? LockButtons[i] : _items[i][j - 1].ThisButton;
        var right = j == _items[i].Length - 1 ? GarbageCan : _items[i][j + 1].ThisButton;
        _items[i][j].ThisButton.navigation = new Navigation()
        {
          mode = Navigation.Mode.Explicit,
          selectOnUp = up,
          selectOnDown = down,
          selectOnLeft = left,
          selectOnRight = right,
        };
        _selectables[_items[i][j].gameObject] = _items[i][j];
      }
    }

    // Lock button i moves right to the first box of row i, so there must be no more lock buttons
    // than rows; a null left link means nothing is selected to the left.
    for (int i = 0; i < LockButtons.Length; i++)
    {
      var up = i == 0 ? Parent.TabButtons[0] : LockButtons[i - 1];
      var down = i == LockButtons.Length - 1 ? (Selectable)SortDropdown : LockButtons[i + 1];
      var right = _items[i][0].ThisButton;
      LockButtons[i].navigation = new Navigation()
      {
        mode = Navigation.Mode.Explicit,
        selectOnUp = up,
        selectOnDown = down,
        selectOnLeft = null,
        selectOnRight = right,
      };
    }

    // Until a row end is selected, the garbage can moves left to the end of the first row.
    SetGarbageNavigation(_items[0][_items[0].Length - 1].ThisButton);

    // Up points at row 4, column 5, so the grid needs at least five rows, with six boxes in that
    // row.
    SortDropdown.navigation = new Navigation()

    {
      mode = Navigation.Mode.Explicit,
      selectOnUp = _items[4][5].ThisButton,
      selectOnRight = GarbageCan,
    };
  }

  /// <summary>
  /// Down from the parent's tabs leads to the top-left box; OnDisable removes exactly the set added
  /// here.
  /// </summary>
  private void OnEnable()
  {
    Parent.SetDownSelectable(_items[0][0].ThisButton);
    foreach (var i in _itemsList)
    {
      Parent.Menu.Add(i.ThisButton);
    }
    Parent.Menu.Add(GarbageCan);
    Parent.Menu.Add(SortDropdown);
    foreach (var i in LockButtons)
    {
      Parent.Menu.Add(i);
    }
  }

  private void OnDisable()
  {
    foreach (var i in _itemsList)
    {
      Parent.Menu.Remove(i.ThisButton);
    }
    Parent.Menu.Remove(GarbageCan);
    Parent.Menu.Remove(SortDropdown);
    foreach (var i in LockButtons)
    {
      Parent.Menu.Remove(i);
    }
    GameData.Instance.DeactivateItemInfoHover();
  }

  private void SetGarbageNavigation(Selectable selectable)
  {
    GarbageCan.navigation = new Navigation()
    {
      mode = Navigation.Mode.Explicit,
      selectOnLeft = selectable,
      selectOnDown = SortDropdown,
    };
  }

  /// <summary>
  /// For example, if the player moves right from the last box of row 2 onto the garbage can, left
  /// now returns to row 2; from the dropdown, it returns to the dropdown.
  /// </summary>
  private void Update()
  {
    var selectionChanged = _lastSelected != UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject;
    if (selectionChanged)
    {
      _lastSelected = UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject;
      for (int i = 0; i < _items.Length; i++)
      {
        if (_items[i][_items[i].Length - 1].gameObject == _lastSelected)
        {
          SetGarbageNavigation(_items[i][_items[i].Length - 1].ThisButton);
        }
      }
      if (_lastSelected == SortDropdown.gameObject)
      {
        SetGarbageNavigation(SortDropdown);
      }
    }

    if (GameInputManager.GamepadActive)
    {
      // Only checked on the frame the selection changed.
      if (UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject && selectionChanged)
      {
        if (!_selectables.ContainsKey(UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject) || _selectables[UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject].GetStaticItem() == null)
        {
          GameData.Instance.DeactivateCharacterInfoHover();
        }
      }

      if (GameInputManager.InventoryAlt)
      {
        // Finds the selected box, if any, and passes its slot and entity to ItemBoxClick.
        var box = _itemsList.FirstOrDefault((kvp) => kvp.gameObject == UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject);
        if (box != null)
        {
          GameData.Instance.ItemBoxClick(box.InventorySlot, false, box.Entity);
        }
      }
    }

    if (GameData.Instance)
    {
      for (int i = 0; i < LockImages.Length; i++)
      {

        if (GameData.Instance.LockedInventoryRows[i])
        {
          // The sprite is assigned only when it differs, rather than on every frame.
          if (LockImages[i].sprite != RowLocked)
          {
            LockImages[i].sprite = RowLocked;
          }
        }
        else
        {
          if (LockImages[i].sprite != RowUnlocked)
          {
            LockImages[i].sprite = RowUnlocked;
          }
        }
      }
    }
  }
}
