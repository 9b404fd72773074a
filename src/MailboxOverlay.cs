/*
 * Runs the mailbox screen. Two tabs split GameData.Instance.Mail into a pending list (unread
 * letters, letters with uncollected items, quest offers still undecided) and a handled list, and
 * each mail in the chosen list gets a MailButton entry under QuestItems. Clicking an entry calls
 * ShowMailDetails, which hides every panel through ClearAll and fills the one that matches the
 * mail's quest or MailType, or closes the details if that mail is already open. The accept,
 * reject, Winter Gala and collect handlers change the shared _currentMail and then refresh its
 * entry through GetCurrentButton and UpdateMailButton. UpdateNavigation rebuilds the gamepad links
 * and the SelectableMenu after each change, and Update adds stick scrolling and tab cycling while
 * a gamepad is active.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SocialSimulator;
using SocialSimulator.Data;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static StartingQuests;

public class MailboxOverlay : MonoBehaviour
{
    public Button UnreadTab;
    public Button ReadTab;
    public Button CancelButton;

    public Transform QuestItems;
    public GameObject QuestButtonPrefab;

    public Button AcceptButton;
    public Button RejectButton;
    public Button CloseButton;

    /// <summary>
    /// False shows the pending list and true shows the handled list. UpdateButtons,
    /// InitializeQuests and UpdateNavigation all read this flag, so it has to be set before any of
    /// them is called.
    /// </summary>
    public bool SecondTab;

    public GameObject QuestDetails;
    public ScrollRect DescriptionScroll;
    public GameObject QuestContent;
    public TextMeshProUGUI QuestTitle;
    public TextMeshProUGUI QuestDate;
    public TextMeshProUGUI QuestDescription;
    /// <summary>
    /// Extra height added under the description's preferred height when SetQuestLines sizes the
    /// background and the ruled-line container.
    /// </summary>
    public float bottomQuestDescriptionPadding = 10f;

    public RectTransform QuestDescriptionBackground;
    public RectTransform QuestLinesContainer;
    public GameObject QuestLines;
    public VillagerPortrait Portrait;
    /// <summary>
    /// Item slots for quest requirements. The main requirement set fills them first and any
    /// alternate sets follow. RequiredOr[i] is the separator shown after slot i, so alternates need
    /// RequiredOr to hold at least Required.Length - 1 entries. Required[0] must exist because
    /// navigation always links to it.
    /// </summary>
    public TradeItemBox[] Required;
    public TextMeshProUGUI[] RequiredOr;
    public GameObject ItemRequires;
    public Transform PutAfterRequirements;
    public GameObject QuestDescriptionScrollContent;
    public GameObject QuestRequiresText;
    /// <summary>
    /// Slots for quest rewards and for items attached to plain letters. For letters, slot index
    /// equals the index in mail.Items, which lets CollectItem update both with one index. Reward[0]
    /// must exist because HideRewards, navigation and the informational-letter case all use it.
    /// </summary>
    public TradeItemBox[] Reward;
    /// <summary>
    /// Only ever hidden in this component.
    /// </summary>
    public TextMeshProUGUI[] RewardOr;
    public TextMeshProUGUI CompleteTime;
    public GameObject RequirementTitle;
    public GameObject RewardPane;
    public GameObject LetterBack;
    public FuneralInvitation FuneralInvitation;
    public WeddingInvitation WeddingInvitation;
    public GameObject HalloweenInvite;
    public TextMeshProUGUI HalloweenInviteDate;
    public GameObject FishingInvite;
    public TextMeshProUGUI FishingInviteDate;
    public GameObject WinterGalaInvite;
    public TextMeshProUGUI WinterGalaDate;
    public GameObject CraftingContestInvite;
    public TextMeshProUGUI CraftingContestDate;
    public GameObject LanternFestivalInvite;
    public TextMeshProUGUI LanternFestivalDate;
    public GameObject FallFestivalInvite;
    public TextMeshProUGUI FallFestivalDate;
    public GameObject BakeOffInvite;
    public TextMeshProUGUI BakeOffDate;
    public GameObject WitchCovenInvite;
    public TextMeshProUGUI WitchCovenDate;
    public TextMeshProUGUI WitchCovenDescription;
    public GameObject RickettMail;
    public TextMeshProUGUI RickettMailTitle;
    public TextMeshProUGUI RickettMailDate;
    public TradeItemBox RickettGift;
    public Button WinterGalaAcceptButton;
    public TextMeshProUGUI WinterGalaAcceptButtonText;

    /// <summary>
    /// Refilled by UpdateNavigation with every selectable on screen, and registered with
    /// MenuManager each time the overlay is enabled.
    /// </summary>
    public SelectableMenu Menu;
    /// <summary>
    /// The two colour sets that UpdateButtons swaps between the tab buttons to mark which list is
    /// showing.
    /// </summary>
    public ColorBlock ActiveButton;
    public ColorBlock InactiveButton;

    /// <summary>
    /// Mail whose details are open, or null when none are. ShowMailDetails compares the clicked
    /// mail against it to decide between opening and closing. The accept, reject and collect
    /// handlers act on it without a null check.
    /// </summary>
    private Mail _currentMail = null;
    /// <summary>
    /// Requirement description rows created under QuestDescriptionScrollContent for the open quest.
    /// They are destroyed and the list replaced whenever another quest or a plain letter is shown.
    /// </summary>
    private List<GameObject> _questRequiresTexts = new List<GameObject>();
    public RectTransform ScrollTransform;
    private Vector3[] _worldCorners = new Vector3[4];
    /// <summary>
    /// Entries built by InitializeQuests, in the same order as GameData.Instance.Mail.
    /// GetCurrentButton searches this list by reference for the open mail.
    /// </summary>
    private List<MailButton> _mailButtons = new List<MailButton>();

    /// <summary>
    /// Start runs once per component, so each button listener is added a single time for the
    /// overlay's whole lifetime.
    /// </summary>
    void Start()
    {
        // ReadTab switches to the first view (SecondTab false) and UnreadTab to the second.
        // UpdateButtons colours them to match.
        ReadTab.onClick.AddListener(OnFirstTabClicked);
        UnreadTab.onClick.AddListener(OnSecondTabClicked);
        CancelButton.onClick.AddListener(OnCancelClicked);
        AcceptButton.onClick.AddListener(OnAcceptClicked);
        RejectButton.onClick.AddListener(OnRejectClicked);
        CloseButton.onClick.AddListener(OnCloseClicked);
        WinterGalaAcceptButton.onClick.AddListener(OnWinterGalaAcceptClicked);
    }

    /// <summary>
    /// Runs on every activation, so the menu is registered again each time the overlay is shown.
    /// </summary>
    private void OnEnable()
    {
        MenuManager.RegisterMenu(Menu);
    }

    /// <summary>
    /// Selection seen on the previous gamepad frame. Comparing against it makes the mail list
    /// scroll only when the selection moves, not on every frame.
    /// </summary>
    private GameObject _prev;
    void Update()
    {
        // The 0.01 dead zone keeps stick noise from scrolling the description. The stick vector is
        // passed as the scroll delta, so the ScrollRect handles it the same way it handles a mouse
        // wheel.
        if (GameInputManager.GamepadActive && Mathf.Abs(GameInputManager.RightStick.y) > 0.01f)
        {
            DescriptionScroll.OnScroll(new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current) {scrollDelta = GameInputManager.RightStick});
        }

        if (GameInputManager.GamepadActive)
        {
            // Keeps a newly selected list entry visible by scrolling QuestItems inside
            // ScrollTransform. This runs only when the selection changed since the last frame and
            // lies under ScrollTransform.
            if (EventSystem.current.currentSelectedGameObject && _prev != EventSystem.current.currentSelectedGameObject && EventSystem.current.currentSelectedGameObject.transform.IsChildOf(ScrollTransform))
            {
                GameData.PutItemInContentInView(EventSystem.current.currentSelectedGameObject.GetComponent<RectTransform>(), QuestItems.GetComponent<RectTransform>(), ScrollTransform);
            }

            // Selections inside the description scroll, such as requirement or reward slots, are
            // brought into view every frame, without the change check used for the list.
            if (EventSystem.current.currentSelectedGameObject && EventSystem.current.currentSelectedGameObject.transform.IsChildOf(DescriptionScroll.transform))
            {
                GameData.PutItemInContentInView(EventSystem.current.currentSelectedGameObject.GetComponent<RectTransform>(), DescriptionScroll.content, DescriptionScroll.viewport);
            }

            // Either cycle input just toggles, because there are only two tabs. The tab handlers
            // rebuild the list and play the tab sound.
            if (GameInputManager.CycleLeftPressed || GameInputManager.CycleRightPressed)
            {
                if (SecondTab)
                {
                    OnFirstTabClicked();
                }
                else
                {
                    OnSecondTabClicked();
                }
            }

            _prev = EventSystem.current.currentSelectedGameObject;
        }
    }

    /// <summary>
    /// Shows the pending list. Colours are updated before the rebuild, and InitializeQuests also
    /// closes any open details.
    /// </summary>
    private void OnFirstTabClicked()
    {
        SecondTab = false;
        UpdateButtons();
        InitializeQuests();
        SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.TAB);
        
    }

    /// <summary>
    /// Shows the handled list, following the same steps as the first tab.
    /// </summary>
    private void OnSecondTabClicked()
    {
        SecondTab = true;
        UpdateButtons();
        InitializeQuests();
        SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.TAB);
    }

    /// <summary>
    /// Closing the whole overlay is left to GameData. No local state is reset here.
    /// </summary>
    private void OnCancelClicked()
    {
        GameData.Instance.CloseMailOverlay();
    }

    /// <summary>
    /// Hides only the details panel and keeps the list as it is. Because _currentMail becomes null,
    /// the next click on any entry opens it from scratch.
    /// </summary>
    private void OnCloseClicked()
    {
        SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.MENU_CLOSE);
        
        _currentMail = null;
        QuestDetails.SetActive(false);
    }

    /// <summary>
    /// Accepting needs an open quest mail, because _currentMail and its Quest are used without
    /// checks. AcceptButton is made active only in the quest branch of ShowMailDetails.
    /// </summary>
    private void OnAcceptClicked()
    {
        BoardQuest bq = _currentMail.Quest;
        // Setting ACCEPTED moves the mail to the second tab on the next list rebuild. It also
        // keeps Accept and Reject hidden if the mail is opened again.
        _currentMail.QuestStatus = MailQuestStatus.ACCEPTED;
        
        // The wrapped Quest joins the quest list through Quest.AddQuest. The BoardQuest itself
        // stays on the mail.
        Quest.AddQuest(bq.Quest);

        // Create new tokens for quests that depend on multiple tokens because they matched a location group and not a specific name
        if (!string.IsNullOrEmpty(bq.LocationGroup))
        {
            // The location group is expected to resolve to at least one destination, since one is
            // picked at random by index.
            UnityDestination[] destinations = ScheduleSlot.FindLocationGroupDestinations(bq.LocationGroup);
            UnityDestination dest = destinations[new System.Random().Next(destinations.Length)];

            SocialSimulator.Simulation simulation = GameData.Instance.CurrentSimulation;
            // Builds an entity from base entity 8010 and places it at the chosen destination. Its
            // state carries the first requirement's item id under the key CollectItem, so
            // Requirements[0] must be an item requirement with an Item.
            SocialSimulator.Data.Entity descriptor = new SocialSimulator.Data.Entity(SocialSimulator.Data.BaseEntity.BaseEntityById[8010L], 0, null, null, null);
            descriptor.Destination = dest;
            descriptor.EntityState = new SocialSimulator.Data.EntityState(SocialSimulator.Data.BaseEntity.BaseEntityById[8010L], new Dictionary<string, long>()
            {
                { "CollectItem", bq.Quest.Requirements[0].Item.BaseItem.Id }
            }, null, GameData.Instance.PlayerCharacter);
            descriptor.NeedsLocation = true;
            simulation.AddEntity(descriptor, false);
        }

        // A QuestLength of 0 gives TimeUntilExpires 0. Any other length is added to the time
        // elapsed since FarmTime.InitialTime. For example, QuestLength 500 with current time 2000
        // and initial time 1000 gives 500 + 2000 - 1000 = 1500.
        if (bq.QuestLength == 0)
        {
            bq.Quest.TimeUntilExpires = 0;
        }
        else
        {
            bq.Quest.TimeUntilExpires = bq.QuestLength + GameData.Instance.CurrentSimulation.CurrentTime.CurrentTime - SocialSimulator.Data.FarmTime.InitialTime.CurrentTime;
        }
        SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);
        // Focus moves back to the mail's list entry, so gamepad selection is not left on the
        // Accept or Reject button that is hidden next.
        GetCurrentButton().Button.Select();
        RejectButton.gameObject.SetActive(false);
        AcceptButton.gameObject.SetActive(false);

        // Refreshes the entry so its status shows the decided state. The entry stays in the
        // current list until the tab is rebuilt.
        UpdateCurrentButton();
    }

    /// <summary>
    /// Looks up the quest in UniqueQuests whose Id matches WinterGalaInfo.QuestId, creates it for a
    /// chosen character and records it in WinterGalaData. If no quest matches, only the selection
    /// change and the sound happen.
    /// </summary>
    private void OnWinterGalaAcceptClicked()
    {
        GetCurrentButton().Button.Select();
        SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);

        StartingQuests quests = GameData.Instance.ConfigData.UniqueQuests;
        QuestInfo questInfo = null;
        // Linear search in which the first matching Id wins.
        for (int i = 0; i < quests.Quests.Length; i++)
        {
            if (quests.Quests[i].Id == GameData.Instance.ConfigData.WinterGalaInfo.QuestId)
            {
                questInfo = quests.Quests[i];
                break;
            }
        }

        if (questInfo != null)
        {
            // The quest giver is the character whose profession is named Mayor. Failing that, it
            // is the oldest character who is HUMAN, is not the player, has a tag entry and is not
            // tagged Ghost. If nobody qualifies, character stays null and is passed on as it is.
            Character character = GameData.Instance.CurrentSimulation.Characters.FirstOrDefault(c => GameData.Instance.Professions.ContainsKey(c) && GameData.Instance.Professions[c].name == "Mayor");
            if (character == null)
            {
                character = GameData.Instance.CurrentSimulation.Characters.OrderByDescending(c => c.GetStat("Age")).FirstOrDefault(c => c.Type == AnimalType.HUMAN
                    && c != GameData.Instance.PlayerCharacter && GameData.Instance.Tags.ContainsKey(c) && !GameData.Instance.Tags[c].Contains("Ghost"));
            }

            Character chosenCharacter = character;

            Quest quest = Quest.CreateQuest(questInfo, chosenCharacter);
            Quest.AddQuest(quest);
            // Accepted is what ShowMailDetails reads to show the accepted label and disable the
            // button when the invitation is opened again.
            GameData.Instance.WinterGalaData.Accepted = true;
            GameData.Instance.WinterGalaData.Quest = quest;

            // On the day IsHoliday reports as Winter1, the quest ends at QuestEndTime on that same
            // day: QuestEndTime minus the time of day, plus the elapsed offset. With end time 50
            // at time of day 30, that is 20 before the offset is added.
            if (GameData.Instance.IsHoliday() == "Winter1")
            {
                quest.TimeUntilExpires = GameData.Instance.ConfigData.WinterGalaInfo.QuestEndTime - GameData.Instance.CurrentSimulation.CurrentTime.GetTimeOfDay() + GameData.Instance.CurrentSimulation.CurrentTime.CurrentTime - SocialSimulator.Data.FarmTime.InitialTime.CurrentTime;
            }
            else
            {
                // Next day: the rest of today (TICKS_IN_DAY - time of day) plus QuestEndTime into
                // tomorrow. For example, with TICKS_IN_DAY 100, time of day 30 and end time 50,
                // that is 70 + 50 = 120 seconds ahead, before the elapsed offset is added.
                quest.TimeUntilExpires = SocialSimulator.Data.FarmTime.TICKS_IN_DAY - GameData.Instance.CurrentSimulation.CurrentTime.GetTimeOfDay() + GameData.Instance.ConfigData.WinterGalaInfo.QuestEndTime + GameData.Instance.CurrentSimulation.CurrentTime.CurrentTime - SocialSimulator.Data.FarmTime.InitialTime.CurrentTime;
            }

            // The button is disabled and relabelled at once, so the invitation cannot be accepted
            // a second time while it stays open.
            WinterGalaAcceptButton.interactable = false;
            WinterGalaAcceptButtonText.text = GameData.GetLocalizedUIString("Winter Gala - Accepted Button");
        }
    }

    /// <summary>
    /// Refreshes the list entry of _currentMail. It does nothing when no entry holds that mail, as
    /// when _currentMail is null.
    /// </summary>
    private void UpdateCurrentButton()
    {
        MailButton bq = GetCurrentButton();
        if (bq != null)
        {
            UpdateMailButton(bq);
        }
    }

    /// <summary>
    /// Matches list entries by reference against the open mail and returns null when none holds it.
    /// Callers that chain .Button rely on the open mail being in the current list.
    /// </summary>
    private MailButton GetCurrentButton()
    {
        for (int i = 0; i < _mailButtons.Count; i++)
        {
            if (_mailButtons[i].Mail == _currentMail)
            {
                return _mailButtons[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Only marks the mail REJECTED. Unlike accepting, no quest is added and no other game state
    /// changes here.
    /// </summary>
    private void OnRejectClicked()
    {
        _currentMail.QuestStatus = MailQuestStatus.REJECTED;
        SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.MENU_CLOSE);
        GetCurrentButton().Button.Select();
        RejectButton.gameObject.SetActive(false);
        AcceptButton.gameObject.SetActive(false);

        UpdateCurrentButton();
    }

    /// <summary>
    /// Shows the overlay from a known state: the first tab, a freshly built list and the details
    /// closed.
    /// </summary>
    internal void Initialize()
    {
        SecondTab = false;
        UpdateButtons();
        InitializeQuests();
    }

    /// <summary>
    /// Rebuilds every explicit navigation link and the menu contents from the current list and the
    /// open mail. It has to run after _mailButtons and the detail panels are final, because several
    /// links depend on whether Reward[0], Required[0] and AcceptButton are activeInHierarchy.
    /// </summary>
    private void UpdateNavigation()
    {
        Menu.Clear();
        // Both tabs lead down to the first entry, or to nothing when the list is empty.
        Button firstMail = _mailButtons.Count > 0 ? _mailButtons[0].Button : null;
        ReadTab.navigation = new Navigation() { mode = Navigation.Mode.Explicit, selectOnDown = firstMail, selectOnRight = UnreadTab };
        UnreadTab.navigation = new Navigation() { mode = Navigation.Mode.Explicit, selectOnDown = firstMail, selectOnLeft = ReadTab };
        Menu.Add(ReadTab);
        Menu.Add(UnreadTab);
        Menu.Add(AcceptButton);
        Menu.Add(RejectButton);

        // firstItem is where moving right from any list entry lands. It is reassigned below
        // according to the open mail's type.
        Button firstItem = AcceptButton;
        MailButton currentMail = GetCurrentButton();
        // Reward slots chain left and right, and the leftmost slot leads back to the open mail's
        // entry. Up always goes to Required[0]. Down goes to Accept when it is showing and
        // otherwise to the Winter Gala button.
        for (int i = 0; i < Reward.Length; i++)
        {
            Menu.Add(Reward[i].ThisButton);
            Button temp = Reward[i].ThisButton;
            temp.navigation = new Navigation() { mode = Navigation.Mode.Explicit, 
                selectOnLeft = i == 0 ? (currentMail != null ? currentMail.Button : null) : Reward[i - 1].ThisButton, 
                selectOnRight = i + 1 < Reward.Length ? Reward[i + 1].ThisButton : null, 
                selectOnUp = Required[0].ThisButton, 
                selectOnDown = AcceptButton.gameObject.activeInHierarchy ? AcceptButton : WinterGalaAcceptButton };
        }

        // Required slots chain the same way. Down prefers the first reward when it is visible,
        // then Accept, then the Winter Gala button.
        for (int i = 0; i < Required.Length; i++)
        {
            Menu.Add(Required[i].ThisButton);
            Button temp = Required[i].ThisButton;
            temp.navigation = new Navigation() { mode = Navigation.Mode.Explicit,
                selectOnLeft = i == 0 ? (currentMail != null ? currentMail.Button : null) : Required[i - 1].ThisButton,
                selectOnRight = i + 1 < Required.Length ? Required[i + 1].ThisButton : null,
                selectOnDown = Reward[0].gameObject.activeInHierarchy ? Reward[0].ThisButton : (AcceptButton.gameObject.activeInHierarchy ? AcceptButton : WinterGalaAcceptButton) };
        }

        Button dest = null;
        // Winter Gala and Rickett letters make their single button the right-hand target. The
        // GetCurrentButton().Button calls here assume the open mail is in the current list.
        if (_currentMail != null && _currentMail.MailType == MailType.WINTER_GALA)
        {
            firstItem = WinterGalaAcceptButton;
            Menu.Add(WinterGalaAcceptButton);
            WinterGalaAcceptButton.navigation = new Navigation() { mode = Navigation.Mode.Explicit, selectOnLeft = GetCurrentButton().Button, selectOnUp = Required[0].ThisButton };
        }
        else if (_currentMail != null && _currentMail.MailType == MailType.RICKETT)
        {
            firstItem = RickettGift.ThisButton;
            Menu.Add(RickettGift.ThisButton);
            RickettGift.ThisButton.navigation = new Navigation() { mode = Navigation.Mode.Explicit, selectOnLeft = GetCurrentButton().Button };
        }
        else if (_currentMail != null && (_currentMail.MailType == MailType.INFORMATIONAL || _currentMail.MailType == MailType.REPAIR) && _currentMail.Quest == null)
        {
            firstItem = Reward[0].ThisButton;
        }
        else
        {
            // Anything else, including quests or no open mail, goes to the first requirement when
            // it is shown and otherwise to the first reward.
            firstItem = Required[0].gameObject.activeInHierarchy ? Required[0].ThisButton : Reward[0].ThisButton;
        }

        // The top list entry moves up to whichever tab is active.
        if (SecondTab)
        {
            dest = UnreadTab;
        }
        else
        {
            dest = ReadTab;
        }

        // Entries form a vertical chain: dest holds the previous entry so each entry links up to
        // it, and every entry links right to firstItem. For entries A, B and C, A goes up to the
        // active tab, B up to A, C up to B, and C down to nothing.
        for (int i = 0; i < _mailButtons.Count; i++)
        {
            Menu.Add(_mailButtons[i].Button);
            Button temp1 = _mailButtons[i].Button;
            temp1.navigation = new Navigation() { mode = Navigation.Mode.Explicit, selectOnUp = dest, selectOnDown = i + 1 < _mailButtons.Count ? _mailButtons[i + 1].Button : null, selectOnRight = firstItem };
            dest = _mailButtons[i].Button;
        }
    }

    /// <summary>
    /// Closes the details and rebuilds the list for the current tab from GameData.Instance.Mail,
    /// keeping its order, then refreshes navigation.
    /// </summary>
    private void InitializeQuests()
    {
        _currentMail = null;
        QuestDetails.SetActive(false);

        List<Transform> items = new List<Transform>();

        // Children are copied out first so that destroying them does not change the collection
        // being enumerated.
        foreach (Transform child in QuestItems)
        {
            items.Add(child);
        }

        _mailButtons.Clear();
        // DestroyImmediate removes the old entries at once, so only the entries created below are
        // children of QuestItems when navigation is rebuilt in the same frame.
        for (int i = 0; i < items.Count; i++)
            DestroyImmediate(items[i].gameObject);

        for (int i = 0; i < GameData.Instance.Mail.Count; i++)
        {
            Mail mail = GameData.Instance.Mail[i];
            // hasItems is true for a mail without a quest that still has an attachment whose Item3
            // is false. Quest mail never counts.
            bool hasItems = false;
            if (mail.Quest == null && mail.Items != null && mail.Items.Length > 0)
            {
                for (int j = 0; j < mail.Items.Length; j++)
                {
                    if (!mail.Items[j].Item3)
                    {
                        hasItems = true;
                        break;
                    }
                }
            }
            if (!SecondTab)
            {
                // The pending list takes unread letters, letters with uncollected items and
                // UNDECIDED quest offers. The second list's condition is the exact complement, so
                // each mail appears in exactly one tab. For example, a read letter whose items are
                // all collected goes to the second tab.
                if ((mail.Quest == null && mail.Read == false || hasItems) || (mail.Quest != null && mail.QuestStatus == MailQuestStatus.UNDECIDED))
                {
                    GameObject bqButton = Instantiate(QuestButtonPrefab, QuestItems);
                    // The lambda captures this iteration's mail variable, which is declared inside
                    // the loop, so each entry opens its own mail.
                    bqButton.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(() => { ShowMailDetails(mail); });
                    // The MailButton is looked up on the prefab root or its children, while the
                    // click listener goes on the root's Button.
                    MailButton mailButton = bqButton.GetComponentInChildren<MailButton>();
                    mailButton.Mail = mail;
                    UpdateMailButton(mailButton);
                    _mailButtons.Add(mailButton);
                }
            }
            else if (SecondTab)
            {
                if ((mail.Quest == null && mail.Read == true && !hasItems) || (mail.Quest != null && mail.QuestStatus != MailQuestStatus.UNDECIDED))
                {
                    GameObject bqButton = Instantiate(QuestButtonPrefab, QuestItems);
                    bqButton.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(() => { ShowMailDetails(mail); });
                    MailButton mailButton = bqButton.GetComponentInChildren<MailButton>();
                    mailButton.Mail = mail;
                    UpdateMailButton(mailButton);
                    _mailButtons.Add(mailButton);
                }
            }
        }

        UpdateNavigation();
    }

    /// <summary>
    /// Sets an entry's title and status from the mail's state, checking in this order: uncollected
    /// items, unread letter, undecided quest, read letter, decided quest. Letter titles are
    /// formatted with the player's first name as {0} and the sender's first name, or an empty
    /// string, as {1}.
    /// </summary>
    private void UpdateMailButton(MailButton button)
    {
        Mail mail = button.Mail;
        bool hasItems = false;
        if (mail.Quest == null && mail.Items != null && mail.Items.Length > 0)
        {
            for (int j = 0; j < mail.Items.Length; j++)
            {
                if (!mail.Items[j].Item3)
                {
                    hasItems = true;
                    break;
                }
            }
        }
        if (hasItems)
        {
            if (mail.Quest == null)
            {
                button.QuestTitle.text = string.Format(GameData.GetLocalizedString(mail.Title, mail.StringTable), GameData.Instance.PlayerCharacter.DisplayFirstName, mail.Sender == null ? string.Empty : mail.Sender.DisplayFirstName);
            }
            else
            {
                button.QuestTitle.text = GameData.GetLocalizedQuestString(mail.Quest.Quest.Title);
            }
            button.QuestStatus.text = GameData.GetLocalizedUIString("Quest - Item Attached");
            button.Mail = mail;
        }
        else if (mail.Quest == null && !mail.Read)
        {
            button.QuestTitle.text = string.Format(GameData.GetLocalizedString(mail.Title, mail.StringTable), GameData.Instance.PlayerCharacter.DisplayFirstName, mail.Sender == null ? string.Empty : mail.Sender.DisplayFirstName);
            button.QuestStatus.text = GameData.GetLocalizedUIString("Quest - Unread");
            button.Mail = mail;
        }
        else if (mail.Quest != null && mail.QuestStatus == MailQuestStatus.UNDECIDED)
        {
            button.QuestTitle.text = GameData.GetLocalizedQuestString(mail.Quest.Quest.Title);
            GameData.DialogFormat dir = new GameData.DialogFormat();
            // SupressPluralize is set only when DaysLeft equals 1. The status is formatted with
            // DaysLeft and the localized Day token.
            dir.SupressPluralize = mail.Quest.DaysLeft == 1;
            button.QuestStatus.text = string.Format(dir, GameData.GetLocalizedUIString("Quest - Expiration"), mail.Quest.DaysLeft, GameData.GetLocalizedCommonToken("Day"));
            button.Mail = mail;
        }
        else if (mail.Read && mail.Quest == null)
        {
            button.QuestTitle.text = string.Format(GameData.GetLocalizedString(mail.Title, mail.StringTable), GameData.Instance.PlayerCharacter.DisplayFirstName, mail.Sender == null ? string.Empty : mail.Sender.DisplayFirstName);
            button.QuestStatus.text = string.Empty;
            button.Mail = mail;
        }
        else if (mail.QuestStatus != MailQuestStatus.UNDECIDED)
        {
            button.QuestTitle.text = GameData.GetLocalizedQuestString(mail.Quest.Quest.Title);
            button.QuestStatus.text = GameData.GetLocalizedUIString(Mail.MailQuestStatusString[mail.QuestStatus]);
            button.Mail = mail;
        }
    }

    /// <summary>
    /// Sizes the description background and the line container to the text height plus padding,
    /// then spawns one QuestLines object per rendered line of QuestDescription. When the
    /// description is empty, nothing changes and earlier lines stay.
    /// </summary>
    private void SetQuestLines()
    {
        if (!string.IsNullOrEmpty(QuestDescription.text))
        {
            float height = QuestDescription.preferredHeight + bottomQuestDescriptionPadding;
            QuestDescriptionBackground.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);
            QuestDescriptionBackground.ForceUpdateRectTransforms();
            // ForceMeshUpdate recomputes textInfo right away, so lineCount reflects the text just
            // assigned rather than an earlier layout.
            QuestDescription.ForceMeshUpdate();
            QuestLinesContainer.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);
            List<Transform> items = new List<Transform>();
            foreach (Transform child in QuestLinesContainer.transform)
            {
                items.Add(child);
            }
            for (int i = 0; i < items.Count; i++)
                DestroyImmediate(items[i].gameObject);
            TMP_TextInfo info = QuestDescription.textInfo;
            // Stops at the smaller of lineCount and lineInfo.Length.
            for (int l = 0; l < info.lineCount && l < info.lineInfo.Length; l++)
            {
                Instantiate(QuestLines, QuestLinesContainer);
            }
        }
    }

    /// <summary>
    /// Opens the clicked mail, or closes the details if that mail is already open. Each opening
    /// branch sets _currentMail, hides every panel through ClearAll and fills one panel for the
    /// quest or MailType. Letters with no quest and no special type fall through to the
    /// plain-letter branch. Navigation is rebuilt both at the start and at the end, once the panels
    /// are active.
    /// </summary>
    private void ShowMailDetails(Mail mail)
    {
        UpdateNavigation();
        RejectButton.gameObject.SetActive(false);
        AcceptButton.gameObject.SetActive(false);
        // A sound plays only when opening a different mail. Unread repair letters get the turn-in
        // sound instead of the letter sound.
        if (_currentMail != mail)
        {
            if (!mail.Read && mail.MailType == MailType.REPAIR)
            {
                SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.QUEST_TURN_IN);
            }
            else
            {
                SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.LETTER_OPEN);
            }
        }
        
        // Read is set before any branch runs. On the next rebuild an opened letter moves to the
        // second tab, unless it still has items to collect.
        mail.Read = true;

        // Any mail that carries a quest takes this branch, whatever its MailType.
        if (_currentMail != mail && mail.Quest != null)
        {
            // ClearAll also hides QuestDetails, which is why the panel is activated again just
            // below.
            ClearAll();
            LetterBack.SetActive(true);
            QuestDescription.gameObject.SetActive(true);
            BoardQuest bq = mail.Quest;
            QuestDetails.SetActive(true);

            _currentMail = mail;
            UpdateCurrentButton();

            // Scrolls the description back to the top for each newly opened quest.
            DescriptionScroll.verticalNormalizedPosition = 1f;
            QuestContent.SetActive(true);
            QuestTitle.text = GameData.GetLocalizedQuestString(bq.Quest.Title);
            QuestDate.text = string.Empty;

            // Builds the description's format arguments. PLAYER_NAME and CHARACTER_NAME tags take
            // names, and every other tag takes the next entry of Quest.Tags, tracked by j. For
            // tags [PLAYER_NAME, other, other], {0} is the player's full name and {1} and {2} are
            // Tags[0] and Tags[1], localized.
            string[] tagsList = new string[bq.Quest.QuestTags.Count];
            int j = 0;
            for (int k = 0; k < tagsList.Length; k++)
            {
                if (bq.Quest.QuestTags[k] == QuestTags.PLAYER_NAME)
                {
                    tagsList[k] = GameData.Instance.PlayerCharacter.FullName;
                }
                else if (bq.Quest.QuestTags[k] == QuestTags.CHARACTER_NAME)
                {
                    // refer to character specified by location
                    tagsList[k] = bq.Quest.Requirements[0].Characters[0].FullName;
                }
                else
                {
                    string t = GameData.GetLocalizedQuestString(bq.Quest.Tags[j]);
                    tagsList[k] = t;
                    j++;
                }
            }
            string temp = GameData.GetLocalizedQuestString(bq.Quest.Description);
            QuestDescription.text = string.Format(temp, tagsList);
            SetQuestLines();
            Portrait.Character = bq.Quest.QuestGiver;

            // Index of the next free Required slot, shared by the main and alternate requirement
            // loops.
            int itemsFilled = 0;

            for (int i = 0; i < RequiredOr.Length; i++)
            {
                RequiredOr[i].gameObject.SetActive(false);
            }

            // Check if all items are the same
            bool identical = true;
            // identical stays true unless some alternate set holds a different item at the index
            // of an item requirement in the main set. While it stays true, the alternates are not
            // listed. Each alternate set needs at least as many requirements as those indices
            // reach.
            if (bq.Quest.AlternateRequirements != null)
            {
                for (int i = 0; i < bq.Quest.Requirements.Count && i < Required.Length; i++)
                {
                    if (bq.Quest.Requirements[i].Type == QuestRequirementType.ITEM)
                    {
                        StaticItem si = bq.Quest.Requirements[i].Item;
                        for (int j2 = 0; j2 < bq.Quest.AlternateRequirements.Count; j2++)
                        {
                            if (bq.Quest.Requirements[i].Type == QuestRequirementType.ITEM)
                            {
                                if (!si.Equals(bq.Quest.AlternateRequirements[j2].Requirements[i].Item))
                                {
                                    identical = false;
                                }
                            }
                            else
                            {
                                identical = false;
                            }
                        }
                    }
                }
            }

            // Only ITEM requirements take a slot, so the slots stay packed. When the quest is not
            // ACTIVE, the required amount is shown with the slot disabled. An active quest shows
            // held/required, for example 2/5. Unlimited requirements show ??? as the total and
            // take the held count from CurrentAmount instead of CheckItemRequirement.
            for (int k = 0; k < bq.Quest.Requirements.Count && k < Required.Length; k++)
            {
                if (bq.Quest.Requirements[k].Type == QuestRequirementType.ITEM)
                {
                    Required[itemsFilled].gameObject.SetActive(true);
                    Required[itemsFilled].StaticItem = new StaticItem(bq.Quest.Requirements[k].Item == null ? null : bq.Quest.Requirements[k].Item.BaseItem);
                    if (bq.Quest.Status != QuestStatus.ACTIVE)
                    {
                        Required[itemsFilled].SetEnabled(false);
                        Required[itemsFilled].QuantityText.text = bq.Quest.Requirements[k].Unlimited ? "???" : bq.Quest.Requirements[k].Amount.ToString();
                    }
                    else
                    {
                        int quantity = bq.Quest.Requirements[k].Unlimited ? bq.Quest.Requirements[k].CurrentAmount : bq.Quest.CheckItemRequirement(bq.Quest.Requirements[k]);
                        string maxQuantity = bq.Quest.Requirements[k].Unlimited ? "???" : bq.Quest.Requirements[k].Amount.ToString();
                        Required[itemsFilled].QuantityText.text = string.Format("{0}/{1}", quantity, maxQuantity);
                    }
                    Required[itemsFilled].ThisButton.interactable = true;
                    Required[itemsFilled].Update();
                    itemsFilled++;
                }
            }
            // Alternate sets fill the slots that remain. Before each set, the separator after the
            // last filled slot is shown, so the sets read as choices.
            if (bq.Quest.AlternateRequirements != null && !identical)
            {
                for (int i = 0; i < bq.Quest.AlternateRequirements.Count && itemsFilled < Required.Length; i++)
                {
                    if (itemsFilled > 0)
                    {
                        RequiredOr[itemsFilled - 1].gameObject.SetActive(true);
                    }
                    for (int k = 0; k < bq.Quest.AlternateRequirements[i].Requirements.Count && itemsFilled < Required.Length; k++)
                    {
                        if (bq.Quest.AlternateRequirements[i].Requirements[k].Type == QuestRequirementType.ITEM)
                        {
                            // Alternates share the Required boxes with the main set and stop once
                            // every box is filled.
                            Required[itemsFilled].gameObject.SetActive(true);
                            Required[itemsFilled].StaticItem = new StaticItem(bq.Quest.AlternateRequirements[i].Requirements[k].Item == null ? null : bq.Quest.AlternateRequirements[i].Requirements[k].Item.BaseItem);
                            if (bq.Quest.Status != QuestStatus.ACTIVE)
                            {
                                Required[itemsFilled].SetEnabled(false);
                                Required[itemsFilled].QuantityText.text = bq.Quest.AlternateRequirements[i].Requirements[k].Unlimited ? "???" : bq.Quest.AlternateRequirements[i].Requirements[k].Amount.ToString();
                            }
                            else
                            {
                                int quantity = bq.Quest.AlternateRequirements[i].Requirements[k].Unlimited ? bq.Quest.AlternateRequirements[i].Requirements[k].CurrentAmount : bq.Quest.CheckItemRequirement(bq.Quest.AlternateRequirements[i].Requirements[k]);
                                string maxQuantity = bq.Quest.AlternateRequirements[i].Requirements[k].Unlimited ? "???" : bq.Quest.AlternateRequirements[i].Requirements[k].Amount.ToString();
                                Required[itemsFilled].QuantityText.text = string.Format("{0}/{1}", quantity, maxQuantity);
                            }
                            Required[itemsFilled].ThisButton.interactable = true;
                            Required[itemsFilled].Update();
                            itemsFilled++;
                        }
                    }
                }
            }
            // ItemRequires is hidden when no item requirement took a slot and shown otherwise.
            if (itemsFilled == 0)
            {
                ItemRequires.SetActive(false);
                for (int i = 0; i < Required.Length; i++)
                {
                    Required[i].gameObject.SetActive(false);
                }
            }
            else
            {
                ItemRequires.SetActive(true);
            }

            // Unused slots are hidden and emptied so that nothing from a previously opened quest
            // remains.
            while (itemsFilled < Required.Length)
            {
                Required[itemsFilled].gameObject.SetActive(false);
                Required[itemsFilled].StaticItem = null;
                Required[itemsFilled].QuantityText.text = string.Empty;
                Required[itemsFilled].ThisButton.interactable = true;
                itemsFilled++;
            }

            // From here on, itemsFilled is reused as a plain loop counter.
            for (itemsFilled = 0; itemsFilled < _questRequiresTexts.Count; itemsFilled++)
            {
                Destroy(_questRequiresTexts[itemsFilled]);
            }
            _questRequiresTexts = new List<GameObject>();

            // Requirement description rows are inserted directly after ItemRequires in sibling
            // order, each after the one before, so they keep the requirements' order.
            int siblingIndex = ItemRequires.transform.GetSiblingIndex();
            for (itemsFilled = 0; itemsFilled < bq.Quest.Requirements.Count; itemsFilled++)
            {
                // A requirement gets a row only if it has a description and that description's
                // localized text is not blank.
                if (!string.IsNullOrWhiteSpace(bq.Quest.Requirements[itemsFilled].Description))
                {
                    // Relationship and turn-in descriptions take Amount as {0} and the first
                    // character's full name as {1}. Other types take Amount and CurrentAmount.
                    if (bq.Quest.Requirements[itemsFilled].Type == QuestRequirementType.RELATIONSHIP || bq.Quest.Requirements[itemsFilled].Type == QuestRequirementType.TURN_IN)
                    {
                        string desc = GameData.GetLocalizedQuestString(bq.Quest.Requirements[itemsFilled].Description);
                        if (!string.IsNullOrWhiteSpace(desc))
                        {
                            GameObject questRequiresText = Instantiate(QuestRequiresText, QuestDescriptionScrollContent.transform);
                            TextMeshProUGUI requirementText = questRequiresText.GetComponentInChildren<TextMeshProUGUI>();
                            requirementText.text = string.Format(desc, bq.Quest.Requirements[itemsFilled].Amount, bq.Quest.Requirements[itemsFilled].Characters[0].FullName);
                            _questRequiresTexts.Add(questRequiresText);
                            siblingIndex += 1;
                            requirementText.transform.SetSiblingIndex(siblingIndex);
                        }
                    }
                    else
                    {
                        string desc = GameData.GetLocalizedQuestString(bq.Quest.Requirements[itemsFilled].Description);
                        if (!string.IsNullOrWhiteSpace(desc))
                        {
                            GameObject questRequiresText = Instantiate(QuestRequiresText, QuestDescriptionScrollContent.transform);
                            TextMeshProUGUI requirementText = questRequiresText.GetComponentInChildren<TextMeshProUGUI>();
                            requirementText.text = string.Format(desc, bq.Quest.Requirements[itemsFilled].Amount, bq.Quest.Requirements[itemsFilled].CurrentAmount);
                            _questRequiresTexts.Add(questRequiresText);
                            siblingIndex += 1;
                            requirementText.transform.SetSiblingIndex(siblingIndex);
                        }
                    }
                }
            }

            for (itemsFilled = 0; itemsFilled < RewardOr.Length; itemsFilled++)
            {
                RewardOr[itemsFilled].gameObject.SetActive(false);
            }

            // Reward slots are filled again starting from slot 0.
            itemsFilled = 0;
            // HideRewards shows a single placeholder, item 4 from AllItemsById, with no amount and
            // no hover info, and hides every other slot.
            if (bq.Quest.HideRewards)
            {
                Reward[itemsFilled].gameObject.SetActive(true);
                Reward[itemsFilled].StaticItem = new StaticItem(BaseItem.AllItemsById[4L], null);
                Reward[itemsFilled].QuantityText.text = string.Empty;
                Reward[itemsFilled].HoverInfo = false;
                Reward[itemsFilled].Update();
                itemsFilled++;
                for (; itemsFilled < Reward.Length; itemsFilled++)
                {
                    Reward[itemsFilled].gameObject.SetActive(false);
                    Reward[itemsFilled].StaticItem = null;
                    Reward[itemsFilled].QuantityText.text = string.Empty;
                    Reward[itemsFilled].SetEnabled(false);
                }
            }
            else
            {
                // Only ITEM rewards take slots and they are shown disabled. The bound i <
                // Reward.Length applies to the reward index, not to the number of filled slots.
                for (int i = 0; i < bq.Quest.Rewards.Count && i < Reward.Length; i++)
                {
                    if (bq.Quest.Rewards[i].Type == QuestRewardType.ITEM)
                    {
                        Reward[itemsFilled].gameObject.SetActive(true);
                        Reward[itemsFilled].StaticItem = new StaticItem(bq.Quest.Rewards[i].Item == null ? null : bq.Quest.Rewards[i].Item.BaseItem);
                        Reward[itemsFilled].QuantityText.text = bq.Quest.Rewards[i].Amount.ToString();
                        Reward[itemsFilled].SetEnabled(false);
                        Reward[itemsFilled].HoverInfo = true;
                        Reward[itemsFilled].Update();
                        Reward[itemsFilled].ThisButton.interactable = true;
                        itemsFilled++;
                    }
                }
                while (itemsFilled < Reward.Length)
                {
                    Reward[itemsFilled].gameObject.SetActive(false);
                    Reward[itemsFilled].StaticItem = null;
                    Reward[itemsFilled].QuantityText.text = string.Empty;
                    Reward[itemsFilled].SetEnabled(false);
                    itemsFilled++;
                }
            }
            if (bq.QuestLength > 0)
            {
                GameData.DialogFormat dir = new GameData.DialogFormat();

                // Whole days by integer division, so a QuestLength of 2.5 times TICKS_IN_DAY gives
                // 2. Suppression of the plural is set only when the result is 1.
                long minutes = bq.QuestLength / SocialSimulator.Data.FarmTime.TICKS_IN_DAY;
                dir.SupressPluralize = minutes == 1;
                CompleteTime.text = string.Format(dir, GameData.GetLocalizedUIString("Quest - Time to Complete"), minutes, GameData.GetLocalizedCommonToken("Day"));
                CompleteTime.transform.parent.gameObject.SetActive(true);
            }
            else
            {
                CompleteTime.transform.parent.gameObject.SetActive(false);
            }

            // Accept and Reject show only while the offer is UNDECIDED. With CannotReject, Reject
            // is still shown but cannot be pressed.
            if (_currentMail.QuestStatus != MailQuestStatus.UNDECIDED)
            {
                RejectButton.gameObject.SetActive(false);
                AcceptButton.gameObject.SetActive(false);
            }
            else if (bq.CannotReject)
            {
                RejectButton.gameObject.SetActive(true);
                AcceptButton.gameObject.SetActive(true);
                RejectButton.interactable = false;
                // Switching the button off and on again refreshes its visual state after
                // interactable changes.
                RejectButton.enabled = false;
                RejectButton.enabled = true;
                // Up from Accept or Reject goes to the first reward if it is shown, else to the
                // first requirement, else to nothing.
                AcceptButton.navigation = new Navigation() { mode = Navigation.Mode.Explicit, selectOnRight = RejectButton, selectOnLeft = GetCurrentButton().Button, selectOnUp = Reward[0].gameObject.activeInHierarchy ? Reward[0].ThisButton : (Required[0].gameObject.activeInHierarchy ? Required[0].ThisButton : null)};
                RejectButton.navigation = new Navigation() { mode = Navigation.Mode.Explicit, selectOnLeft = AcceptButton, selectOnUp = Reward[0].gameObject.activeInHierarchy ? Reward[0].ThisButton : (Required[0].gameObject.activeInHierarchy ? Required[0].ThisButton : null) };
            }
            else
            {
                RejectButton.gameObject.SetActive(true);
                AcceptButton.gameObject.SetActive(true);
                RejectButton.interactable = true;
                RejectButton.enabled = false;
                RejectButton.enabled = true;
                AcceptButton.navigation = new Navigation() { mode = Navigation.Mode.Explicit, selectOnRight = RejectButton, selectOnLeft = GetCurrentButton().Button, selectOnUp = Reward[0].gameObject.activeInHierarchy ? Reward[0].ThisButton : (Required[0].gameObject.activeInHierarchy ? Required[0].ThisButton : null) };
                RejectButton.navigation = new Navigation() { mode = Navigation.Mode.Explicit, selectOnLeft = AcceptButton, selectOnUp = Reward[0].gameObject.activeInHierarchy ? Reward[0].ThisButton : (Required[0].gameObject.activeInHierarchy ? Required[0].ThisButton : null) };
            }

            RequirementTitle.SetActive(true);
            RewardPane.SetActive(true);
        }
        else if (_currentMail != mail && mail.MailType == MailType.FUNERAL)
        {
            // _currentMail is set before ClearAll in this branch, and the invitation panel is
            // activated afterwards.
            _currentMail = mail;
            UpdateCurrentButton();
            ClearAll();
            
            FuneralInvitation.gameObject.SetActive(true);
            QuestDetails.SetActive(true);

            this.FuneralInvitation.VillagerPortrait.Character = mail.Sender;

            // Scans every funeral for the sender. The value -1 means none was found and leaves the
            // date blank, and when several match, the last one enumerated wins.
            long dateTime = -1;
            foreach (KeyValuePair<long, Character> funeral in GameData.Instance.Funerals)
            {
                if (funeral.Value == mail.Sender)
                {
                    dateTime = funeral.Key;
                }
            }
            if (dateTime == -1)
            {
                this.FuneralInvitation.Date.text = string.Empty;
            }
            else
            {
                // The key is split into a month index (divided by 7, then by 3, modulo 4) and a
                // day (modulo 21, plus 1). For key 25: 25/7 = 3, 3/3 = 1, 1 % 4 = 1, so month
                // index 1, and 25 % 21 + 1 gives day 5.
                this.FuneralInvitation.Date.text =  string.Format(GameData.GetLocalizedUIString("Mail - Date and Time"), SeasonYearDisplay.GetLocalizedMonth(dateTime / 7L / 3L % 4L), dateTime % 21L + 1L, TimeDisplay.Format(GameData.Instance.ConfigData.SocialParameters.FuneralStartTime));
            }
        }
        else if (_currentMail != mail && mail.MailType == MailType.WEDDING)
        {
            _currentMail = mail;
            UpdateCurrentButton();
            ClearAll();

            WeddingInvitation.gameObject.SetActive(true);
            QuestDetails.SetActive(true);

            this.WeddingInvitation.VillagerPortrait1.Character = mail.Sender;
            // Concerns[0] appears in the second portrait, so wedding mail needs at least one entry
            // in Concerns.
            this.WeddingInvitation.VillagerPortrait2.Character = mail.Concerns[0];

            long dateTime = -1;
            // A wedding matches when its first character is the sender or its second is
            // Concerns[0]. As with funerals, the last match wins.
            foreach (KeyValuePair<long, System.Tuple<Character, Character>> wedding in GameData.Instance.Weddings)
            {
                if (wedding.Value.Item1 == mail.Sender || wedding.Value.Item2 == mail.Concerns[0])
                {
                    dateTime = wedding.Key;
                }
            }

            if (dateTime == -1)
            {
                this.WeddingInvitation.Date.text = string.Empty;
            }
            else
            {
                this.WeddingInvitation.Date.text = string.Format(GameData.GetLocalizedUIString("Mail - Date and Time"), SeasonYearDisplay.GetLocalizedMonth(dateTime / 7L / 3L % 4L), dateTime % 21L + 1L, TimeDisplay.Format(GameData.Instance.ConfigData.SocialParameters.WeddingStartTime));
            }
            // The subtitle is formatted with DialogFormat, using the player's gender string as its
            // argument.
            this.WeddingInvitation.Subtitle.text = string.Format(new GameData.DialogFormat(), GameData.GetLocalizedUIString("Mail - Wedding - Subtitle"), GameData.GenderString[GameData.Instance.PlayerCharacter.Gender]);
        }
        else if (_currentMail != mail && mail.MailType == MailType.HALLOWEEN)
        {
            _currentMail = mail;
            UpdateCurrentButton();
            ClearAll();

            HalloweenInvite.gameObject.SetActive(true);
            // Festival letters show a month, day and time from literal values, not from the mail's
            // own Date.
            HalloweenInviteDate.text = string.Format(GameData.GetLocalizedUIString("Mail - Date and Time"), SeasonYearDisplay.GetLocalizedMonth(2), 13, TimeDisplay.Format(61200));

            QuestDetails.SetActive(true);
        }
        else if (_currentMail != mail && mail.MailType == MailType.FISHING)
        {
            _currentMail = mail;
            UpdateCurrentButton();
            ClearAll();

            FishingInvite.gameObject.SetActive(true);
            FishingInviteDate.text = string.Format(GameData.GetLocalizedUIString("Mail - Date and Time"), SeasonYearDisplay.GetLocalizedMonth(0), 13, TimeDisplay.Format(28800));
            
            QuestDetails.SetActive(true);
        }
        else if (_currentMail != mail && mail.MailType == MailType.WINTER_GALA)
        {
            _currentMail = mail;
            UpdateCurrentButton();
            ClearAll();

            WinterGalaInvite.gameObject.SetActive(true);
            WinterGalaDate.text = string.Format(GameData.GetLocalizedUIString("Mail - Date and Time"), SeasonYearDisplay.GetLocalizedMonth(3), 12, TimeDisplay.Format(61200));

            QuestDetails.SetActive(true);
            // The button is usable only when Winter Gala data exists, has not been accepted yet
            // and is not past due.
            WinterGalaAcceptButton.interactable = GameData.Instance != null && GameData.Instance.WinterGalaData != null && !GameData.Instance.WinterGalaData.Accepted && !GameData.Instance.WinterGalaData.PastDue;
            // The same off-and-on toggle as for Reject, refreshing the visuals after interactable
            // is set.
            WinterGalaAcceptButton.enabled = false;
            WinterGalaAcceptButton.enabled = true;

            // Label priority is accepted first, then too late (also used when the data is
            // missing), otherwise the plain yes label.
            if (GameData.Instance != null && GameData.Instance.WinterGalaData != null && GameData.Instance.WinterGalaData.Accepted)
            {
                WinterGalaAcceptButtonText.text = GameData.GetLocalizedUIString("Winter Gala - Accepted Button");
            }
            else if (GameData.Instance == null || GameData.Instance.WinterGalaData == null || GameData.Instance.WinterGalaData.PastDue)
            {
                WinterGalaAcceptButtonText.text = GameData.GetLocalizedUIString("Winter Gala - Too Late Button");
            }
            else
            {
                WinterGalaAcceptButtonText.text = GameData.GetLocalizedUIString("Yes Button");
            }
        }
        else if (_currentMail != mail && mail.MailType == MailType.CRAFTING_CONTEST)
        {
            _currentMail = mail;
            UpdateCurrentButton();
            ClearAll();

            CraftingContestDate.text = string.Format(GameData.GetLocalizedUIString("Mail - Date and Time"), SeasonYearDisplay.GetLocalizedMonth(3), 6, TimeDisplay.Format(32400));

            CraftingContestInvite.gameObject.SetActive(true);
            QuestDetails.SetActive(true);
        }
        else if (_currentMail != mail && mail.MailType == MailType.LANTERN_FESTIVAL)
        {
            _currentMail = mail;
            UpdateCurrentButton();
            ClearAll();

            LanternFestivalInvite.gameObject.SetActive(true);
            LanternFestivalDate.text = string.Format(GameData.GetLocalizedUIString("Mail - Date and Time"), SeasonYearDisplay.GetLocalizedMonth(3), 21, TimeDisplay.Format(72000));
            QuestDetails.SetActive(true);
        }
        else if (_currentMail != mail && mail.MailType == MailType.FALL_FESTIVAL)
        {
            _currentMail = mail;
            UpdateCurrentButton();
            ClearAll();

            FallFestivalInvite.gameObject.SetActive(true);
            FallFestivalDate.text = string.Format(GameData.GetLocalizedUIString("Mail - Date and Time"), SeasonYearDisplay.GetLocalizedMonth(2), 20, TimeDisplay.Format(32400));

            QuestDetails.SetActive(true);
        }
        else if (_currentMail != mail && mail.MailType == MailType.BAKE_OFF)
        {
            _currentMail = mail;
            UpdateCurrentButton();
            ClearAll();

            BakeOffInvite.gameObject.SetActive(true);
            BakeOffDate.text = string.Format(GameData.GetLocalizedUIString("Mail - Date and Time"), SeasonYearDisplay.GetLocalizedMonth(1), 13, TimeDisplay.Format(39600));

            QuestDetails.SetActive(true);
        }
        else if (_currentMail != mail && mail.MailType == MailType.WITCH_COVEN)
        {
            _currentMail = mail;
            UpdateCurrentButton();
            ClearAll();

            WitchCovenInvite.gameObject.SetActive(true);
            // The Witch Coven letter shows only a time, with no month or day.
            WitchCovenDate.text = string.Format(GameData.GetLocalizedUIString("Mail - Witch Coven - Time"), TimeDisplay.Format(82800));
            WitchCovenDescription.text = string.Format(new GameData.DialogFormat(), GameData.GetLocalizedUIString("Mail - Witch Coven - Description"), GameData.GenderString[GameData.Instance.PlayerCharacter.Gender]);
            QuestDetails.SetActive(true);
        }
        else if (_currentMail != mail && mail.MailType == MailType.RICKETT)
        {
            _currentMail = mail;
            UpdateCurrentButton();
            ClearAll();

            RickettMail.gameObject.SetActive(true);

            QuestDetails.SetActive(true);
            RickettMailTitle.text = GameData.GetLocalizedMail(mail.Title);
            // The date is split with integer division. The quotient of Date / 7257600 gives the
            // year, and (Date % 1814400) / TICKS_IN_DAY + 1 gives a 1-based day. For example,
            // Date % 1814400 equal to 0 gives day 1.
            string seasons = SeasonYearDisplay.GetLocalizedMonth((mail.Date % 7257600L) / 1814400L);
            long year = mail.Date / 7257600L;
            long days = (mail.Date % 1814400L) / FarmTime.TICKS_IN_DAY + 1;
            RickettMailDate.text = string.Format("{0} {1} - {2}", seasons, days, year);
            RickettGift.gameObject.SetActive(true);
            // The gift is Items[0], so this mail needs at least one item. The slot is shown
            // disabled once Item3 marks the gift as collected.
            RickettGift.StaticItem = mail.Items[0].Item1;
            RickettGift.QuantityText.text = mail.Items[0].Item2.ToString();
            RickettGift.SetEnabled(!mail.Items[0].Item3);
            RickettGift.HoverInfo = true;
            RickettGift.Update();

            // A click runs CollectRickett, which does nothing once Items[0] has been collected.
            RickettGift.ThisButton.onClick.AddListener(delegate { CollectRickett(); });
        }
        else if (_currentMail != mail)
        {
            // Any other mail is shown as a plain letter with its date, message, sender portrait
            // and attached items.
            ClearAll();
            LetterBack.SetActive(true);
            QuestDetails.SetActive(true);
            _currentMail = mail;
            UpdateCurrentButton();
            QuestContent.SetActive(true);
            QuestTitle.text = GameData.GetLocalizedMail(mail.Title);
            // The date is split the same way as for the Rickett letter.
            string seasons = SeasonYearDisplay.GetLocalizedMonth((mail.Date % 7257600L) / 1814400L);
            long year = mail.Date / 7257600L;
            long days = (mail.Date % 1814400L) / FarmTime.TICKS_IN_DAY + 1;
            QuestDate.text = string.Format("{0} {1} - {2}", seasons, days, year);
            // The message text takes the player's full name as {0} and the sender's full name as
            // {1}, or an empty string when there is no Sender.
            QuestDescription.text = string.Format(GameData.GetLocalizedMail(mail.Message), GameData.Instance.PlayerCharacter.FullName, mail.Sender == null ? string.Empty : mail.Sender.FullName);
            SetQuestLines();
            Portrait.Character = mail.Sender;
            // Requirement areas left over from a quest are hidden and its description rows
            // destroyed, since a letter has no requirements.
            ItemRequires.SetActive(false);

            for (int i = 0; i < Required.Length; i++)
            {
                Required[i].gameObject.SetActive(false);
            }

            for (int i = 0; i < _questRequiresTexts.Count; i++)
            {
                Destroy(_questRequiresTexts[i]);
            }
            _questRequiresTexts.Clear();

            CompleteTime.transform.parent.gameObject.SetActive(false);

            for (int i = 0; i < RewardOr.Length; i++)
            {
                RewardOr[i].gameObject.SetActive(false);
            }

            for (int i = 0; i < Reward.Length; i++)
            {
                Reward[i].gameObject.SetActive(false);
            }

            // Attached items fill Reward slots at the same index they have in mail.Items. Items
            // past Reward.Length are not shown.
            if (mail.Items == null || mail.Items.Length == 0)
            {
                RewardPane.SetActive(false);
            }
            else
            {
                RewardPane.SetActive(true);
                int j = 0;
                for (j = 0; j < mail.Items.Length; j++)
                {
                    if (j < Reward.Length)
                    {
                        Reward[j].gameObject.SetActive(true);
                        Reward[j].StaticItem = mail.Items[j].Item1;
                        Reward[j].QuantityText.text = mail.Items[j].Item2.ToString();
                        // Items already collected (Item3 true) are shown disabled.
                        Reward[j].SetEnabled(!mail.Items[j].Item3);
                        Reward[j].HoverInfo = true;
                        Reward[j].Update();

                        // k copies j so each listener keeps its own index. Capturing j directly
                        // would give every listener the loop's final value.
                        int k = j;
                        // Listeners from a previously shown letter are removed first, and the
                        // _currentMail check ignores clicks after another mail has been opened.
                        Reward[j].ThisButton.onClick.RemoveAllListeners();
                        Reward[j].ThisButton.onClick.AddListener(delegate { if (_currentMail == mail) CollectItem(k); });
                    }
                    else
                        break;
                }
                
                for (; j < Reward.Length; j++)
                {
                    Reward[j].gameObject.SetActive(false);
                    Reward[j].StaticItem = null;
                    Reward[j].QuantityText.text = string.Empty;
                    Reward[j].SetEnabled(false);
                }
            }
        }
        else
        {
            // Clicking the mail that is already open closes the details.
            SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.MENU_CLOSE);
            _currentMail = null;
            ClearAll();
        }
        UpdateNavigation();
    }

    /// <summary>
    /// Hides every invitation panel, the letter background and QuestDetails, and callers then
    /// activate what they need. RewardPane, QuestContent and the Accept and Reject buttons are not
    /// changed here.
    /// </summary>
    private void ClearAll()
    {
        this.FuneralInvitation.gameObject.SetActive(false);
        this.WeddingInvitation.gameObject.SetActive(false);
        HalloweenInvite.gameObject.SetActive(false);
        FishingInvite.gameObject.SetActive(false);
        RequirementTitle.SetActive(false);
        LetterBack.SetActive(false);
        QuestDetails.SetActive(false);
        WinterGalaInvite.SetActive(false);
        CraftingContestInvite.SetActive(false);
        LanternFestivalInvite.SetActive(false);
        FallFestivalInvite.SetActive(false);
        BakeOffInvite.SetActive(false);
        WitchCovenInvite.SetActive(false);
        RickettMail.SetActive(false);
    }

    /// <summary>
    /// Marks the active tab: UnreadTab is coloured active for the second list and ReadTab for the
    /// first.
    /// </summary>
    private void UpdateButtons()
    {
        UnreadTab.colors = SecondTab ? ActiveButton : InactiveButton;
        ReadTab.colors = !SecondTab ? ActiveButton : InactiveButton;
    }

    /// <summary>
    /// Moves attachment index into the player's inventory, adding to any existing stack, for
    /// example 3 held plus 2 attached makes 5. Tuples cannot be changed, so the entry is replaced
    /// with a copy whose Item3 is true. Later clicks on the same item do nothing.
    /// </summary>
    private void CollectItem(int index)
    {
        if (!_currentMail.Items[index].Item3)
        {
            SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.ITEM_DROP);
            Dictionary<StaticItem, int> playerInventory = GameData.Instance.PlayerCharacter.Inventory;
            if (playerInventory.ContainsKey(_currentMail.Items[index].Item1))
            {
                playerInventory[_currentMail.Items[index].Item1] += _currentMail.Items[index].Item2;
            }
            else
            {
                playerInventory[_currentMail.Items[index].Item1] = _currentMail.Items[index].Item2;
            }
            GameData.Instance.UpdatePlayerInventory();
            _currentMail.Items[index] = new System.Tuple<StaticItem, int, bool>(_currentMail.Items[index].Item1, _currentMail.Items[index].Item2, true);
            // Reward[index] matches mail.Items[index] because ShowMailDetails filled the slots by
            // the same index.
            Reward[index].SetEnabled(false);
            GetCurrentButton().Button.Select();
            // Refreshing the entry drops the item-attached status once nothing is left to collect.
            UpdateCurrentButton();
        }
    }

    /// <summary>
    /// Works like CollectItem for the single gift at Items[0], updating RickettGift instead of a
    /// reward slot.
    /// </summary>
    private void CollectRickett()
    {
        if (!_currentMail.Items[0].Item3)
        {
            SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.ITEM_DROP);
            Dictionary<StaticItem, int> playerInventory = GameData.Instance.PlayerCharacter.Inventory;
            if (playerInventory.ContainsKey(_currentMail.Items[0].Item1))
            {
                playerInventory[_currentMail.Items[0].Item1] += _currentMail.Items[0].Item2;
            }
            else
            {
                playerInventory[_currentMail.Items[0].Item1] = _currentMail.Items[0].Item2;
            }
            GameData.Instance.UpdatePlayerInventory();
            _currentMail.Items[0] = new System.Tuple<StaticItem, int, bool>(_currentMail.Items[0].Item1, _currentMail.Items[0].Item2, true);
            RickettGift.SetEnabled(false);
            GetCurrentButton().Button.Select();
            UpdateCurrentButton();
        }
    }
}
