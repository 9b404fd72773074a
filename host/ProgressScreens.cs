// The screens of quests and mail, skills, the collection book and the town projects, as their
// prefabs hold them: list rows, item slots, the calendar's day boxes and the panels the code hides.
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    // Item slots of a quest's requirements and of its rewards.
    private const int QuestSlots = 3;
    // The calendar's month: three weeks of seven days.
    private const int CalendarDays = 21;

    // The quest board and the month calendar (the calendar overlay is a board without quests).
    private static void BuildQuestBoard(QuestBoard board)
    {
        board.QuestButtonPrefab = ListRow<QuestButton>("QuestButton", row => row.Button = row.GetComponent<Button>());
        Lays(board.QuestItems, -750f, 400f);
        board.Required = Views<TradeItemBox>("Required", board.transform, QuestSlots).Select(Hovering).ToArray();
        board.RequiredOr = Views<TextMeshProUGUI>("RequiredOr", board.transform, QuestSlots);
        board.Reward = Views<TradeItemBox>("Reward", board.transform, QuestSlots).Select(Hovering).ToArray();
        board.RewardOr = Views<TextMeshProUGUI>("RewardOr", board.transform, QuestSlots);
        QuestParts(board.CompleteTime, board.QuestRequiresText);
        RectTransform month = View<RectTransform>("Month", board.transform);
        for (int day = 0; day < CalendarDays; day++)
        {
            Button box = View<Button>("DayBox" + day, month);
            View<RectTransform>("Icons", box.transform);
            // A week a row, its seven days side by side (a box is 100 wide).
            ((RectTransform)box.transform).anchoredPosition = new Vector2((day % 7 - 3) * 100f, (1 - day / 7) * 100f);
        }
        // Below the month: the request's boxes, its giver, Accept and Reject.
        Grid(-300f, -250f, 6, board.Required.Concat(board.Reward).ToArray());
        Grid(-300f, -400f, 3, board.Portrait, board.AcceptButton, board.RejectButton);
        if (board.gameObject.name == "CalenderOverlay")
        {
            board.IsCalenderOverlay = true;
            Object.DestroyImmediate(board.QuestDetails);
            board.QuestDetails = null;
            Backdrop(board);
        }
    }

    private static void BuildMailboxOverlay(MailboxOverlay mailbox)
    {
        mailbox.QuestButtonPrefab = ListRow<MailButton>("MailButton", row => row.Button = row.GetComponent<Button>());
        Lays(mailbox.QuestItems, -750f, 400f);
        Grid(-550f, 400f, 2, mailbox.UnreadTab, mailbox.ReadTab);
        // The quest's required boxes, their "or" labels, its requirement texts and its time panel
        // are in the letter's content, the reward boxes in the reward pane on the letter.
        mailbox.Required = Views<TradeItemBox>("Required", mailbox.QuestContent.transform, QuestSlots).Select(Hovering).ToArray();
        mailbox.RequiredOr = Views<TextMeshProUGUI>("RequiredOr", mailbox.QuestContent.transform, QuestSlots);
        mailbox.Reward = Views<TradeItemBox>("Reward", mailbox.RewardPane.transform, QuestSlots).Select(Hovering).ToArray();
        mailbox.RewardOr = Views<TextMeshProUGUI>("RewardOr", mailbox.RewardPane.transform, QuestSlots);
        mailbox.CompleteTime.transform.SetParent(mailbox.QuestContent.transform);
        QuestParts(mailbox.CompleteTime, mailbox.QuestRequiresText);
        mailbox.QuestDescriptionScrollContent.transform.SetParent(mailbox.QuestContent.transform);
        mailbox.ItemRequires.transform.SetParent(mailbox.QuestDescriptionScrollContent.transform);
        mailbox.QuestRequiresText.transform.SetParent(mailbox.QuestDescriptionScrollContent.transform);
        // A page's parts are on its page and hide with it: the letter's on the letter, an
        // invitation's on the invitation, the Rickett letter's on that letter.
        mailbox.QuestContent.transform.SetParent(mailbox.LetterBack.transform);
        mailbox.RewardPane.transform.SetParent(mailbox.LetterBack.transform);
        mailbox.QuestTitle.transform.SetParent(mailbox.QuestContent.transform);
        mailbox.QuestDate.transform.SetParent(mailbox.QuestContent.transform);
        mailbox.QuestDescription.transform.SetParent(mailbox.QuestContent.transform);
        mailbox.Portrait.transform.SetParent(mailbox.QuestContent.transform);
        mailbox.HalloweenInviteDate.transform.SetParent(mailbox.HalloweenInvite.transform);
        mailbox.FishingInviteDate.transform.SetParent(mailbox.FishingInvite.transform);
        mailbox.WinterGalaDate.transform.SetParent(mailbox.WinterGalaInvite.transform);
        mailbox.WinterGalaAcceptButton.transform.SetParent(mailbox.WinterGalaInvite.transform);
        mailbox.WinterGalaAcceptButtonText.transform.SetParent(mailbox.WinterGalaAcceptButton.transform);
        mailbox.CraftingContestDate.transform.SetParent(mailbox.CraftingContestInvite.transform);
        mailbox.LanternFestivalDate.transform.SetParent(mailbox.LanternFestivalInvite.transform);
        mailbox.FallFestivalDate.transform.SetParent(mailbox.FallFestivalInvite.transform);
        mailbox.BakeOffDate.transform.SetParent(mailbox.BakeOffInvite.transform);
        mailbox.WitchCovenDate.transform.SetParent(mailbox.WitchCovenInvite.transform);
        mailbox.WitchCovenDescription.transform.SetParent(mailbox.WitchCovenInvite.transform);
        mailbox.RickettMailTitle.transform.SetParent(mailbox.RickettMail.transform);
        mailbox.RickettMailDate.transform.SetParent(mailbox.RickettMail.transform);
        mailbox.RickettGift.transform.SetParent(mailbox.RickettMail.transform);
        // The pages and their parts lie in the details pane, which the close and a new list hide.
        foreach (GameObject page in new[] { mailbox.LetterBack, mailbox.FuneralInvitation.gameObject, mailbox.WeddingInvitation.gameObject, mailbox.HalloweenInvite, mailbox.FishingInvite,
            mailbox.WinterGalaInvite, mailbox.CraftingContestInvite, mailbox.LanternFestivalInvite, mailbox.FallFestivalInvite, mailbox.BakeOffInvite, mailbox.WitchCovenInvite,
            mailbox.RickettMail, mailbox.RequirementTitle, mailbox.AcceptButton.gameObject, mailbox.RejectButton.gameObject })
        {
            page.transform.SetParent(mailbox.QuestDetails.transform);
        }
        // Each page's parts in a row of their own below the letter's text, Accept and Reject right of them.
        Grid(-300f, -250f, 7, mailbox.Required.Concat(mailbox.Reward).Append<Component>(mailbox.Portrait).ToArray());
        Grid(-300f, -250f, 3, mailbox.FuneralInvitation.VillagerPortrait, mailbox.FuneralInvitation.YesButton, mailbox.FuneralInvitation.NoButton);
        Grid(-300f, -250f, 4, mailbox.WeddingInvitation.VillagerPortrait1, mailbox.WeddingInvitation.VillagerPortrait2, mailbox.WeddingInvitation.YesButton, mailbox.WeddingInvitation.NoButton);
        Grid(-300f, -250f, 1, mailbox.WinterGalaAcceptButton);
        Grid(-300f, -250f, 1, mailbox.RickettGift);
        Grid(500f, -400f, 2, mailbox.AcceptButton, mailbox.RejectButton);
    }

    // A villager's quest as the speech bubble shows it.
    private static void BuildQuestDescriptionOverlay(QuestDescriptionOverlay overlay)
    {
        overlay.Required = Views<TradeItemBox>("Required", overlay.transform, QuestSlots).Select(Hovering).ToArray();
        overlay.RequiredOr = Views<TextMeshProUGUI>("RequiredOr", overlay.transform, QuestSlots);
        overlay.Reward = Views<TradeItemBox>("Reward", overlay.transform, QuestSlots).Select(Hovering).ToArray();
        overlay.RewardOr = Views<TextMeshProUGUI>("RewardOr", overlay.transform, QuestSlots);
        QuestParts(overlay.CompleteTime, overlay.QuestRequiresText);
        // Below its text: the request's boxes, its giver, Accept and Reject.
        Grid(-300f, -250f, 6, overlay.Required.Concat(overlay.Reward).ToArray());
        Grid(-300f, -400f, 3, overlay.Portrait, overlay.AcceptButton, overlay.RejectButton);
    }

    // The quest log, the tabbed menu's quests page.
    private static void BuildQuestOverlay(QuestOverlay log)
    {
        log.QuestListPrefab = ListRow<QuestButton>("QuestButton", row => row.Button = row.GetComponent<Button>());
        log.Required = Views<TradeItemBox>("Required", log.transform, QuestSlots).Select(Hovering).ToArray();
        log.RequiredOr = Views<TextMeshProUGUI>("RequiredOr", log.transform, QuestSlots);
        log.Reward = Views<TradeItemBox>("Reward", log.transform, QuestSlots).Select(Hovering).ToArray();
        log.RewardOr = Views<TextMeshProUGUI>("RewardOr", log.transform, QuestSlots);
        View<TextMeshProUGUI>("Text", log.QuestRequiresText.transform);
        // Its tabs above the list on its left; the quest's giver, boxes and mail button below.
        Grid(-800f, 200f, 2, log.ActiveTab, log.CompletedTab);
        Grid(-300f, -250f, 6, log.Required.Concat(log.Reward).ToArray());
        Grid(-300f, -400f, 2, log.Portrait, log.MailQuestButton);
    }

    // The level-up dialog: its two perk choices.
    private static void BuildSkillUpDialog(SkillUpDialog dialog)
    {
        dialog.Perks = PerkChoices(dialog.SkillChoiceDialog.transform);
        dialog.Colors = new ColorBlock[2];
        Menu(dialog, dialog.Perks[0].Button, dialog.Perks[1].Button, dialog.ConfirmButton);
    }

    // The perk dialog: its two perk choices, over its backdrop (a click beside it closes it).
    private static void BuildSkillPerkDialog(SkillPerkDialog dialog)
    {
        DialogBackdrop(dialog.BackgroundButton);
        dialog.Perks = PerkChoices(dialog.transform);
        dialog.Colors = new ColorBlock[2];
        Menu(dialog, dialog.Perks[0].Button, dialog.Perks[1].Button, dialog.YesButton);
    }

    private static SkillPerkUI[] PerkChoices(Transform parent)
    {
        return Enumerable.Range(0, 2).Select(i =>
        {
            Button button = View<Button>("Perk" + i, parent);
            return new SkillPerkUI
            {
                Button = button,
                Image = View<Image>("Image", button.transform),
                Text = View<TextMeshProUGUI>("Description", button.transform)
            };
        }).ToArray();
    }

    // The family page's skills: a row for each skill, in the order of the skills' perk ids, with
    // its level and experience bars and its two perk boxes.
    private static readonly string[] Skills = { "Farming", "Foraging", "Fishing", "Social", "Crafting", "Cooking" };

    private static void BuildSkillsPage(SkillsPage page)
    {
        page.Infos = Enumerable.Range(0, Skills.Length).Select(skill =>
        {
            RectTransform row = View<RectTransform>(Skills[skill], page.transform);
            return new SkillPageInfo
            {
                SkillName = Skills[skill],
                SkillLevel = View<RectTransform>("Level", row),
                SkillExperience = View<RectTransform>("Experience", row),
                Boxes = Enumerable.Range(0, 2).Select(level => PerkBox(row, skill, level)).ToArray()
            };
        }).ToArray();
        // A skill a row, its two perk boxes side by side.
        Grid(200f, 300f, 2, page.Infos.SelectMany(info => info.Boxes).ToArray());
    }

    private static SkillPerkBox PerkBox(Transform row, int skill, int level)
    {
        SkillPerkBox box = View<SkillPerkBox>("Perk" + level, row);
        box.SkillIndex = skill;
        box.PerkLevel = level;
        box.RectTransform = (RectTransform)box.transform;
        // The box is its own button, so that a click on it (or A, while it is selected) reaches
        // the box's own handlers too.
        Object.DestroyImmediate(box.Button.gameObject);
        box.Button = SceneObjects.Add<Button>(box.gameObject, button => button.image = SceneObjects.Add<Image>(box.gameObject));
        return box;
    }

    // The altar's screen: a requirement panel (a button and its line) is copied from its prefab
    // for each of the pillar's requirements.
    private static void BuildPillarScreen(PillarScreen screen)
    {
        Object.DestroyImmediate(screen.PillarPanel.gameObject);
        screen.PillarPanel = PrefabView<PillarPanel>("PillarPanel");
    }

    // The three blessing cards, each with its text, its image and a villager's portrait.
    private static void BuildBlessingDialog(BlessingDialog dialog)
    {
        dialog.Cards = Enumerable.Range(0, 3).Select(i =>
        {
            Button button = View<Button>("Card" + i, dialog.transform);
            GameObject portrait = View<RectTransform>("Portrait", button.transform).gameObject;
            return new BlessingCard
            {
                Button = button,
                Text = View<TextMeshProUGUI>("Description", button.transform),
                Image = View<Image>("Image", button.transform),
                PortraitGO = portrait,
                Portrait = View<VillagerPortrait>("VillagerPortrait", portrait.transform)
            };
        }).ToArray();
        Menu(dialog, dialog.Cards.Select(card => card.Button).ToArray());
    }

    // The tutorial page: a button for each section of the guide, and the section's page that the
    // scroll view shows.
    private static readonly string[] TutorialSections = { "Farming", "Villagers", "Quests", "Festivals" };

    private static void BuildTutorialTab(TutorialTab tab)
    {
        tab.Sections = TutorialSections.Select(name => new TutorialSectionInfo
        {
            Button = View<Button>(name + "Button", tab.ButtonsScroll.transform),
            Section = View<RectTransform>(name, tab.Scroll.transform).gameObject
        }).ToArray();
        // The section buttons in a column on the page's left.
        Grid(-800f, 200f, 1, tab.Sections.Select(section => section.Button).ToArray());
    }

    // The time-to-complete line sits in a panel that the screen hides; a requirement's line of
    // text is a copy of a row holding its text.
    private static void QuestParts(TextMeshProUGUI completeTime, GameObject requiresText)
    {
        completeTime.transform.SetParent(View<RectTransform>("CompleteTimePanel", completeTime.transform.parent));
        View<TextMeshProUGUI>("Text", requiresText.transform);
    }

    // A list row prefab: a button that also holds the row's view.
    private static GameObject ListRow<T>(string name, System.Action<T> setup) where T : Component
    {
        GameObject row = new GameObject(name);
        row.SetActive(false);
        row.AddComponent<RectTransform>();
        SceneObjects.Add<Image>(row);
        Button button = SceneObjects.Add<Button>(row);
        button.image = row.GetComponent<Image>();
        T view = (T)AddComponent(row, typeof(T));
        SceneObjects.FillDefaults(view);
        setup(view);
        Whole(view);
        EngineLoop.MakeAsset(row);
        row.SetActive(true);
        return row;
    }
}
