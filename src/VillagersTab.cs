/*
 * Lists met and not-yet-met villagers as portraits with relationship score bars, in a scrolling
 * grid that a gamepad can move through. Each time the tab is enabled, AttachCharacters drops
 * instances of characters that are no longer eligible, creates missing ones, orders met characters
 * before unmet ones and wires explicit navigation. OnEnable then registers the portraits'
 * selectables with the parent menu, and OnDisable removes them. CharacterPrefabs keeps instances
 * between openings so that unchanged portraits are reused. While a gamepad is active, Update
 * scrolls a newly selected portrait into view and closes the info hover when the selection leaves
 * the grid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SocialSimulator.Data;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class VillagersTab : MonoBehaviour
{
    public RectTransform VillagerContainer;
    public RectTransform VillagerGridLeft;
    public RectTransform VillagerGridRight;
    public GameObject VillagerPrefab;

    public int PerRow;
    public float RowSize;

    public ScrollRect ScrollRect;
    public RectTransform Content;

    public Image TopFade;
    public Image BottomFade;

    public TabbedMenu Parent;

    /// <summary>
    /// Per character: the instantiated prefab, its portrait, its score bars and whether it was
    /// created while the character was met; an entry created as unmet is rebuilt once the character
    /// is met.
    /// </summary>
    public Dictionary<Character, Tuple<GameObject, VillagerPortrait, VillagerScore, bool>> CharacterPrefabs = new Dictionary<Character, Tuple<GameObject, VillagerPortrait, VillagerScore,bool>>();

    /// <summary>
    /// Maps each portrait's selectable object to its Selectable so Update can tell grid selections
    /// from others; every AttachCharacters call rebuilds it.
    /// </summary>
    private Dictionary<GameObject, Selectable> _selectables = new Dictionary<GameObject, Selectable>();

    /// <summary>
    /// Buttons already given a click listener, kept across rebuilds because instances are reused.
    /// </summary>
    private HashSet<Button> _listenedButtons = new HashSet<Button>();

    void Start()
    {
        ScrollRect.verticalNormalizedPosition = 1;
    }

    private void OnEnable()
    {
        AttachCharacters();
        ScrollRect.verticalNormalizedPosition = 1;

        foreach (KeyValuePair<GameObject, Selectable> selectable in _selectables)
        {
            Parent.Menu.Add(selectable.Value);
        }
        
        // The first selectable enumerated becomes the parent's down target, or none when the grid
        // is empty.
        Parent.SetDownSelectable(_selectables.Count > 0 ? _selectables.FirstOrDefault().Value : null);
    }

    private void OnDisable()
    {
        foreach (KeyValuePair<GameObject, Selectable> selectable in _selectables)
        {
            Parent.Menu.Remove(selectable.Value);
        }
        
        // Closes any info hover a portrait left open, when GameData.Instance exists.
        if (GameData.Instance)
        {
            GameData.Instance.DeactivateCharacterInfoHover();
        }
    }

    void Update()
    {
        if (GameInputManager.GamepadActive &&
            EventSystem.current.currentSelectedGameObject &&
            _prev != EventSystem.current.currentSelectedGameObject && _selectables.ContainsKey(EventSystem.current.currentSelectedGameObject))
        {
            // _prev stops the scroll from repeating every frame while the selection stays on one
            // portrait.
            PutIconInScene(_selectables[EventSystem.current.currentSelectedGameObject]);
            _prev = EventSystem.current.currentSelectedGameObject;
        }

        if (GameInputManager.GamepadActive &&
            EventSystem.current.currentSelectedGameObject && 
            _prev != EventSystem.current.currentSelectedGameObject && !_selectables.ContainsKey(EventSystem.current.currentSelectedGameObject))
        {
            // The selection has left the grid; the hover is kept while the family tree overlay is
            // open, since portraits under the overlay manage their own hover.
            if(GameData.Instance && !GameData.Instance.FamilyTreeOverlay.isActiveAndEnabled)
                GameData.Instance.DeactivateCharacterInfoHover();
        }
    }

    GameObject _prev;

    /// <summary>
    /// Scrolls Content vertically so that the portrait's rect, two levels above the selectable,
    /// lies within the scroll view; ForceUpdateCanvases first makes the world corners reflect the
    /// current layout.
    /// </summary>
    internal void PutIconInScene(Selectable selectable)
    {
        Canvas.ForceUpdateCanvases();
        RectTransform extreteriorRectTransform = ScrollRect.GetComponent<RectTransform>();
        Vector3[] extreteriorWorldCorners = new Vector3[4];
        extreteriorRectTransform.GetWorldCorners(extreteriorWorldCorners);

        RectTransform insideRectTransform = selectable.transform.parent.parent.GetComponent<RectTransform>();
        Vector3[] insideWorldCorners = new Vector3[4];
        insideRectTransform.GetWorldCorners(insideWorldCorners);

        bool isDone = true;
        bool isUp = false;

        // isInBottom stays set when a corner lies above every viewport corner, and isOut when it
        // lies below them all; the first such corner decides the direction, and if there is none
        // the item is visible and nothing scrolls.
        for (int i = 0; i < 4; i++)
        {
            bool isOut = true;
            bool isInBottom = true;

            for (int j = 0; j < 4; j++)
            {
                if (insideWorldCorners[i].y <= extreteriorWorldCorners[j].y) isInBottom = false;

                if (insideWorldCorners[i].y >= extreteriorWorldCorners[j].y) isOut = false;
            }

            if (isOut || isInBottom)
            {
                isUp = isInBottom;
                isDone = false;
                break;
            }
        }

        if (isDone) return;
        
        float cache = Content.anchoredPosition.x;

        // Above the view: Content's new position is the offset from the item's top-left corner to
        // Content's position, both in the scroll rect's local space.
        if (isUp)
        {
            Content.anchoredPosition = ScrollRect.transform.InverseTransformPoint(Content.transform.position) -
                                       ScrollRect.transform.InverseTransformPoint(insideWorldCorners[1]);
        }
        else
        {
            // Below the view: Content's position is first lowered by the viewport height (top-left
            // minus bottom-left corner), then measured against the item's bottom-left corner.
            Content.anchoredPosition = ScrollRect.transform.InverseTransformPoint(Content.transform.position - (extreteriorWorldCorners[1] - extreteriorWorldCorners[0]))
                                       - ScrollRect.transform.InverseTransformPoint(insideWorldCorners[0]);
        }
        
        // Restores the horizontal position so that only vertical scrolling happens.
        Content.anchoredPosition = new Vector2(cache, Content.anchoredPosition.y);
    }

    /// <summary>
    /// Order matters: stale instances are removed before kept ones are refreshed, met characters
    /// are collected before unmet ones, and reparenting and navigation follow that order.
    /// </summary>
    private void AttachCharacters()
    {
        _selectables.Clear();
        
        List<Character> removeCharacters = new List<Character>();
        foreach (Character character in CharacterPrefabs.Keys)
        {
            // Characters that have left, become the player, gone into LimboBills or PirateBills,
            // live off or are the followed ghost have their instances destroyed.
            if (!GameData.Instance.CurrentSimulation.Characters.Contains(character) || character == GameData.Instance.PlayerCharacter ||
                GameData.Instance.CurrentSimulation.LimboBills.Contains(character) ||
                GameData.Instance.CurrentSimulation.PirateBills.Contains(character) ||
                character.LivesOff || GameData.Instance.FollowGhostQuest.Ghost == character)
            {
                removeCharacters.Add(character);
            }
        }

        foreach (Character character in removeCharacters)
        {
            Destroy(CharacterPrefabs[character].Item1);
            CharacterPrefabs.Remove(character);
        }

        // Kept portraits are reassigned so they rebuild from current data, and their sprite's
        // WasDisabled flag is reset.
        foreach (KeyValuePair<Character, Tuple<GameObject, VillagerPortrait, VillagerScore, bool>> characterPrefab in CharacterPrefabs)
        {
            characterPrefab.Value.Item2.Character = characterPrefab.Key;
            characterPrefab.Value.Item2.Sprite.WasDisabled = false;
        }

        List<Character> orderedCharacters = new List<Character>();

        // Met characters come first in orderedCharacters, and their score bars are refreshed on
        // every call.
        foreach (Character character in GameData.Instance.CurrentSimulation.Characters)
        {
            if (character.Type != AnimalType.HUMAN || character.IsBaby() || GameData.Instance.FollowGhostQuest.Ghost == character) continue;
            if (GameData.Instance.CurrentSimulation.LimboBills.Contains(character) ||
                GameData.Instance.CurrentSimulation.PirateBills.Contains(character)) continue;
            if (character == GameData.Instance.PlayerCharacter) continue;
            
            if (!GameData.Instance.CurrentSimulation.MeetCharacters.Contains(character)) continue;
            if(!GameData.Instance.Tags.ContainsKey(character)) continue;
            if(GameData.Instance.Tags[character].Contains("OtherWitch")) continue;
            
            if(character.LivesOff) continue;
            if (GameData.Instance.Tags[character].Contains("Ghost") && !GameData.Instance.Tags[character].Contains("Rickett")) continue;

            // An instance created while the character was unmet is destroyed here and recreated
            // below with the met flag set.
            if (CharacterPrefabs.ContainsKey(character))
            {
                if (!CharacterPrefabs[character].Item4)
                {
                    Destroy(CharacterPrefabs[character].Item1);
                    CharacterPrefabs.Remove(character);
                }
            }

            if (!CharacterPrefabs.ContainsKey(character))
            {
                GameObject obj = Instantiate(VillagerPrefab, VillagerGridLeft);
                
                VillagerPortrait portrait = obj.GetComponentInChildren<VillagerPortrait>();
                portrait.Character = character;
                
                VillagerScore score = obj.GetComponentInChildren<VillagerScore>();
                CharacterPrefabs[character] = new Tuple<GameObject, VillagerPortrait, VillagerScore, bool>(obj, portrait, score, true);
            }

            // A character without a RelationsScore entry gets a score of zero, which shows no
            // bars.
            int _score = GameData.Instance.RelationsScore.ContainsKey(character)
                ? GameData.Instance.RelationsScore[character]
                : 0;
            
            CharacterPrefabs[character].Item3.ShowScore(_score);

            orderedCharacters.Add(character);
        }
        
        // Unmet characters pass the same filters with the MeetCharacters test reversed; their
        // score bars are set only when their instance is created.
        foreach (Character character in GameData.Instance.CurrentSimulation.Characters)
        {
            if (character.Type != AnimalType.HUMAN || character.IsBaby() || GameData.Instance.FollowGhostQuest.Ghost == character) continue;
            if (GameData.Instance.CurrentSimulation.LimboBills.Contains(character) ||
                GameData.Instance.CurrentSimulation.PirateBills.Contains(character)) continue;
            if (character == GameData.Instance.PlayerCharacter) continue;
            
            
            if (GameData.Instance.CurrentSimulation.MeetCharacters.Contains(character)) continue;
            if(!GameData.Instance.Tags.ContainsKey(character)) continue;
            if(GameData.Instance.Tags[character].Contains("OtherWitch")) continue;
            
            if(character.LivesOff) continue;
            if (GameData.Instance.Tags[character].Contains("Ghost") && !GameData.Instance.Tags[character].Contains("Rickett")) continue;

            if (!CharacterPrefabs.ContainsKey(character))
            {
                GameObject obj = Instantiate(VillagerPrefab, VillagerGridLeft);
                
                VillagerPortrait portrait = obj.GetComponentInChildren<VillagerPortrait>();
                portrait.Character = character;
                
                VillagerScore score = obj.GetComponentInChildren<VillagerScore>();
                CharacterPrefabs[character] = new Tuple<GameObject, VillagerPortrait, VillagerScore, bool>(obj, portrait, score, false);
                
                int _score = GameData.Instance.RelationsScore.ContainsKey(character)
                    ? GameData.Instance.RelationsScore[character]
                    : 0;
            
                CharacterPrefabs[character].Item3.ShowScore(_score);
            }

            orderedCharacters.Add(character);
        }

        for (int i = 0; i < orderedCharacters.Count; i++)
        {
            // Detaching every instance first and then reattaching in order makes sibling order
            // within each grid follow orderedCharacters.
            CharacterPrefabs[orderedCharacters[i]].Item1.transform.SetParent(null);
        }
        
        for (int i = 0; i < orderedCharacters.Count; i++)
        {
            // Indices go in groups of three: 0-2 go left, 3-5 right, 6-8 left, so each row of six
            // is split across the two grids.
            if (i % 6 < 3)
                CharacterPrefabs[orderedCharacters[i]].Item1.transform.SetParent(VillagerGridLeft);
            else
                CharacterPrefabs[orderedCharacters[i]].Item1.transform.SetParent(VillagerGridRight);
        }

        // Rounds up by subtracting one first: 13 portraits with PerRow 6 give 12 / 6 + 1 = 3 rows,
        // and an empty list gives -1 / 6 + 1 = 1 row, since C# integer division truncates toward
        // zero.
        int numRows = (orderedCharacters.Count - 1) / PerRow + 1;
        VillagerContainer.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, numRows * RowSize);
        VillagerGridLeft.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, numRows * RowSize);
        VillagerGridRight.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, numRows * RowSize);
        
        //Assigning gamepad selctor variables
        for (int i = 0; i < orderedCharacters.Count; i++)
        {
            // Navigation assumes six per row: up and down step by six, the top row's up goes to
            // the fourth tab button, and left and right step by one, running on from one row's end
            // into the next.
            CharacterPrefabs[orderedCharacters[i]].Item2.Selectable.navigation = new Navigation()
            {
                mode = Navigation.Mode.Explicit,
                selectOnUp = i < 6 ? Parent.TabButtons[3] : CharacterPrefabs[orderedCharacters[i-6]].Item2.Selectable,
                selectOnDown = i + 6 < orderedCharacters.Count ? CharacterPrefabs[orderedCharacters[i+6]].Item2.Selectable : null,
                selectOnRight = i + 1 < orderedCharacters.Count ? CharacterPrefabs[orderedCharacters[i+1]].Item2.Selectable : null,
                selectOnLeft = i > 0 ? CharacterPrefabs[orderedCharacters[i-1]].Item2.Selectable : null
            };

            _selectables[CharacterPrefabs[orderedCharacters[i]].Item2.Selectable.gameObject] =
                CharacterPrefabs[orderedCharacters[i]].Item2.Selectable;

            // Only met characters' portraits open the family tree when clicked.
            if (GameData.Instance.CurrentSimulation.MeetCharacters.Contains(orderedCharacters[i]))
            {
                if (CharacterPrefabs[orderedCharacters[i]].Item2 &&
                    CharacterPrefabs[orderedCharacters[i]].Item2.Button)
                {
                    // A local copy is captured so each closure keeps its own character and not the
                    // loop variable i.
                    Character character = orderedCharacters[i];
                    // The listener is added only once per button, so reused buttons open the tree
                    // a single time.
                    if (_listenedButtons.Add(CharacterPrefabs[orderedCharacters[i]].Item2.Button))
                    CharacterPrefabs[orderedCharacters[i]].Item2.Button.onClick.AddListener(() =>
                    {
                        GameData.Instance.OpenFamilyTreeOverlay(character);
                    });
                }
            }
        }
    }
}
