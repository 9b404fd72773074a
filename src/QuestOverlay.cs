/*
 * Drives a quest log panel with two tabs: one lists active quests and quests awaiting reward
 * pickup, the other lists completed and failed quests. UpdateQuests rebuilds the list buttons from
 * GameData.Instance.Quests, ShowQuestDetails fills the detail pane (description, required items,
 * rewards, turn-in button), and UpdateNavigation then rewires explicit controller navigation based
 * on which detail widgets ended up active. All three share _currentQuest and the buttons array, so
 * navigation must be rebuilt after details change. OnClick and OnMailButtonClick change quest and
 * inventory state and then refresh the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SocialSimulator.Data;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Button = UnityEngine.UI.Button;

public class QuestOverlay : MonoBehaviour
{
    public TabbedMenu Parent;
    
    /// <summary>
    /// False shows the ACTIVE/REWARDS tab and true shows the COMPLETED/FAILED tab; UpdateQuests
    /// reads it to filter quests and UpdateNavigation reads it to pick the tab above the first list
    /// button.
    /// </summary>
    public bool SecondTab;

    public Button ActiveTab;
    public Button CompletedTab;

    public Transform QuestList;
    public GameObject QuestListPrefab;
    public TextMeshProUGUI QuestTitle;
    public TextMeshProUGUI QuestDescription;
    public RectTransform QuestDescriptionBackground;
    public RectTransform QuestLinesContainer;
    public GameObject QuestLines;
    /// <summary>
    /// Slots are filled in order with item-type requirements only, so slot numbers do not match
    /// positions in the quest's requirement list.
    /// </summary>
    public TradeItemBox[] Required;
    /// <summary>
    /// RequiredOr[k] is the separator shown after Required[k] when an alternate requirement group
    /// starts at slot k+1.
    /// </summary>
    public TextMeshProUGUI[] RequiredOr;
    public VillagerPortrait Portrait;
    public GameObject QuestContent;
    /// <summary>
    /// Like Required, these slots hold only item-type rewards in order; OnClick relies on slot k
    /// meaning the k-th item reward of the chosen reward list.
    /// </summary>
    public TradeItemBox[] Reward;
    public TextMeshProUGUI[] RewardOr;
    /// <summary>
    /// Extra height added below the description text's preferred height when sizing the background
    /// and the ruled-lines container.
    /// </summary>
    public float bottomQuestDescriptionPadding = 10f;
    public ScrollRect QuestsScroll;
    public ScrollRect DescriptionScroll;
    public GameObject QuestDescriptionScrollContent;
    public GameObject QuestRequiresText;
    public GameObject ItemRequires;
    public Transform PutAfterRequirements;

    public ColorBlock ActiveButton;
    public ColorBlock InactiveButton;
    public ColorBlock[] ItemButtons;

    public Color FailedColor = Color.red;
    public Color CancelledColor = Color.gray;
    public Color SuccessColor = Color.green;
    public Color TimeColor = Color.yellow;

    public Button MailQuestButton;

    /// <summary>
    /// Rebuilt by every UpdateQuests call; its order matches the order of the instantiated list
    /// entries and is used for vertical navigation.
    /// </summary>
    private QuestButton[] buttons = Array.Empty<QuestButton>();
    private Quest _currentQuest;
    /// <summary>
    /// Requirement description texts created by the last ShowQuestDetails call, kept so the next
    /// call can destroy them before adding new ones.
    /// </summary>
    private List<GameObject> _questRequiresTexts = new List<GameObject>();

    /// <summary>
    /// Selected object from the previous frame while a gamepad is active, used so the quest list is
    /// only scrolled when the selection changes.
    /// </summary>
    private GameObject _prev;

    /// <summary>
    /// In Unity, OnEnable runs before Start on first activation, so the first list build happens
    /// before these listeners are attached.
    /// </summary>
    void Start()
    {
        ActiveTab.onClick.AddListener(OnActiveTabClicked);
        CompletedTab.onClick.AddListener(OnCompletedTabClicked);
        UpdateButtons();
        for (int j = 0; j < Reward.Length; j++)
        {
            // Copies the loop variable so each listener keeps its own slot number instead of
            // sharing the final value of j.
            int rId = j;
            Reward[j].ThisButton.onClick.AddListener(() => OnClick(rId));
        }

        MailQuestButton.onClick.AddListener(() => OnMailButtonClick());
    }
    
    /// <summary>
    /// Every time the panel opens it returns to the first tab and shows the first quest in the
    /// list.
    /// </summary>
    void OnEnable()
    {
        SecondTab = false;
        UpdateButtons();
        UpdateQuests(true);
    }

    /// <summary>
    /// Turns in the current quest only if it still checks as complete, then rebuilds the list.
    /// </summary>
    private void OnMailButtonClick()
    {
        GameInputManager.Instance.ClearInteract();
        SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);
        if (_currentQuest.CheckQuestComplete())
        {
            _currentQuest.TurnInQuest();
        }

        // Moves selection to the element above the current quest button before the rebuild, so
        // UpdateQuests can restore selection onto an entry that still exists.
        GetCurrentButton().navigation.selectOnUp.Select();
        UpdateButtons();
        UpdateQuests(true);
    }
    
    /// <summary>
    /// Collects the item reward shown in slot rewardIndex. Only item rewards count toward the slot
    /// number; for rewards [ITEM, XP, ITEM] and rewardIndex 1, i=0 advances index to 1, i=1 is
    /// skipped, and i=2 matches and is collected.
    /// </summary>
    private void OnClick(int rewardIndex)
    {
        if (_currentQuest.Status != QuestStatus.REWARDS) return;
        int index = 0;
        List<QuestReward> rewards = _currentQuest.Rewards;
        // RequirementSatisfied above zero picks AlternateRewards[RequirementSatisfied - 1] when
        // that entry exists; this must match the reward list chosen in ShowQuestDetails or slots
        // and rewards would not line up.
        var altIndex = _currentQuest.RequirementSatisfied - 1;
        if (_currentQuest.RequirementSatisfied > 0 && _currentQuest.AlternateRewards.Length > altIndex)
            rewards = _currentQuest.AlternateRewards[altIndex];
        for (int i = 0; i < rewards.Count && i < Reward.Length; i++) {
            if (rewards[i].Type != QuestRewardType.ITEM)
                continue;
            // Already collected rewards still advance index, so later slots keep their numbering.
            if (index != rewardIndex || _currentQuest.RewardCollected[i])
            {
                index++;
                continue;
            }
            
            SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.ITEM_DROP);
            // RewardCollected is indexed by position in the full reward list, including non-item
            // entries.
            _currentQuest.RewardCollected[i] = true;
            if (rewards[i].Item != null) {
                var inventory = GameData.Instance.PlayerCharacter.Inventory;
                if (inventory.ContainsKey(rewards[i].Item)) 
                    inventory[rewards[i].Item] += rewards[i].Amount;
                else 
                    inventory[rewards[i].Item] = rewards[i].Amount;
                GameData.Instance.UpdatePlayerInventory();
            }

            // After a pickup, recomputes which slots stay clickable, because adding items may
            // leave no room for other rewards.
            var rewardSlot = 0;
            for (int j = 0; j < rewards.Count && j < Reward.Length; j++)
            {
                if (rewards[j].Type != QuestRewardType.ITEM)
                    continue;
                if (_currentQuest.Status == QuestStatus.REWARDS)
                {
                    Reward[rewardSlot].SetEnabled(
                        !_currentQuest.RewardCollected[j] &&
                        GameData.Instance.CanAddAll(new List<Tuple<StaticItem, int>>()
                        {
                            new(Reward[rewardSlot].StaticItem, rewards[j].Amount)
                        }));
                }
                Reward[rewardSlot].Update();
                rewardSlot++;
            }

            // The quest is finished once every item reward has been collected; non-item rewards
            // are ignored in this check.
            bool complete = true;
            for (int l = 0; l < _currentQuest.RewardCollected.Count && l < rewards.Count; l++) {
                if (!_currentQuest.RewardCollected[l] && rewards[l].Type == QuestRewardType.ITEM) {
                    complete = false;
                }
            }

            if (complete) {
                _currentQuest.Status = QuestStatus.COMPLETED;
                // Passing false rebuilds the list without replacing the detail pane, so the
                // collected quest stays shown.
                UpdateQuests(false);
            }

            // Advancing index after the match keeps any later reward from matching the same slot
            // number.
            index++;
        }
    }

    /// <summary>
    /// Maps each registered GameObject to its Selectable so the same set can be removed from
    /// Parent.Menu later; keying by GameObject means re-adding an object just overwrites its entry.
    /// </summary>
    private readonly Dictionary<GameObject, Selectable> _selectables = new();
    /// <summary>
    /// Rebuilds explicit navigation for tabs, list buttons, required slots, reward slots and the
    /// mail button. It reads activeInHierarchy of MailQuestButton and Required[0], so it must run
    /// after ShowQuestDetails has set them.
    /// </summary>
    private void UpdateNavigation()
    {
        foreach (var pair in _selectables)
            Parent.Menu.Remove(pair.Value);
        _selectables.Clear();
        // With no list entries, moving down from the tabs leads nowhere.
        var first = buttons.Length > 0 ? buttons[0].Button : null;
        ActiveTab.navigation = new Navigation()
        {
            mode = Navigation.Mode.Explicit,
            selectOnDown = first,
            selectOnRight = CompletedTab,
            selectOnUp = Parent.TabButtons[2],
        };
        CompletedTab.navigation = new Navigation()
        {
            mode = Navigation.Mode.Explicit,
            selectOnDown = first,
            selectOnLeft = ActiveTab,
            selectOnUp = Parent.TabButtons[2],
        };
        _selectables[ActiveTab.gameObject] = ActiveTab;
        _selectables[CompletedTab.gameObject] = CompletedTab;
        _selectables[MailQuestButton.gameObject] = MailQuestButton;
        // Each list button points up to the one before it; the first points up to whichever tab is
        // currently shown.
        var tab = SecondTab ? CompletedTab : ActiveTab;
        for (int i = 0; i < buttons.Length; i++)
        {
            _selectables[buttons[i].Button.gameObject] = buttons[i].Button;
            buttons[i].Button.navigation = new Navigation()
            {
                mode = Navigation.Mode.Explicit,
                selectOnUp = tab,
                selectOnDown = i + 1 < buttons.Length ? buttons[i + 1].Button : null,
                selectOnRight = MailQuestButton.gameObject.activeInHierarchy
                    ? MailQuestButton
                        : Required[0].gameObject.activeInHierarchy
                        ? Required[0].ThisButton
                        : Reward[0].ThisButton
            };
            tab = buttons[i].Button;
        }

        // Moving left from the first required or reward slot returns to the list button of the
        // quest being shown, or to nothing if that quest is not in the list.
        var currentButton = GetCurrentButton();
        for (int i = 0; i < Required.Length; i++)
        {
            _selectables[Required[i].gameObject] = Required[i].ThisButton;
            Required[i].ThisButton.navigation = new Navigation()
            {
                mode = Navigation.Mode.Explicit,
                selectOnLeft = i == 0 ? currentButton : Required[i - 1].ThisButton,
                selectOnRight = i + 1 < Required.Length ? Required[i + 1].ThisButton : null,
                selectOnUp = MailQuestButton.gameObject.activeInHierarchy ? MailQuestButton : Parent.TabButtons[2],
                selectOnDown = Reward[0].ThisButton
            };
        }

        for (int i = 0; i < Reward.Length; i++)
        {
            _selectables[Reward[i].gameObject] = Reward[i].ThisButton;
            Reward[i].ThisButton.navigation = new Navigation()
            {
                mode = Navigation.Mode.Explicit,
                selectOnLeft = i == 0 ? currentButton : Reward[i - 1].ThisButton,
                selectOnRight = i + 1 < Reward.Length ? Reward[i + 1].ThisButton : null,
                selectOnUp =
                    Required[0].gameObject.activeInHierarchy ? Required[0].ThisButton :
                    MailQuestButton.gameObject.activeInHierarchy ? MailQuestButton : Parent.TabButtons[2],
                selectOnDown = null
            };
        }
        MailQuestButton.navigation = new Navigation()
        {
            mode = Navigation.Mode.Explicit,
            selectOnUp = Parent.TabButtons[2],
            selectOnLeft = GetCurrentButton(),
            selectOnDown = Required[0].gameObject.activeInHierarchy ? Required[0].ThisButton : Reward[0].ThisButton
        };
        // Registers every collected selectable with the parent menu only after all navigation has
        // been assigned.
        foreach (var pair in _selectables)
            Parent.Menu.Add(pair.Value);
        Parent.SetDownSelectable(ActiveTab);
    }

    private void OnDisable()
    {
        // Leaves _selectables filled; the next UpdateNavigation removes these entries again and
        // clears the dictionary.
        foreach (var pair in _selectables)
            Parent.Menu.Remove(pair.Value);
    }

    /// <summary>
    /// Chooses one status label by priority: success, cancelled, failed, unread, then time left; if
    /// none applies the text is cleared and the backplate hidden.
    /// </summary>
    private void UpdateQuestButton(QuestButton button)
    {
        var q = button.Quest;
        button.Backplate.SetActive(true);
        if (q.Status == QuestStatus.REWARDS || q.Status == QuestStatus.COMPLETED)
        {
            button.QuestStatus.color = SuccessColor;
            button.QuestStatus.text = GameData.GetLocalizedUIString("Quest Overlay - Success");
        }
        else if (q.Status == QuestStatus.CANCELLED)
        {
            button.QuestStatus.color = CancelledColor;
            button.QuestStatus.text = GameData.GetLocalizedUIString("Quest Overlay - Cancelled");
        }
        else if (q.Status == QuestStatus.FAILED)
        {
            button.QuestStatus.color = FailedColor;
            button.QuestStatus.text = GameData.GetLocalizedUIString("Quest Overlay - Failed");
        }
        else if (!q.Read)
        {
            button.QuestStatus.color = SuccessColor;
            button.QuestStatus.text = GameData.GetLocalizedUIString("Mail - Unread Tab");
        }
        else if (q.TimeUntilExpires != 0)
        {
            button.QuestStatus.color = TimeColor;
            // Seconds remaining until the quest expires, measured against the simulation's current
            // time.
            var seconds = FarmTime.InitialTime.CurrentTime - GameData.Instance.CurrentSimulation.CurrentTime.CurrentTime + q.TimeUntilExpires;
            
            var days = seconds / 86400L;
            // Rounds the day count up when more than half a day is left. For 140000 seconds:
            // days=1, remainder 53600 > 43200, so 2 days is shown; for 129600, remainder 43200 is
            // not greater, so 1 day is shown.
            var up = seconds % 86400L > 43200L;
            // Under one day left the label switches to FailedColor and counts hours; 7200 seconds
            // gives 2 hours.
            if (days < 1) {
                button.QuestStatus.color = FailedColor;
                var hours = seconds / 3600L;
                if (hours < 1) {
                    button.QuestStatus.text =
                        string.Format(GameData.GetLocalizedUIString("Quest Overlay - Less Than One Hour"), hours);
                } else {
                    string fmt = GameData.GetLocalizedUIString("Sleep Overlay - Time");
                    var dialog = new GameData.DialogFormat
                    {
                        SupressPluralize = hours == 1
                    };
                    button.QuestStatus.text = string.Format(dialog, fmt, hours,
                        GameData.GetLocalizedCommonToken("Hour"));
                }
            }
            else
            {
                string fmt = GameData.GetLocalizedUIString("Sleep Overlay - Time");
                var dialog = new GameData.DialogFormat
                {
                    SupressPluralize = days + (up ? 1 : 0) == 1
                };
                button.QuestStatus.text = string.Format(dialog, fmt, days + (up ? 1 : 0),
                    GameData.GetLocalizedCommonToken("Day"));
            }
        }
        else
        {
            button.QuestStatus.text = string.Empty;
            button.Backplate.SetActive(false);
        }
    }

    /// <summary>
    /// Destroys and recreates all list entries for the current tab. changeQuest true shows the
    /// first listed quest in the detail pane; false keeps the current one.
    /// </summary>
    private void UpdateQuests(bool changeQuest = true) {
        var destroys = new List<GameObject>();
        foreach (Transform child in QuestList)
        {
            destroys.Add(child.gameObject);
        }
        // Destroy is deferred until the end of the frame in Unity, so the old entries can still be
        // matched against the selection below.
        destroys.ForEach(gO => Destroy(gO));

        // Remembers which quest's list entry was selected so the same quest can be reselected
        // after the rebuild.
        var current = EventSystem.current.currentSelectedGameObject != null && EventSystem.current.currentSelectedGameObject.transform.IsChildOf(QuestList)
            ? buttons.FirstOrDefault((button =>
                EventSystem.current.currentSelectedGameObject.transform.IsChildOf(button.transform)))
            : null;
        var q = current != null ? current.Quest : null;
                
        Quest firstQuest = null;
        float height = 0f;
        int pos = 0;
        var done = new List<QuestButton>();
        foreach (var quest in GameData.Instance.Quests) {
            // CANCELLED quests match neither tab's condition and never appear in the list.
            if ((quest.Status == QuestStatus.ACTIVE || quest.Status == QuestStatus.REWARDS) && !SecondTab ||
                (quest.Status == QuestStatus.COMPLETED || quest.Status == QuestStatus.FAILED) && SecondTab)
            {
                pos++;
                var instantiate = Instantiate(QuestListPrefab, QuestList);
                // Clicking an entry shows its details and then rewires navigation, since the
                // detail widgets that are active may change.
                instantiate.GetComponent<Button>().onClick.AddListener(() =>
                {
                    ShowQuestDetails(quest);
                    UpdateNavigation();
                });
                var qButton = instantiate.GetComponentInChildren<QuestButton>();
                qButton.QuestTitle.text = GameData.GetLocalizedQuestString(quest.Title);
                // Row height is taken from the first instantiated entry and assumed for all rows.
                if (height == 0f)
                    height = ((RectTransform)instantiate.transform).rect.height;
                if (firstQuest == null)
                    firstQuest = quest;
                qButton.Quest = quest;
                UpdateQuestButton(qButton);
                done.Add(qButton);
            }
        }
        buttons = done.ToArray();

        ((RectTransform)QuestList.transform).SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 40 + (10 + height) * pos);
        QuestsScroll.verticalNormalizedPosition = 1f;
        if (changeQuest)
            ShowQuestDetails(firstQuest);
        
        UpdateNavigation();
        // If the previously selected quest is no longer on this tab, nothing is reselected.
        if (q != null)
        {
            for (int i = 0; i < buttons.Length; i++)
            {
                if (buttons[i].Quest == q)
                {
                    buttons[i].Button.Select();
                    break;
                }
            }
        }
    }

    void OnCompletedTabClicked()
    {
        SecondTab = true;
        UpdateButtons();
        UpdateQuests();
        SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.TAB);
    }

    void OnActiveTabClicked()
    {
        SecondTab = false;
        UpdateButtons();
        UpdateQuests();
        SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.TAB);
    }
    
    /// <summary>
    /// Fills the detail pane for q and sets it as _currentQuest; null hides the pane. The mail
    /// button is hidden first and only shown again at the end when the turn-in checks pass.
    /// </summary>
    void ShowQuestDetails(Quest q)
    {
        _currentQuest = q;
        DescriptionScroll.verticalNormalizedPosition = 1f;
        MailQuestButton.gameObject.SetActive(false);
        if (q == null)
        {
            QuestContent.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 0);
            QuestContent.SetActive(false);
            foreach (QuestButton button in buttons) {
                if (button.Quest == q) {
                    button.Button.colors = button.ColorsActive;
                } else {
                    button.Button.colors = button.ColorsNormal;
                }
            }
            return;
        }
        
        QuestContent.SetActive(true);
        QuestTitle.text = GameData.GetLocalizedQuestString(q.Title);
        
        // Opening a quest marks it read and refreshes its list entry so the unread label goes
        // away.
        if (!q.Read)
        {
            q.Read = true;
            for (var i = 0; i < buttons.Length; i++)
            {
                if (buttons[i].Quest != q) continue;
                UpdateQuestButton(buttons[i]);
            }
        }
        
        // Builds the format arguments for the description, one per QuestTags entry. Name tags are
        // filled directly and every other tag takes the next q.Tags entry in order: for
        // [PLAYER_NAME, other, other] the arguments are player name, Tags[0], Tags[1].
        var tags = new string[q.QuestTags.Count];
        var j = 0;
        for (var i = 0; i < tags.Length; i++)
        {
            switch (q.QuestTags[i])
            {
                case QuestTags.PLAYER_NAME:
                    tags[i] = GameData.Instance.PlayerCharacter.FullName;
                    break;
                case QuestTags.CHARACTER_NAME:
                    tags[i] = q.Requirements[0].Characters[0].FullName;
                    break;
                default:
                    var tag = GameData.GetLocalizedQuestString(q.Tags[j]);
                    tags[i] = tag;
                    j++;
                    break;
            }
        }
        var desc = GameData.GetLocalizedQuestString(q.Description);
        QuestDescription.text = string.Format(desc, tags);
        // The background and ruled lines are only resized when the localized description is
        // non-empty.
        if (!string.IsNullOrEmpty(desc))
        {
            float height = QuestDescription.preferredHeight + bottomQuestDescriptionPadding;
            QuestDescriptionBackground.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);
            QuestDescriptionBackground.ForceUpdateRectTransforms();
            // Forces a mesh rebuild so textInfo.lineCount reflects the new text before lines are
            // counted.
            QuestDescription.ForceMeshUpdate();
            QuestLinesContainer.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);
            var destroy = new List<Transform>();
            foreach (Transform child in QuestLinesContainer.transform)
                destroy.Add(child);
            for (int i = 0; i < destroy.Count; i++)
                DestroyImmediate(destroy[i].gameObject);
            var info = QuestDescription.textInfo;
            // One QuestLines instance per rendered line of the description.
            for (int i = 0; i < info.lineCount && i < info.lineInfo.Length; i++)
            {
                Instantiate(QuestLines, QuestLinesContainer);
            }
        }
        
        // The portrait section is hidden when the player is the quest giver.
        if (q.QuestGiver == GameData.Instance.PlayerCharacter)
        {
            PutAfterRequirements.gameObject.SetActive(false);
        }
        else
        {
            PutAfterRequirements.gameObject.SetActive(true);
            Portrait.Character = q.QuestGiver;
        }

        j = 0;
        int index = 0;
        // Stays true when every alternate group has the same item as the primary requirement at
        // each item position; the alternate slots below are only listed when this is false.
        bool diffAlternates = true;
        if (q.AlternateRequirements != null)
        {
            index = 0;
            for (; index < q.Requirements.Count && index < Required.Length; index++)
            {
                if (q.Requirements[index].Type == QuestRequirementType.ITEM)
                {
                    StaticItem item = q.Requirements[index].Item;
                    for (int k = 0; k < q.AlternateRequirements.Count; k++)
                    {
                        if (q.Requirements[index].Type == QuestRequirementType.ITEM)
                        {
                            if (!item.Equals(q.AlternateRequirements[k].Requirements[index].Item))
                                diffAlternates = false;
                        }
                        else
                            diffAlternates = false;
                    }
                }
            }
        }

        index = 0;
        for (; index < RequiredOr.Length; index++)
        {
            RequiredOr[index].gameObject.SetActive(false);
        }
        index = 0;
        // Fills slots with item requirements of the primary group, using j as the next free slot.
        for (; index < q.Requirements.Count && index < Required.Length; index++)
        {
            if (q.Requirements[index].Type == QuestRequirementType.ITEM)
            {
                Required[j].gameObject.SetActive(true);
                Required[j].StaticItem = new StaticItem(q.Requirements[index].Item != null ? q.Requirements[index].Item.BaseItem : null);
                // For quests not ACTIVE, only the required amount is shown and the slot is
                // disabled; unlimited requirements show "???".
                if (q.Status != QuestStatus.ACTIVE)
                {
                    Required[j].SetEnabled(false);
                    Required[j].QuantityText.text = q.Requirements[index].Unlimited ? "???" : q.Requirements[index].Amount.ToString();
                }
                else
                {
                    // For ACTIVE quests shows have/needed, e.g. "3/5" (disabled) or "5/5"
                    // (enabled); unlimited requirements show the running amount over "???" and
                    // enable once it is above zero.
                    var have = q.Requirements[index].Unlimited ? q.Requirements[index].CurrentAmount : q.CheckItemRequirement(q.Requirements[index]);
                    var of = q.Requirements[index].Unlimited ? "???" : q.Requirements[index].Amount.ToString();
                    Required[j].QuantityText.text = $"{have}/{of}";
                    if (q.Requirements[index].Unlimited)
                        Required[j].SetEnabled(have > 0);
                    else
                        Required[j].SetEnabled(have >= q.Requirements[index].Amount);
                }
                Required[j].ThisButton.interactable = true;
                Required[j].Update();
                j++;
            }
        }

        if (q.AlternateRequirements != null && !diffAlternates)
        {
            for (int i = 0; i < q.AlternateRequirements.Count && j < Required.Length; i++)
            {
                // Shows the separator after the last filled slot before each alternate group; if
                // the primary group filled slots 0 and 1, the first group turns on RequiredOr[1].
                if (j > 0)
                    RequiredOr[j-1].gameObject.SetActive(true);
                for (int k = 0; k < q.AlternateRequirements[i].Requirements.Count && j < Required.Length; k++)
                {
                    if (q.AlternateRequirements[i].Requirements[k].Type == QuestRequirementType.ITEM)
                    {
                        Required[j].gameObject.SetActive(true);
                        Required[j].StaticItem = new StaticItem(q.AlternateRequirements[i].Requirements[k].Item != null ? q.AlternateRequirements[i].Requirements[k].Item.BaseItem : null);
                        if (q.Status != QuestStatus.ACTIVE)
                        {
                            Required[j].SetEnabled(false);
                            Required[j].QuantityText.text = q.AlternateRequirements[i].Requirements[k].Amount.ToString();
                        }
                        else
                        {
                            var have = q.AlternateRequirements[i].Requirements[k].Unlimited ? q.AlternateRequirements[i].Requirements[k].CurrentAmount : q.CheckItemRequirement(q.AlternateRequirements[i].Requirements[k]);
                            var of = q.AlternateRequirements[i].Requirements[k].Unlimited ? "???" : q.AlternateRequirements[i].Requirements[k].Amount.ToString();
                            Required[j].QuantityText.text = $"{have}/{of}";
                            if (q.AlternateRequirements[i].Requirements[k].Unlimited)
                                Required[j].SetEnabled(have > 0);
                            else
                                Required[j].SetEnabled(have >= q.AlternateRequirements[i].Requirements[k].Amount);
                        }
                        Required[j].ThisButton.interactable = true;
                        Required[j].Update();
                        j++;
                    }
                }
            }
        }

        // The "requires items" header is shown only if at least one slot was filled.
        if (j == 0)
        {
            ItemRequires.SetActive(false);
        }
        else
        {
            ItemRequires.SetActive(true);
        }

        // Hides and empties any slots left over from a previously shown quest.
        for (; j < Required.Length; j++)
        {
            Required[j].gameObject.SetActive(false);
            Required[j].StaticItem = null;
            Required[j].QuantityText.text = string.Empty;
            Required[j].ThisButton.interactable = true;
        }

        // Old requirement texts are destroyed and the list replaced before new ones are created
        // for this quest.
        for (int i = 0; i < _questRequiresTexts.Count; i++)
        {
            Destroy(_questRequiresTexts[i]);
        }
        _questRequiresTexts = new List<GameObject>();
        // Only primary requirements get text lines, and only those with a non-blank description
        // that also localizes to non-blank text.
        for (int i = 0; i < q.Requirements.Count; i++)
        {
            if (!string.IsNullOrWhiteSpace(q.Requirements[i].Description))
            {
                // Relationship and turn-in texts are formatted with the amount and the first
                // listed character's name; all other types with the amount and the current amount.
                if (q.Requirements[i].Type == QuestRequirementType.RELATIONSHIP || q.Requirements[i].Type == QuestRequirementType.TURN_IN)
                {
                    var requirementDesc = GameData.GetLocalizedQuestString(q.Requirements[i].Description);
                    if (!string.IsNullOrWhiteSpace(requirementDesc))
                    {
                        var instantiate = Instantiate(QuestRequiresText, QuestDescriptionScrollContent.transform);
                        instantiate.GetComponentInChildren<TextMeshProUGUI>().text =
                            string.Format(requirementDesc, q.Requirements[i].Amount,
                                q.Requirements[i].Characters[0].FullName);
                        _questRequiresTexts.Add(instantiate);
                    }
                }
                else
                {
                    var requirementDesc = GameData.GetLocalizedQuestString(q.Requirements[i].Description);
                    if (!string.IsNullOrWhiteSpace(requirementDesc))
                    {
                        var instantiate = Instantiate(QuestRequiresText, QuestDescriptionScrollContent.transform);
                        instantiate.GetComponentInChildren<TextMeshProUGUI>().text =
                            string.Format(requirementDesc, q.Requirements[i].Amount, q.Requirements[i].CurrentAmount);
                        _questRequiresTexts.Add(instantiate);
                    }
                }
            }
        }

        // Places this object after every other child of its parent, including any requirement
        // texts instantiated into the same parent above.
        PutAfterRequirements.SetAsLastSibling();

        index = 0;
        for (; index < RewardOr.Length; index++)
        {
            RewardOr[index].gameObject.SetActive(false);
        }

        j = 0;
        // Hidden rewards on ACTIVE or FAILED quests show a single placeholder item with no
        // quantity and no hover info, and every other slot is cleared.
        if (q.HideRewards && (q.Status == QuestStatus.ACTIVE || q.Status == QuestStatus.FAILED))
        {
            Reward[j].gameObject.SetActive(true);
            Reward[j].StaticItem = new StaticItem(BaseItem.AllItemsById[4]);
            Reward[j].QuantityText.text = string.Empty;
            Reward[j].HoverInfo = false;
            Reward[j].Update();
            j++;
            
            for (; j < Reward.Length; j++)
            {
                Reward[j].gameObject.SetActive(false);
                Reward[j].StaticItem = null;
                Reward[j].QuantityText.text = string.Empty;
                Reward[j].SetEnabled(false);
            }
        }
        else
        {
            List<QuestReward> r = q.Rewards;
            // Same reward list choice as OnClick: with RequirementSatisfied 2 and three alternate
            // lists, AlternateRewards[1] is used; otherwise Rewards.
            var index2 = q.RequirementSatisfied - 1;
            if (q.RequirementSatisfied > 0 && q.AlternateRewards.Length > index2) {
                r = q.AlternateRewards[index2];
            }
            index = 0;
            for (; index < r.Count && index < Reward.Length; index++)
            {
                if (r[index].Type == QuestRewardType.ITEM)
                {
                    Reward[j].gameObject.SetActive(true);
                    Reward[j].StaticItem = new StaticItem(r[index].Item != null ? r[index].Item.BaseItem : null);
                    Reward[j].QuantityText.text = r[index].Amount.ToString();
                    Reward[j].HoverInfo = true;
                    // Reward slots are clickable only while the quest is in REWARDS status, the
                    // reward is uncollected, and GameData reports the inventory can take that
                    // amount.
                    if (q.Status == QuestStatus.REWARDS)
                    {
                        Reward[j].SetEnabled(
                                !q.RewardCollected[index] &&
                                GameData.Instance.CanAddAll(new List<Tuple<StaticItem, int>>()
                            {
                                new(Reward[j].StaticItem, r[index].Amount)
                            }));
                    } else {
                        Reward[j].SetEnabled(false);
                    }
                    Reward[j].Update();
                    j++;
                }
            }

            for (; j < Reward.Length; j++)
            {
                Reward[j].gameObject.SetActive(false);
                Reward[j].StaticItem = null;
                Reward[j].QuantityText.text = string.Empty;
                Reward[j].SetEnabled(false);
            }
        }

        // The mail turn-in button appears only for ACTIVE quests without alternate requirements
        // that already check as complete, and only when one of the three following conditions
        // holds.
        if (q.Status == QuestStatus.ACTIVE)
        {
            if (q.AlternateRequirements == null || q.AlternateRequirements.Count == 0)
            {
                if (q.CheckQuestComplete())
                {
                    // First case: a quest whose BaseId is 8.
                    if (q.BaseId == 8)
                    {
                        MailQuestButton.gameObject.SetActive(true);
                    } else if (GameData.Instance.Professions.ContainsKey(q.QuestGiver) && GameData.Instance.ExpeditionData.ContainsKey(GameData.Instance.Professions[q.QuestGiver]) && GameData.Instance.ExpeditionData[GameData.Instance.Professions[q.QuestGiver]].Item1 <= 0 && 0 <= GameData.Instance.ExpeditionData[GameData.Instance.Professions[q.QuestGiver]].Item2)
                    {
                        MailQuestButton.gameObject.SetActive(true);
                    } else if (GameData.Instance.Diseases.Any(d => d.Character == q.QuestGiver && d.Bedridden)) {
                        MailQuestButton.gameObject.SetActive(true);
                    }
                }
            }
        }
        // Highlights the list entry of the shown quest and resets all others.
        foreach (QuestButton button in buttons) {
            if (button.Quest == q) {
                button.Button.colors = button.ColorsActive;
            } else {
                button.Button.colors = button.ColorsNormal;
            }
        }
    }

    /// <summary>
    /// Returns the list button of _currentQuest, or null when no quest is shown or it is not in the
    /// current list.
    /// </summary>
    private Selectable GetCurrentButton()
    {
        if (_currentQuest == null) return null;
        for (int i = 0; i < buttons.Length; i++)
        {
            if (buttons[i].Quest == _currentQuest)
                return buttons[i].Button;
        }
        return null;
    }

    /// <summary>
    /// With a gamepad, the right stick scrolls the description, and the selected element is kept
    /// scrolled into view in whichever scroll area contains it.
    /// </summary>
    private void Update()
    {
        if (GameInputManager.GamepadActive && Mathf.Abs(GameInputManager.RightStick.y) > 0.01f)
        {
            DescriptionScroll.OnScroll(new PointerEventData(EventSystem.current)
                { scrollDelta = GameInputManager.RightStick });
        }
        
        if (GameInputManager.GamepadActive)
        {
            if (EventSystem.current.currentSelectedGameObject &&
                EventSystem.current.currentSelectedGameObject.transform
                .IsChildOf(DescriptionScroll.transform))
            {
                GameData.PutItemInContentInView(EventSystem.current.currentSelectedGameObject.GetComponent<RectTransform>(), DescriptionScroll.content, DescriptionScroll.viewport);
            }
            // The quest list is only scrolled on the frame the selection moves to a new list
            // element.
            if (GameInputManager.GamepadActive && 
                EventSystem.current.currentSelectedGameObject && 
                _prev != EventSystem.current.currentSelectedGameObject &&
                EventSystem.current.currentSelectedGameObject.transform
                .IsChildOf(QuestList))
            {
                GameData.PutItemInContentInView(EventSystem.current.currentSelectedGameObject.GetComponent<RectTransform>(), QuestList.GetComponent<RectTransform>(), QuestsScroll.GetComponent<RectTransform>());
            }

            // Only updated while a gamepad is active, so switching back compares against the last
            // gamepad-era selection.
            _prev = EventSystem.current.currentSelectedGameObject;
        }
    }

    /// <summary>
    /// Gives the tab for the current SecondTab value the active colors and the other tab the
    /// inactive ones.
    /// </summary>
    void UpdateButtons()
    {
        ActiveTab.colors = !SecondTab ? ActiveButton : InactiveButton;
        CompletedTab.colors = SecondTab ? ActiveButton : InactiveButton;
    }
}
