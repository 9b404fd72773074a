/*
 * Shows a scrollable grid of character portraits and hands the clicked character to GameData's
 * CloseCharacterChooser, or null when closed. Initialize reuses the portrait objects kept in
 * CharacterPrefabs, destroys those of characters no longer listed, lays the rest out across two
 * side-by-side grids and links them for gamepad navigation. It also fills _selectables, which
 * OnEnable feeds into SelectableMenu. Update uses _selectables to scroll the selected portrait
 * into view through PutIconInScene.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using SocialSimulator.Data;

public class CharacterChooser : MonoBehaviour
{
    /// <summary>
    /// Per character this holds the spawned object, its portrait, its score view and a flag.
    /// Initialize rebuilds any entry whose flag is false, and every entry it creates sets the flag
    /// to true.
    /// </summary>
    public Dictionary<Character, System.Tuple<GameObject, VillagerPortrait, VillagerScore, bool>> CharacterPrefabs = new Dictionary<Character, System.Tuple<GameObject, VillagerPortrait, VillagerScore, bool>>();
    public RectTransform VillagerContainer;
    public RectTransform VillagerGridLeft;
    public RectTransform VillagerGridRight;
    public GameObject VillagerPrefab;
    public int PerRow;
    public float RowSize;
    public ScrollRect ScrollRect;
    public RectTransform Content;
    public UnityEngine.UI.Image TopFade;
    public UnityEngine.UI.Image BottomFade;
    public Button[] CloseButtons;
    public SelectableMenu SelectableMenu;

    /// <summary>
    /// Maps each portrait's selectable object to its Selectable so Update can recognise portrait
    /// selections; Initialize clears and refills it.
    /// </summary>
    private Dictionary<GameObject, Selectable> _selectables = new Dictionary<GameObject, Selectable>();

    private void Start()
    {
        ScrollRect.verticalNormalizedPosition = 1f;
        foreach (var button in CloseButtons)
        {
            button.onClick.AddListener(Close);
        }
    }

    private void OnEnable()
    {
        // Both Start and OnEnable reset the scroll to the top (normalized 1).
        ScrollRect.verticalNormalizedPosition = 1f;
        SelectableMenu.Clear();
        foreach (var kv in _selectables)
        {
            SelectableMenu.Add(kv.Value);
        }
        MenuManager.RegisterMenu(SelectableMenu);
    }

    private void OnDisable()
    {
        // Unity's object truthiness makes this skip the call when GameData is missing or
        // destroyed.
        if (GameData.Instance)
        {
            GameData.Instance.DeactivateCharacterInfoHover();
        }
    }

    /// <summary>
    /// The last selection scrolled to, so scrolling happens only once per change of selection.
    /// </summary>
    private GameObject _prev;
    void Update()
    {
        if (GameInputManager.GamepadActive
            && EventSystem.current.currentSelectedGameObject
            && _prev != EventSystem.current.currentSelectedGameObject
            && _selectables.ContainsKey(EventSystem.current.currentSelectedGameObject))
        {
            PutIconInScene(_selectables[EventSystem.current.currentSelectedGameObject]);
            _prev = EventSystem.current.currentSelectedGameObject;
        }
        // When gamepad focus moves off the portraits, the hover info is hidden unless the family
        // tree overlay is showing; _prev is not updated here, so this repeats every frame until
        // focus changes.
        if (GameInputManager.GamepadActive
            && EventSystem.current.currentSelectedGameObject
            && _prev != EventSystem.current.currentSelectedGameObject
            && !_selectables.ContainsKey(EventSystem.current.currentSelectedGameObject)
            && GameData.Instance
            && !GameData.Instance.FamilyTreeOverlay.isActiveAndEnabled)
        {
            GameData.Instance.DeactivateCharacterInfoHover();
        }
    }

    internal void PutIconInScene(Selectable selectable)
    {
        // Forces a layout pass so the world corners reflect current positions.
        Canvas.ForceUpdateCanvases();
        RectTransform rectTranny = ScrollRect.GetComponent<RectTransform>();

        Vector3[] cornerCoordsScroll = new Vector3[4];
        rectTranny.GetWorldCorners(cornerCoordsScroll);
        // The cell tested is the selectable's grandparent, so the portrait prefab must keep that
        // nesting.
        RectTransform cell = selectable.transform.parent.parent.GetComponent<RectTransform>();
        Vector3[] cornerCoordsCell = new Vector3[4];
        cell.GetWorldCorners(cornerCoordsCell);

        Vector2[] cornerCoordsScroll2D = new Vector2[4];
        for (int i = 0; i < 4; i++)
        {
            cornerCoordsScroll2D[i] = cornerCoordsScroll[i];
        }

        // if not fully visible
        bool isFullyVisibleVertical = true; // the default
        bool isAboveVertically = false;       // the default
        // GetWorldCorners returns bottom-left, top-left, top-right and bottom-right. A cell corner
        // counts as above only if its y exceeds every scroll corner, and as below only if it is
        // lower than every one; the first such corner sets the direction.
        for (int i = 0; i < 4; i++)
        {
            bool isAbove = true;
            bool isBelow = true;
            // iterate through all scroll corners
            for (int j = 0; j < 4; j++)
            {
                if (cornerCoordsCell[i].y <= cornerCoordsScroll[j].y)
                {
                    isAbove = false;
                }
                if (cornerCoordsCell[i].y >= cornerCoordsScroll[j].y)
                {
                    isBelow = false;
                }
            }
            if (isAbove || isBelow)
            {
                isAboveVertically = isAbove;
                isFullyVisibleVertical = false;
                break;
            }
        }
        if (!isFullyVisibleVertical)  // not fully visible
        {
            // move scroll to put grid cell in view
            float x = Content.anchoredPosition.x;
            // cell is above the scroll area, so move the scroll up and
            // place the cell at the top of the scroll area
            if (isAboveVertically)
            {
                // move the scroll up so that the top of the grid cell is at the top of the scroll
                Content.anchoredPosition =
                    ScrollRect.transform.InverseTransformPoint(Content.transform.position)
                        - ScrollRect.transform.InverseTransformPoint(cornerCoordsCell[1]);
            }
            else   // cell is below the scroll, so move the scroll down
            {
                // move the scroll down so that the bottom of the grid cell is at the bottom of the scroll
                Content.anchoredPosition =
                    ScrollRect.transform.InverseTransformPoint(Content.transform.position
                        - (cornerCoordsScroll[1] - cornerCoordsScroll[0]))
                        - ScrollRect.transform.InverseTransformPoint(cornerCoordsCell[0]);

            }
            // Restores the original x so that only the vertical scroll changes.
            Content.anchoredPosition = new Vector2(x, Content.anchoredPosition.y);
        }
    }

    public void Initialize(List<Character> characters)
    {
        _selectables.Clear();
        // Characters no longer in the list have their objects destroyed and their entries dropped.
        var toRemove = new List<Character>();
        foreach (var character in CharacterPrefabs.Keys)
        {
            if (!characters.Contains(character))
            {
                toRemove.Add(character);
            }
        }
        foreach (var dist in toRemove)
        {
            Destroy(CharacterPrefabs[dist].Item1);
            CharacterPrefabs.Remove(dist);
        }
        foreach (var kv in CharacterPrefabs)
        {
            kv.Value.Item2.Character = kv.Key;
            kv.Value.Item2.Sprite.WasDisabled = false;
        }
        var export = new List<Character>();
        foreach (var character in characters)
        {
            if (CharacterPrefabs.ContainsKey(character) && !CharacterPrefabs[character].Item4)
            {
                Destroy(CharacterPrefabs[character].Item1);
                CharacterPrefabs.Remove(character);
            }
            if (!CharacterPrefabs.ContainsKey(character))
            {
                var go = Instantiate(VillagerPrefab, VillagerGridLeft);
                var p = go.GetComponentInChildren<VillagerPortrait>();
                p.HideOnNoMeet = false;
                p.Character = character;
                p.HoverInfo = false;
                var vs = go.GetComponentInChildren<VillagerScore>();
                CharacterPrefabs[character] = new System.Tuple<GameObject, VillagerPortrait, VillagerScore, bool>(go, p, vs, true);
            }
            // Characters without a relations score show 0.
            CharacterPrefabs[character].Item3.ShowScore(GameData.Instance.RelationsScore.ContainsKey(character) ? GameData.Instance.RelationsScore[character] : 0);
            export.Add(character);
        }
        // Detaching every object and then re-parenting in list order makes sibling order follow
        // the list.
        for (int i = 0; i < export.Count; i++)
        {
            CharacterPrefabs[export[i]].Item1.transform.SetParent(null);
        }
        for (int i = 0; i < export.Count; i++)
        {
            // Blocks of three alternate between the grids: indices 0–2 go left, 3–5 right, 6–8
            // left, so a visual row of six spans both grids, which is why up and down step by 6.
            if (i % 6 < 3)
            {
                CharacterPrefabs[export[i]].Item1.transform.SetParent(VillagerGridLeft);
            }
            else
            {
                CharacterPrefabs[export[i]].Item1.transform.SetParent(VillagerGridRight);
            }
        }
        // Integer division truncates toward zero: 13 characters with PerRow 6 give 12/6+1 = 3
        // rows, and an empty list gives -1/6+1 = 1 row.
        var totalRows = (export.Count - 1) / PerRow + 1;
        VillagerContainer.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, totalRows * RowSize);

        VillagerGridLeft.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, totalRows * RowSize);
        VillagerGridRight.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, totalRows * RowSize);
        for (int i = 0; i < export.Count; i++)
        {
            CharacterPrefabs[export[i]].Item2.Selectable.navigation = new Navigation()
            {
                mode = Navigation.Mode.Explicit,
                selectOnUp = i < 6 ? null : CharacterPrefabs[export[i - 6]].Item2.Selectable,
                selectOnDown = i + 6 < export.Count ? CharacterPrefabs[export[i + 6]].Item2.Selectable : null,
                selectOnRight = i + 1 < export.Count ? CharacterPrefabs[export[i + 1]].Item2.Selectable : null,
                selectOnLeft = i > 0 ? CharacterPrefabs[export[i - 1]].Item2.Selectable : null,
            };
            _selectables[CharacterPrefabs[export[i]].Item2.Selectable.gameObject] = CharacterPrefabs[export[i]].Item2.Selectable;
            if (CharacterPrefabs[export[i]].Item2 && CharacterPrefabs[export[i]].Item2.Button)
            {
                // A per-iteration copy is captured because the lambda would otherwise read the
                // loop index after the loop ends; RemoveAllListeners keeps reused portraits from
                // stacking callbacks.
                var charcopy = export[i];
                CharacterPrefabs[export[i]].Item2.Button.onClick.RemoveAllListeners();
                CharacterPrefabs[export[i]].Item2.Button.onClick.AddListener(() => GameData.Instance.CloseCharacterChooser(charcopy));
            }
        }
    }

    /// <summary>
    /// Passes null where a portrait click passes the chosen character.
    /// </summary>
    public void Close()
    {
        GameData.Instance.CloseCharacterChooser(null);
    }
}
