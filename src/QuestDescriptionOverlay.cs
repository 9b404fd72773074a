/*
 * Shows one offered board quest in an overlay and lets the player accept, reject or close it.
 * Initialize fills in the title, the formatted description, one line image per description line,
 * the requirement and reward item boxes, the requirement text rows, the time to complete and the
 * ghost or normal colours, then rebuilds gamepad navigation. Accept and reject act on the quest
 * stored by the last Initialize call, so Initialize must run with a non-null quest first. Update
 * lets the gamepad right stick scroll the description and keeps the selected element in view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SocialSimulator.Data;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Two sprite and colour variants for one image; Initialize applies the Ghost pair or the Normal
/// pair depending on the quest giver's tags.
/// </summary>
[System.Serializable]
public class QuestDescriptionTextureSwap
{
    public Image ToChange;
    public Sprite Normal, Ghost;
    public Color NormalColor, GhostColor;
}

/// <summary>
/// Text counterpart of the texture swap: only the colour changes.
/// </summary>
[System.Serializable]
public class QuestDescriptionTextSwap
{
    public TextMeshProUGUI ToChange;
    public Color Normal, Ghost;
}
public class QuestDescriptionOverlay : MonoBehaviour
{
    /// <summary>
    /// Cancel and Close both go to OnCancelClicked, so both close the overlay without accepting the
    /// quest.
    /// </summary>
    public Button CancelButton, AcceptButton, RejectButton;
    public Button CloseButton;
    public GameObject QuestDetails;
    public ScrollRect DescriptionScroll;
    public GameObject QuestContent;
    public TextMeshProUGUI QuestTitle, QuestDescription;
    public RectTransform QuestDescriptionBackground;
    public RectTransform QuestLinesContainer;
    public Image QuestLines;
    /// <summary>
    /// Extra height added under the description's preferred height when sizing the background and
    /// the line container.
    /// </summary>
    public float bottomQuestDescriptionPadding = 10f;
    /// <summary>
    /// Line images built for each rendered description line and recoloured by the ghost theme;
    /// replaced only when a non-empty description is shown, so an empty description leaves the
    /// previous call's lines in place.
    /// </summary>
    List<Image> _questLines = new List<Image>();

    public VillagerPortrait Portrait;
    /// <summary>
    /// Boxes are filled left to right by a shared counter; RequiredOr[k] is the separator shown
    /// after box k where an alternate requirement set begins.
    /// </summary>
    public TradeItemBox[] Required;
    public TMPro.TextMeshProUGUI[] RequiredOr;
    public GameObject ItemRequires;
    public Transform PutAfterRequirements;
    public GameObject QuestDescriptionScrollContent;
    public GameObject QuestRequiresText;
    /// <summary>
    /// Requirement description rows created by the last Initialize; destroyed and rebuilt on each
    /// call.
    /// </summary>
    private List<GameObject> _questRequiresTexts = new List<GameObject>();

    public TradeItemBox[] Reward;
    public TMPro.TextMeshProUGUI[] RewardOr;
    public TextMeshProUGUI CompleteTime;
    public QuestDescriptionTextureSwap[] Swaps;
    public QuestDescriptionTextSwap[] TextSwaps;

    public Color QuestLinesNormal, QuestLinesGhost;

    public SelectableMenu Menu;
    /// <summary>
    /// Set by Initialize and read by accept and reject.
    /// </summary>
    private BoardQuest _currentQuest;
    void Start()
    {
        CancelButton.onClick.AddListener(OnCancelClicked);
        AcceptButton.onClick.AddListener(OnAcceptClicked);
        RejectButton.onClick.AddListener(OnRejectClicked);
        CloseButton.onClick.AddListener(OnCancelClicked);
    }


    private GameObject _prev;
    private void Update()
    {
        // A vertical stick value beyond the small dead zone is sent as a synthetic scroll event,
        // so the description scrolls without a pointer.
        if (GameInputManager.GamepadActive && Math.Abs(GameInputManager.RightStick.y) > .01f)
        {
            DescriptionScroll.OnScroll(new PointerEventData(EventSystem.current) { scrollDelta = GameInputManager.RightStick });
        }

        if (GameInputManager.GamepadActive)
        {
            // Keeps the gamepad-selected element in view when it sits inside the description
            // scroll, when something is selected.
            if (EventSystem.current.currentSelectedGameObject != null && EventSystem.current.currentSelectedGameObject.transform.IsChildOf(DescriptionScroll.transform))
            {
                GameData.PutItemInContentInView(EventSystem.current.currentSelectedGameObject.GetComponent<RectTransform>(), DescriptionScroll.content, DescriptionScroll.viewport);
            }

            _prev = EventSystem.current.currentSelectedGameObject;
        }
    }

    private void OnEnable()
    {
        // Registered on every enable, so the menu is known to the menu manager each time the
        // overlay opens.
        MenuManager.RegisterMenu(Menu);
    }


    void OnCancelClicked()
    {
        GameData.Instance.CloseQuestDescriptionOverlay(false);
    }
    void OnAcceptClicked()
    {
        // The quest moves from the offered list into the active quests.
        GameData.Instance.PeopleQuests.Remove(_currentQuest);
        Quest.AddQuest(_currentQuest.Quest);
        if (!string.IsNullOrEmpty(_currentQuest.LocationGroup))
        {
            // One destination is picked at random from the location group; an empty result would
            // make Next(0) return 0 and options[0] throw. The new entity heads there with a
            // CollectItem value set to the item id of the first requirement and is tied to the
            // player character.
            var options = ScheduleSlot.FindLocationGroupDestinations(_currentQuest.LocationGroup);
            var loc = options[new System.Random().Next(options.Length)];
            var simulation = GameData.Instance.CurrentSimulation;
            var ent = new Entity(BaseEntity.BaseEntityById[8010L], 0L)
            {
                Destination = loc,
                EntityState = new EntityState(BaseEntity.BaseEntityById[8010L], new Dictionary<string, long> { { "CollectItem", _currentQuest.Quest.Requirements[0].Item.BaseItem.Id } }, null, GameData.Instance.PlayerCharacter),
                NeedsLocation = true,
            };
            simulation.AddEntity(ent);
        }

        // A zero length gives zero; otherwise the length is added to the time elapsed since the
        // initial time, e.g. length 172800, current 500000, initial 100000 gives 572800.
        _currentQuest.Quest.TimeUntilExpires = _currentQuest.QuestLength == 0L ? 0L : _currentQuest.QuestLength + GameData.Instance.CurrentSimulation.CurrentTime.CurrentTime - FarmTime.InitialTime.CurrentTime;
        SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);
        GameData.Instance.CloseQuestDescriptionOverlay(true);
        // After closing, the first open speech bubble, if there is one, refreshes its buttons.
        if (GameData.Instance._speechBubbles.Count > 0)
            GameData.Instance._speechBubbles.First().Value.UpdateButtons();
    }
    void OnRejectClicked()
    {
        // Rejecting drops the quest from the offered list without adding it to the active quests.
        GameData.Instance.PeopleQuests.Remove(_currentQuest);
        GameData.Instance.CloseQuestDescriptionOverlay(false);
        if (GameData.Instance._speechBubbles.Count > 0)
            GameData.Instance._speechBubbles.First().Value.UpdateButtons();
    }
    internal void Initialize(BoardQuest q)
    {
        _currentQuest = q;
        // A normalized position of 1 puts the scroll view at the top for each newly shown quest.
        DescriptionScroll.verticalNormalizedPosition = 1.0f;
        // With no quest the content is collapsed to zero height and hidden; the rest of the
        // overlay, including navigation, keeps its previous state.
        if (q == null)
        {
            QuestContent.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 0.0f);
            QuestContent.SetActive(false);
            return;
        }
        QuestContent.SetActive(true);
        QuestTitle.text = GameData.GetLocalizedQuestString(q.Quest.Title);
        // Each QuestTags entry fills one format placeholder: PLAYER_NAME takes the player's name,
        // CHARACTER_NAME the first character of the first requirement, and any other tag takes the
        // next Quest.Tags entry in order. E.g. tags [PLAYER_NAME, other, CHARACTER_NAME, other]
        // give {0} player, {1} Tags[0], {2} character, {3} Tags[1].
        string[] toFormat = new string[q.Quest.QuestTags.Count];
        int lastIndex = 0;

        for (int i = 0; i < toFormat.Length; i++)
        {
            if (q.Quest.QuestTags[i] == QuestTags.PLAYER_NAME)
                toFormat[i] = GameData.Instance.PlayerCharacter.FullName;
            else if (q.Quest.QuestTags[i] == QuestTags.CHARACTER_NAME)
                toFormat[i] = q.Quest.Requirements[0].Characters[0].FullName;
            else
            {
                var val = GameData.GetLocalizedQuestString(q.Quest.Tags[lastIndex]);
                toFormat[i] = val;
                lastIndex++;
            }
        }

        var description = GameData.GetLocalizedQuestString(q.Quest.Description);

        // string.Format throws if the localized description references a placeholder index beyond
        // the number of quest tags.
        QuestDescription.text = string.Format(description, toFormat);

        if (!string.IsNullOrEmpty(description))
        {
            // ADJUST FINAL SIZE DEPENDING ON TEXT
            float totalHeight = QuestDescription.preferredHeight + bottomQuestDescriptionPadding;

            QuestDescriptionBackground.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, totalHeight);

            // Forcing the rect and mesh update makes textInfo reflect the new text, so the line
            // count below matches what is drawn.
            QuestDescriptionBackground.ForceUpdateRectTransforms();
            QuestDescription.ForceMeshUpdate();

            QuestLinesContainer.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, totalHeight);

            // Children are collected first and then destroyed, so the transform is not changed
            // while it is being enumerated; immediate destruction removes them before the new
            // lines are added.
            var toDestroyList = new List<Transform>();
            foreach (Transform tr in QuestLinesContainer.transform)
                toDestroyList.Add(tr);
            for (int i = 0; i < toDestroyList.Count; i++)
                DestroyImmediate(toDestroyList[i].gameObject);

            TMP_TextInfo textInfo = QuestDescription.textInfo;

            _questLines = new();

            // Bounded by both the reported line count and the size of the line info array.
            for (int i = 0; i < textInfo.lineCount && i < textInfo.lineInfo.Length; i++)
            {
                var x = Instantiate(QuestLines, QuestLinesContainer);
                _questLines.Add(x);
            }
        }

        Portrait.Character = q.Quest.QuestGiver;
        int required = 0;
        int i2 = 0;
        // All separators start hidden and are shown again only where an alternate set begins.
        for (required = 0; required < RequiredOr.Length; required++)
        {
            RequiredOr[required].gameObject.SetActive(false);
        }

        // Stays true only when every alternate set has the same item at each item requirement's
        // index; then the alternates are not listed separately. E.g. requirement wood and
        // alternate wood keep it true, so only the main boxes appear.
        bool canUseOr = true;

        //do alternates have the same item, so it can be toggled with an or?
        if (q.Quest.AlternateRequirements != null)
        {
            for (required = 0; required < q.Quest.Requirements.Count && required < Required.Length; required++)
            {
                if (q.Quest.Requirements[required].Type == QuestRequirementType.ITEM)
                {
                    StaticItem item = q.Quest.Requirements[required].Item;

                    for (int j = 0; j < q.Quest.AlternateRequirements.Count; j++)
                    {
                        var alternate = q.Quest.AlternateRequirements[j].Requirements;
                        if (q.Quest.Requirements[required].Type == QuestRequirementType.ITEM)
                        {
                            if (!item.Equals(alternate[required].Item))
                                canUseOr = false;
                        }
                        else
                            canUseOr = false;
                    }
                }
            }
        }

        // Only ITEM requirements get boxes; other types appear as text rows further down.
        // Requirements past the number of boxes are not shown.
        for (required = 0; required < q.Quest.Requirements.Count && required < Required.Length; required++)
        {
            if (q.Quest.Requirements[required].Type == QuestRequirementType.ITEM)
            {
                Required[i2].gameObject.SetActive(true);
                Required[i2].StaticItem = new StaticItem(q.Quest.Requirements[required].Item != null ? q.Quest.Requirements[required].Item.BaseItem : null, null);
                // An inactive quest shows a disabled box with only the target amount; an active
                // one shows have/need, e.g. 3 of 5 gives "3/5", and an unlimited requirement with
                // 7 collected gives "7/???".
                if (q.Quest.Status != QuestStatus.ACTIVE)
                {
                    Required[i2].SetEnabled(false);
                    Required[i2].QuantityText.text = q.Quest.Requirements[required].Unlimited ? "???" : q.Quest.Requirements[required].Amount.ToString();
                }
                else
                {
                    int mine = q.Quest.Requirements[required].Unlimited ? q.Quest.Requirements[required].CurrentAmount : q.Quest.CheckItemRequirement(q.Quest.Requirements[required]);
                    string amount = q.Quest.Requirements[required].Unlimited ? "???" : q.Quest.Requirements[required].Amount.ToString();
                    Required[i2].QuantityText.text = string.Format("{0}/{1}", mine, amount);
                }
                Required[i2].ThisButton.interactable = true;

                Required[i2].Update();
                i2++;
            }
        }
        // Alternate sets continue in the next free boxes, with the separator after the last filled
        // box marking the start of each set.
        if (q.Quest.AlternateRequirements != null && !canUseOr)
        {

            for (int i = 0; i < q.Quest.AlternateRequirements.Count && i2 < Required.Length; i++)
            {
                var alternate = q.Quest.AlternateRequirements[i].Requirements;
                //add or between previous and next

                if (i2 > 0)
                {
                    RequiredOr[i2 - 1].gameObject.SetActive(true);
                }
                for (int r = 0; r < alternate.Count && i2 < Required.Length; r++)
                {
                    if (alternate[r].Type == QuestRequirementType.ITEM)
                    {
                        // Alternates stop once every box is filled.
                        Required[i2].gameObject.SetActive(true);
                        Required[i2].StaticItem = new StaticItem(alternate[r].Item != null ? alternate[r].Item.BaseItem : null, null);
                        if (q.Quest.Status != QuestStatus.ACTIVE)
                        {
                            Required[i2].SetEnabled(false);
                            Required[i2].QuantityText.text = alternate[r].Unlimited ? "???" : alternate[r].Amount.ToString();
                        }
                        else
                        {
                            int mine = alternate[r].Unlimited ? alternate[r].CurrentAmount : q.Quest.CheckItemRequirement(alternate[r]);
                            string amount = alternate[r].Unlimited ? "???" : alternate[r].Amount.ToString();
                            Required[i2].QuantityText.text = string.Format("{0}/{1}", mine, amount);
                        }

                        Required[i2].ThisButton.interactable = true;

                        Required[i2].Update();
                        i2++;
                    }
                }
            }
        }
            // The item requirements header is shown only if at least one box was filled.
            if (i2 == 0)
            {
                ItemRequires.SetActive(false);
            }
            else
            {
                ItemRequires.SetActive(true);
            }

            // Remaining boxes are hidden and cleared so nothing from a previous quest shows.
            for (; i2 < Required.Length; i2++)
            {
                Required[i2].gameObject.SetActive(false);
                Required[i2].StaticItem = null;
                Required[i2].QuantityText.text = string.Empty;
                Required[i2].ThisButton.interactable =  true;
            }

        // Previous rows are destroyed and the list replaced before new rows are added.
        for (required = 0; required < _questRequiresTexts.Count; required++)
            UnityEngine.Object.Destroy(_questRequiresTexts[required]);
        _questRequiresTexts = new List<GameObject>();

        // A row is added only when both the raw and localized descriptions have content.
        // Relationship and turn-in rows format {0} as the amount and {1} as the first character's
        // name; others use {1} for the current amount, e.g. "{1}/{0}" with amount 5 and current 2
        // gives "2/5".
        for (required = 0; required < q.Quest.Requirements.Count; required++)
        {
            if (!string.IsNullOrWhiteSpace(q.Quest.Requirements[required].Description))
            {
                if (q.Quest.Requirements[required].Type == QuestRequirementType.RELATIONSHIP ||
                    q.Quest.Requirements[required].Type == QuestRequirementType.TURN_IN)
                {
                    var txt = GameData.GetLocalizedQuestString(q.Quest.Requirements[required].Description);
                    if (!string.IsNullOrWhiteSpace(txt))
                    {
                        var text = Instantiate(QuestRequiresText, QuestDescriptionScrollContent.transform);
                        text.GetComponentInChildren<TMPro.TextMeshProUGUI>().text = string.Format(txt, q.Quest.Requirements[required].Amount, q.Quest.Requirements[required].Characters[0].FullName);
                        _questRequiresTexts.Add(text);
                    }
                }
                else
                {
                    var txt = GameData.GetLocalizedQuestString(q.Quest.Requirements[required].Description);
                    if (!string.IsNullOrWhiteSpace(txt))
                    {
                        var text = Instantiate(QuestRequiresText, QuestDescriptionScrollContent.transform);
                        text.GetComponentInChildren<TMPro.TextMeshProUGUI>().text = string.Format(txt, q.Quest.Requirements[required].Amount, q.Quest.Requirements[required].CurrentAmount);
                        _questRequiresTexts.Add(text);
                    }
                }
            }
        }

        // Moved to the end so it stays below the newly added requirement rows.
        PutAfterRequirements.SetAsLastSibling();

        for (int i = 0; i < RewardOr.Length; i++)
        {
            RewardOr[i].gameObject.SetActive(false);
        }


        required = 0;
        i2 = 0;

        // Hidden rewards show a single box holding the item with id 4, without quantity or hover
        // info; this needs at least one reward box. The other boxes are hidden.
        if (q.Quest.HideRewards)
        {
            Reward[i2].gameObject.SetActive(true);
            Reward[i2].StaticItem = new StaticItem(SocialSimulator.Data.BaseItem.AllItemsById[4L], null);
            Reward[i2].QuantityText.text = string.Empty;
            Reward[i2].HoverInfo = false;
            Reward[i2].Update();
            i2++;
            for (; i2 < Reward.Length; i2++)
            {
                Reward[i2].gameObject.SetActive(false);
                Reward[i2].StaticItem = null;
                Reward[i2].QuantityText.text = string.Empty;
                Reward[i2].SetEnabled(false);
            }

        }
        else
        {
            // Only ITEM rewards fill boxes, in order, disabled and with hover info on; rewards
            // past the box count are not shown.
            for (required = 0; required < q.Quest.Rewards.Count && required < Reward.Length; required++)
            {
                if (q.Quest.Rewards[required].Type == QuestRewardType.ITEM)
                {
                    Reward[i2].HoverInfo = true;
                    Reward[i2].gameObject.SetActive(true);
                    Reward[i2].StaticItem = new StaticItem(q.Quest.Rewards[required].Item != null ? q.Quest.Rewards[required].Item.BaseItem : null, null);
                    Reward[i2].QuantityText.text = q.Quest.Rewards[required].Amount.ToString();
                    Reward[i2].SetEnabled(false);

                    Reward[i2].Update();
                    i2++;
                }
            }
            for (; i2 < Reward.Length; i2++)
            {
                Reward[i2].gameObject.SetActive(false);
                Reward[i2].StaticItem = null;
                Reward[i2].QuantityText.text = string.Empty;
                Reward[i2].SetEnabled(false);
            }
        }

        // The length is turned into whole days by integer division, e.g. 259200 gives 3 and 129600
        // gives 1 with pluralizing suppressed. A length of zero or less hides the time row.
        if (q.QuestLength > 0L)
        {
            CompleteTime.text = string.Format(new GameData.DialogFormat() { SupressPluralize = q.QuestLength / 24L / 3600L == 1L },
                GameData.GetLocalizedUIString("Quest - Time to Complete"),
                q.QuestLength / 24L / 3600L,
                GameData.GetLocalizedCommonToken("Day"));

            CompleteTime.transform.parent.gameObject.SetActive(true);
        }
        else
        {
            CompleteTime.transform.parent.gameObject.SetActive(false);
        }

        if (_currentQuest.CannotReject)
        {
            RejectButton.interactable = false;
        }
        else
        {
            RejectButton.interactable = true;
        }

        // The theme is set both ways on every call because the same overlay is reused for quests
        // with different givers.
        if ((q.Quest.QuestGiver != null && GameData.Instance.Tags.ContainsKey(q.Quest.QuestGiver) && GameData.Instance.Tags[q.Quest.QuestGiver].Contains("Ghost")))
        {
            foreach (var swap in Swaps)
            {
                swap.ToChange.sprite = swap.Ghost;
                swap.ToChange.color = swap.GhostColor;
            }
            foreach (var swap in TextSwaps)
            {
                swap.ToChange.color = swap.Ghost;
            }
            foreach (var line in _questLines)
            {
                line.color = QuestLinesGhost;
            }
        }
        else
        {
            foreach (var swap in Swaps)
            {
                swap.ToChange.sprite = swap.Normal;
                swap.ToChange.color = swap.NormalColor;
            }
            foreach (var swap in TextSwaps)
            {
                swap.ToChange.color = swap.Normal;
            }
            foreach (var line in _questLines)
            {
                line.color = QuestLinesNormal;
            }
        }

        // Rebuilt last because navigation reads whether the first reward box is active.
        UpdateNavigation();
    }

    /// <summary>
    /// Clears the menu and adds Accept, Reject, every reward box and every required box, inactive
    /// ones included, with explicit links: Accept and Reject point to each other and up to the
    /// first reward box if it is active, otherwise to the first required box. Reward and required
    /// rows link left and right within their row; rewards go up to Required[0] and down to Accept,
    /// and required boxes go down to Reward[0] or Accept. Both box arrays need at least one
    /// element.
    /// </summary>
    void UpdateNavigation()
    {
        Menu.Clear();
        Menu.Add(AcceptButton);
        Menu.Add(RejectButton);
        AcceptButton.navigation =
            new Navigation()
            {
                mode = Navigation.Mode.Explicit,
                selectOnLeft = null,
                selectOnRight = RejectButton,
                selectOnUp = (Reward[0].gameObject.activeInHierarchy ? Reward[0].ThisButton : Required[0].ThisButton),
                selectOnDown = null,
            };
        RejectButton.navigation =
            new Navigation()
            {
                mode = Navigation.Mode.Explicit,
                selectOnLeft = AcceptButton,
                selectOnRight = null,
                selectOnUp = (Reward[0].gameObject.activeInHierarchy ? Reward[0].ThisButton : Required[0].ThisButton),
                selectOnDown = null,
            };
        for (int i = 0; i < Reward.Length; i++)
        {
            Menu.Add(Reward[i].ThisButton);
            Reward[i].ThisButton.navigation =
                new Navigation()
                {
                    mode = Navigation.Mode.Explicit,
                    selectOnLeft = (i == 0 ? null : Reward[i - 1].ThisButton),
                    selectOnRight = (i + 1 < Reward.Length ? Reward[i + 1].ThisButton : null),
                    selectOnUp = Required[0].ThisButton,
                    selectOnDown = AcceptButton,
                };
        }
        for (int i = 0; i < Required.Length; i++)
        {
            Menu.Add(Required[i].ThisButton);
            Required[i].ThisButton.navigation =
                new Navigation()
                {
                    mode = Navigation.Mode.Explicit,
                    selectOnLeft = (i == 0 ? null : Required[i - 1].ThisButton),
                    selectOnRight = (i + 1 < Required.Length ? Required[i + 1].ThisButton : null),
                    selectOnUp = null,
                    selectOnDown = (Reward[0].gameObject.activeInHierarchy ? Reward[0].ThisButton : AcceptButton),
                };
        }
    }
}
