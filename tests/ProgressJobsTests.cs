using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;
using static JobSteps;

// Group F (quests and mail, skills and perks, the collection book and calendar, town projects),
// each played on a new game through the world objects and screens that the game holds.
[Collection("Engine")]
public class ProgressJobsTests
{
    private const long Bread = 9204;
    private const long Nails = 9202;
    private const long BlastingPowder = 25283;

    // With the mouse alone, the player takes a request at the quest board: its row, then Accept.
    [Fact]
    public void TheMouseAcceptsARequestOnTheQuestBoard()
    {
        using (GameRun run = GameRun.NewGame())
        {
            GameData game = run.Game;
            RunToNextDay(run);
            run.RunUntil(() => !game.Sleeping, 3000);
            QuestBoard board = game.QuestBoard;
            Click(run, WorldObject(25), () => board.gameObject.activeSelf);
            MouseClick(run, QuestRow(board.QuestItems, "Bread for the Shop"));
            MouseClick(run, board.AcceptButton);
            Assert.Single(game.Quests, quest => quest.BaseId == 9701);
            Assert.Empty(run.Thrown);
        }
    }

    // The night posts the data's board quests; the player takes one at the quest board, turns
    // another down, and brings the first one's bread to its giver for the reward. Its experience
    // brings the social skill to level five: the next morning the skill-up dialog offers two
    // perks, left for later and taken at the skills page's perk box.
    [Fact]
    public void ABoardQuestTurnedInToItsGiverPaysItsRewardAndItsExperienceBringsAPerkChoiceNextMorning()
    {
        using (GameRun run = GameRun.NewGame())
        {
            GameData game = run.Game;
            RunToNextDay(run);
            run.RunUntil(() => !game.Sleeping, 3000);
            Give(run, Bread, 2);
            QuestBoard board = game.QuestBoard;

            Click(run, WorldObject(25), () => board.gameObject.activeSelf);
            Assert.Equal(2, board.QuestItems.Cast<Transform>().Count());
            Press(QuestRow(board.QuestItems, "Nails for the Forge"));
            Press(board.RejectButton);
            Button row = QuestRow(board.QuestItems, "Bread for the Shop");
            Press(row);
            Assert.True(board.QuestDetails.activeSelf);
            Assert.Equal("Two loaves, please.", board.QuestDescription.text);
            Assert.Equal("2/2", board.Required[0].QuantityText.text);
            Press(board.AcceptButton);
            Quest errand = Assert.Single(game.Quests, quest => quest.BaseId == 9701);
            Assert.Empty(game.BoardQuests);
            Assert.Equal(0, board.QuestItems.Cast<Transform>().Count());
            Press(board.CancelButtons[0]);
            Assert.False(board.gameObject.activeSelf);
            Assert.False(game.MenuOpen);

            SpeechBubble2 bubble = TalkTo(run, "Ben Marsh");
            Press(Choice(bubble, "Dialog - Turn in Quest"));
            Press(bubble.CloseButton);

            Assert.Empty(run.Thrown);
            Assert.Equal(QuestStatus.COMPLETED, errand.Status);
            Assert.Equal(0, Count(game, Bread));
            Assert.Equal(3, Count(game, Nails));

            SkillUpDialog skillUp = game.SkillUpDialog;
            Assert.False(skillUp.gameObject.activeSelf);
            RunToNextDay(run);
            run.RunUntil(() => skillUp.gameObject.activeSelf || run.Thrown.Count > 0, 3000);
            Assert.True(skillUp.gameObject.activeSelf);
            Assert.True(skillUp.SkillChoiceDialog.activeSelf);
            Assert.False(skillUp.DefaultDialog.activeSelf);
            run.RunFrames(1);
            // The player closes it without a pick.
            Press(skillUp.ConfirmButton);
            Assert.False(skillUp.gameObject.activeSelf);
            Assert.Empty(game.SkillPerks);

            // The family page's skills, opened with the pad (down from its tab through the
            // wardrobe, the belt and the lure's button below it to the skills button, right to the
            // calendar button and back, and A), show the social level; its first perk box, whose
            // perk is still to be taken, clicked, opens the perk dialog with the same two perks, and the one
            // picked is kept.
            UsePad(run);
            Press("<Keyboard>/f");
            run.RunFrames(2);
            FamilyTab family = game.TabbedMenu.Tabs[1].GetComponent<FamilyTab>();
            for (int i = 0; i < 5; i++)
            {
                PadMove(new Vector2(0f, -1f));
            }
            Assert.Same(family.LureButton.gameObject, EventSystem.current.currentSelectedGameObject);
            PadMove(new Vector2(0f, -1f));
            Assert.Same(family.SkillButton.gameObject, EventSystem.current.currentSelectedGameObject);
            PadMove(new Vector2(1f, 0f));
            Assert.Same(family.CalenderButton.gameObject, EventSystem.current.currentSelectedGameObject);
            PadMove(new Vector2(-1f, 0f));
            InputSystem.PressControl("<Gamepad>/buttonSouth");
            run.RunFrames(1);
            Assert.True(family.SkillOverlay.activeSelf);
            SkillPageInfo social = family.SkillsPage.Infos.Single(info => info.SkillName == "Social");
            Assert.Equal(0.5f, social.SkillLevel.localScale.y);
            MouseClick(run, social.Boxes[1]);
            SkillPerkDialog dialog = game.SkillPerkDialog;
            Assert.False(dialog.gameObject.activeSelf);
            MouseClick(run, social.Boxes[0]);
            Assert.True(dialog.gameObject.activeSelf);
            // With the pad, the first perk is selected; a move right goes to the second, which A
            // picks, and another to Yes, which A presses.
            UsePad(run);
            run.RunFrames(1);
            Assert.Same(dialog.Perks[0].Button.gameObject, EventSystem.current.currentSelectedGameObject);
            PadMove(new Vector2(1f, 0f));
            InputSystem.PressControl("<Gamepad>/buttonSouth");
            run.RunFrames(1);
            PadMove(new Vector2(1f, 0f));
            Assert.Same(dialog.YesButton.gameObject, EventSystem.current.currentSelectedGameObject);
            InputSystem.PressControl("<Gamepad>/buttonSouth");
            Assert.Empty(run.Thrown);
            Assert.False(dialog.gameObject.activeSelf);
            Assert.Equal(new[] { 302 }, game.SkillPerks);
            Assert.Equal(1.5f, game.GetMultiplier(302));
            Assert.Same(game.ConfigData.SkillLevels.All[3].Perks[1].Sprite, social.Boxes[0].PerkImage.sprite);
            Assert.Empty(run.Thrown);
        }
    }

    // The night's post brings the data's mail quest; the player reads and accepts it at the
    // mailbox, finds it in the quest log (the Quests key), and fails it when its day runs out.
    [Fact]
    public void AQuestLetterAcceptedAtTheMailboxIsInTheQuestLogAndFailsWhenItsDeadlinePasses()
    {
        using (GameRun run = GameRun.NewGame())
        {
            GameData game = run.Game;
            // A cold would let Ada, ill, ask for its cure in person, and one who holds a request
            // is sent no letter.
            TurnIllnessOff(run);
            RunToNextDay(run);
            run.RunUntil(() => !game.Sleeping, 3000);
            MailboxOverlay mailbox = game.MailboxOverlay;

            // Unread mail shows the mailbox's marker; read, it hides.
            GameObject marker = WorldObject(10308).GetComponentInChildren<HideNoMail>().ToHide;
            Assert.True(marker.activeSelf);
            Click(run, WorldObject(10308), () => mailbox.gameObject.activeSelf);
            Mail letter = Assert.Single(game.Mail, mail => mail.Quest != null);
            // Any other letter of the night's post is read too (a villager's may come with it).
            foreach (Button row in mailbox.QuestItems.Cast<Transform>().Select(r => r.GetComponent<Button>()).Where(r => r != QuestRow(mailbox.QuestItems, "Bread by Tomorrow")).ToList())
            {
                Press(row);
            }
            Press(QuestRow(mailbox.QuestItems, "Bread by Tomorrow"));
            Assert.True(letter.Read);
            run.RunFrames(1);
            Assert.False(marker.activeSelf);
            Press(mailbox.AcceptButton);
            Assert.Equal(MailQuestStatus.ACCEPTED, letter.QuestStatus);
            Assert.False(mailbox.AcceptButton.gameObject.activeSelf);
            Press(mailbox.CancelButton);
            Assert.False(game.MenuOpen);
            Quest errand = Assert.Single(game.Quests, quest => quest.BaseId == 9703);
            Assert.Equal(QuestStatus.ACTIVE, errand.Status);

            Press("<Keyboard>/j");
            run.RunFrames(2);
            QuestOverlay log = game.TabbedMenu.Tabs[2].GetComponent<QuestOverlay>();
            Assert.True(log.gameObject.activeInHierarchy);
            Assert.Equal("Bread by Tomorrow", log.QuestTitle.text);
            Press(game.TabbedMenu.CloseButtons[0]);
            Assert.False(game.MenuOpen);

            RunToNextDay(run);
            run.RunUntil(() => errand.Status != QuestStatus.ACTIVE || run.Thrown.Count > 0, 3000);

            Assert.Empty(run.Thrown);
            Assert.Equal(QuestStatus.FAILED, errand.Status);
            Assert.False(game.GameOver);
        }
    }

    // A villager with a request shows it from the speech bubble; the player takes it there (by
    // the mouse).
    [Fact]
    public void AVillagersRequestViewedFromTheSpeechBubbleIsAccepted()
    {
        using (GameRun run = GameRun.NewGame())
        {
            GameData game = run.Game;
            // A cold would let the day's request be one for its cure, from the ill villager.
            TurnIllnessOff(run);
            RunToNextDay(run);
            run.RunUntil(() => !game.Sleeping, 3000);
            QuestDescriptionOverlay request = game.QuestDescriptionOverlay;
            // His marker shows over him while his request waits (from his next frame after the
            // new day's requests are made, which may come a few frames after the player wakes),
            // and hides once it is taken.
            GameObject marker = GameObject.Find("Edgar Rickett").GetComponent<WalkingScript>().QuestNotifier.gameObject;
            run.RunUntil(() => marker.activeSelf, 30);
            Assert.True(marker.activeSelf);

            MouseClick(run, Choice(TalkTo(run, "Edgar Rickett"), "Dialog - View Quest"));
            Assert.True(request.gameObject.activeSelf);
            Assert.Equal("A Trout for Supper", request.QuestTitle.text);
            Assert.Equal("0/1", request.Required[0].QuantityText.text);
            MouseClick(run, request.AcceptButton);

            Assert.Empty(run.Thrown);
            Assert.False(request.gameObject.activeSelf);
            // Only the request of Limbo's ghost, down in Limbo, is still offered.
            Assert.All(game.PeopleQuests, offered => Assert.Contains("Ghost", game.Tags[offered.Quest.QuestGiver]));
            Assert.Equal(QuestStatus.ACTIVE, Assert.Single(game.Quests, quest => quest.BaseId == 9704).Status);
            run.RunFrames(1);
            Assert.False(marker.activeSelf);
        }
    }

    // The calendar in the square opens the tabbed menu on its map page; the family page's Calendar
    // button shows the month, with the market day icon on each week's last day, and the mouse over
    // one shows the market day; a festival day shows its icon and, under the mouse, its hours.
    [Fact]
    public void TheCalendarObjectOpensTheMapAndTheFamilyPagesCalendarShowsTheMarketDays()
    {
        using (GameRun run = GameRun.NewGame())
        {
            GameData game = run.Game;
            TabbedMenu menu = game.TabbedMenu;

            WaitForTheClock(run);
            Click(run, WorldObject(32), () => menu.Tabs[4].activeInHierarchy);
            Press(menu.TabButtons[1]);
            run.RunFrames(1);
            Press(menu.Tabs[1].GetComponent<FamilyTab>().CalenderButton);
            run.RunFrames(1);
            QuestBoard calendar = game.CalenderOverlay;
            Assert.True(calendar.gameObject.activeInHierarchy);

            Sprite market = game.ConfigData.Holidays.MarketDayIcon;
            Assert.NotNull(market);
            Assert.Subset(calendar.CalendarHovers.Select(hover => hover.Item2).ToHashSet(), new HashSet<int> { 6, 13, 20 });
            Assert.Same(market, calendar.Boxes[13].GetChild(1).GetComponentInChildren<Image>().sprite);
            Assert.Empty(calendar.Boxes[5].GetChild(1).Cast<Transform>());
            // The mouse over the second week's last day shows the market day's description.
            InputSystem.MovePointer(RectTransformUtility.WorldToScreenPoint(game.UICamera, calendar.Boxes[13].position));
            run.RunFrames(1);
            Assert.True(calendar.Hover.gameObject.activeSelf);
            Assert.Equal(GameData.GetLocalizedUIString(game.ConfigData.Holidays.MarketDayDescription), calendar.Hover.Description.text);
            // The twelfth day is Fishing Day: it has its icon, the pad steps onto it from the
            // first market day, and the mouse over it shows its hours.
            Assert.NotNull(calendar.Boxes[12].GetChild(1).GetComponentInChildren<Image>().sprite);
            Assert.Same(calendar.Boxes[12].GetComponent<Selectable>(), calendar.Boxes[6].GetComponent<Selectable>().navigation.selectOnRight);
            InputSystem.MovePointer(RectTransformUtility.WorldToScreenPoint(game.UICamera, calendar.Boxes[12].position));
            run.RunFrames(1);
            Assert.Equal("Fishing Day", calendar.Hover.Title.text);
            Assert.Equal("8:00 AM - 4:00 PM", calendar.Hover.Tags.text);
            Press(calendar.CancelButtons[0]);
            Assert.False(calendar.gameObject.activeSelf);
            Assert.Empty(run.Thrown);
        }
    }

    // The bag's player page holds the collection book's button; the book lists each category's
    // items, those not yet collected greyed out.
    [Fact]
    public void TheCollectionBookOpensFromTheBagAndListsACategorysItems()
    {
        using (GameRun run = GameRun.NewGame())
        {
            GameData game = run.Game;
            WaitForTheClock(run);
            CollectionOverlay book = game.CollectionOverlay;

            Press("<Keyboard>/i");
            run.RunFrames(1);
            Press(game.TabbedMenu.Tabs[0].GetComponent<PlayerTab>().CollectionBook);
            Assert.True(book.gameObject.activeInHierarchy);
            run.RunFrames(1);
            Press(book.CategoryInfo[1].Button);
            TradeItemBox[] items = book.ContentContainer.GetComponentsInChildren<TradeItemBox>();
            Assert.Contains(items, item => item.StaticItem.BaseItem.Id == Bread);
            Assert.Equal("0/" + items.Length, book.Amount.text);
            Press(book.CloseButton);

            Assert.Empty(run.Thrown);
            Assert.False(book.gameObject.activeSelf);
        }
    }

    // The tutorial key opens the tabbed menu's guide; a section's button shows that section.
    [Fact]
    public void TheTutorialKeyOpensTheGuideAndASectionsButtonShowsIt()
    {
        using (GameRun run = GameRun.NewGame())
        {
            GameData game = run.Game;
            WaitForTheClock(run);
            TabbedMenu menu = game.TabbedMenu;

            Press("<Keyboard>/t");
            run.RunFrames(1);
            Assert.True(menu.Tabs[5].activeInHierarchy);
            TutorialTab guide = menu.Tabs[5].GetComponent<TutorialTab>();
            Press(guide.Sections[2].Button);

            Assert.True(guide.Sections[2].Section.activeSelf);
            Assert.False(guide.Sections[0].Section.activeSelf);
            Assert.Same(guide.Sections[2].Section.transform, guide.Scroll.content);
            Press("<Keyboard>/t");
            run.RunFrames(1);
            Assert.Empty(run.Thrown);
            Assert.False(menu.gameObject.activeSelf);
        }
    }

    // At the altar the player offers bread toward the data's pillar; the offering that completes
    // it pays the pillar's mana once and offers three blessings. The one taken holds for 21 days,
    // counted down each night.
    [Fact]
    public void BreadOfferedAtTheAltarCompletesItsPillarWhichPaysItsManaOnceAndGrantsTheBlessingTaken()
    {
        using (GameRun run = GameRun.NewGame())
        {
            GameData game = run.Game;
            Give(run, Bread, 5);
            PillarScreen altar = game.PillarScreen;

            Click(run, WorldObject(37), () => altar.gameObject.activeSelf);
            PillarPanel bread = altar.PanelParent.GetChild(0).GetComponent<PillarPanel>();
            Assert.Equal("Bread 0/3", bread.Text.text);
            Press(bread.Button);
            ItemChooserBox box = game.ItemChooser.Boxes.First(b => b.gameObject.activeSelf && b.StaticItem != null && b.StaticItem.BaseItem.Id == Bread);
            box.OnPointerClick(new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left });

            Assert.Equal("Bread 3/3", bread.Text.text);
            Assert.False(bread.Button.gameObject.activeSelf);
            Assert.Equal(2, Count(game, Bread));
            Assert.True(game.PillarsData.All[0].Finished);
            Assert.Equal(5, Count(game, GameData.Mana.BaseItem.Id));
            BlessingDialog blessings = game.BlessingDialog;
            Assert.True(blessings.gameObject.activeSelf);
            run.RunFrames(1);
            Press(blessings.Cards.Single(card => card.Text.text == "Harvest: a blessing on the harvest.").Button);
            Assert.False(blessings.gameObject.activeSelf);
            Assert.Equal(21, game.GetBlessing(2).Duration);
            Assert.Equal(1.5f, game.GetBlessingMultiplier(2));
            Assert.Equal(1f, game.GetBlessingMultiplier(1));
            Press(altar.CloseButton);
            run.RunFrames(1);
            Assert.False(altar.gameObject.activeSelf);

            Click(run, WorldObject(37), () => altar.gameObject.activeSelf);
            Assert.Equal(5, Count(game, GameData.Mana.BaseItem.Id));
            Assert.False(blessings.gameObject.activeSelf);
            Press(altar.CloseButton);
            RunToNextDay(run);
            Assert.Equal(20, game.GetBlessing(2).Duration);
            Assert.Empty(run.Thrown);
        }
    }

    // The broken bridge lists the data's materials: without them the player can only say no;
    // with them, yes repairs it and uses them.
    [Fact]
    public void TheBrokenBridgeIsRepairedOnlyWithItsMaterials()
    {
        using (GameRun run = GameRun.NewGame())
        {
            GameData game = run.Game;
            YesNoDialog dialog = game.YesNoDialog;
            Give(run, Nails, 2);
            Interactable bridge = WorldObject(8);

            Click(run, bridge, () => dialog.gameObject.activeSelf);
            Assert.Contains("Nails 2/3", dialog.DialogText.text);
            Assert.Equal(("Yes", "No"), (dialog.YesButtonText.text, dialog.NoButtonText.text));
            Assert.False(dialog.YesButton.interactable);
            Press(dialog.NoButton);
            Assert.False(dialog.gameObject.activeSelf);
            Assert.Equal(0, bridge.Data.Entity.EntityState.Status["Constructed"]);

            Give(run, Nails, 3);
            Click(run, bridge, () => dialog.gameObject.activeSelf);
            Assert.Contains("Nails 5/3", dialog.DialogText.text);
            Press(dialog.YesButton);
            run.RunUntil(() => bridge.Data.Entity.EntityState.Status["Constructed"] == 1 || run.Thrown.Count > 0, 300);

            Assert.Empty(run.Thrown);
            Assert.Equal(1, bridge.Data.Entity.EntityState.Status["Constructed"]);
            Assert.Equal(2, Count(game, Nails));
            Assert.False(game.MenuOpen);
        }
    }

    // The boulder in the square only shows its notice, until the player comes with blasting
    // powder in hand: then they crack it, and the powder is used up.
    [Fact]
    public void TheBoulderShowsItsNoticeAndIsCrackedWithBlastingPowder()
    {
        using (GameRun run = GameRun.NewGame())
        {
            GameData game = run.Game;
            YesNoDialog alert = game.AlertDialog;
            Give(run, BlastingPowder, 1);
            Interactable boulder = WorldObject(38);

            Click(run, boulder, () => alert.gameObject.activeSelf);
            Assert.Equal("A boulder blocks the way.", alert.DialogText.text);
            Assert.Equal("OK", alert.YesButtonText.text);
            Press(alert.YesButton);
            Assert.False(alert.gameObject.activeSelf);
            Assert.False(game.MenuOpen);

            Press("<Keyboard>/1");
            run.RunFrames(1);
            Assert.Equal(BlastingPowder, game.GetEquippedItem().BaseItem.Id);
            Click(run, boulder, () => game.PlayerCharacter.CurrentTask != null);
            run.RunUntil(() => game.PlayerCharacter.CurrentTask == null || run.Thrown.Count > 0, 300);

            Assert.Empty(run.Thrown);
            Assert.Equal(1, boulder.Data.Entity.EntityState.Status["Cracked"]);
            Assert.Equal(0, Count(game, BlastingPowder));
        }
    }

    // The game's clock starts (and the keys are read) once the first day's schedule is made.
    private static void WaitForTheClock(GameRun run)
    {
        long start = run.Game.CurrentSimulation.CurrentTime.CurrentTime;
        run.RunUntil(() => run.Game.CurrentSimulation.CurrentTime.CurrentTime > start, 300);
    }

    // The crafting contest's pieces, and the blueprints that make them.
    private static readonly long[] ContestPieces = { 16360, 16361, 16362, 16363, 16364, 16365 };
    private static readonly long[] ContestBlueprints = { 16370, 16371, 16372, 16373, 16374, 16375 };

    // A level-up teaches its reward: five villagers talked to twice each (ten experience a talk)
    // bring the social skill to its first level, and the next morning the skill-up dialog shows
    // the blueprint of one of the crafting contest's pieces, which the player now knows.
    [Fact]
    public void TalksThatBringASkillToItsFirstLevelTeachAContestPiecesBlueprintTheNextMorning()
    {
        using (GameRun run = GameRun.NewGame())
        {
            GameData game = run.Game;
            Assert.DoesNotContain(game.CurrentSimulation.KnownBlueprints, blueprint => ContestBlueprints.Contains(blueprint));
            run.RunUntil(() => game.CurrentSimulation.CurrentTime.GetTimeOfDay() >= 9.5 * 3600 || run.Thrown.Count > 0, 3000);
            foreach (string name in new[] { "Ben Marsh", "Cora Flint", "Walter Hale", "Silas Crane", "Ivy Birch" })
            {
                SpeechBubble2 bubble = TalkTo(run, name);
                Press(Choice(bubble, "Dialog - Talk"));
                Press(Choice(bubble, "Dialog - Talk"));
                run.RunFrames(1);
                Press(bubble.CloseButton);
                Press(bubble.DialogContinueButton);
                run.RunUntil(() => UnityEngine.Object.FindObjectOfType<SpeechBubble2>() == null, 100);
                run.RunFrames(1);
            }
            Assert.Equal(100, game.PlayerCharacter.GetSkill("Social"));

            SkillUpDialog skillUp = game.SkillUpDialog;
            RunToNextDay(run);
            run.RunUntil(() => skillUp.gameObject.activeSelf || run.Thrown.Count > 0, 3000);
            Assert.True(skillUp.gameObject.activeSelf);
            Assert.True(skillUp.DefaultDialog.activeSelf);
            Assert.True(skillUp.RecipeBox.gameObject.activeSelf);
            long piece = skillUp.RecipeBox.StaticItem.BaseItem.Id;
            Assert.Contains(piece, ContestPieces);
            Assert.Contains(ContestBlueprints[Array.IndexOf(ContestPieces, piece)], game.CurrentSimulation.KnownBlueprints);
            run.RunFrames(1);
            Press(skillUp.ConfirmButton);
            Assert.False(skillUp.gameObject.activeSelf);
            Assert.Empty(run.Thrown);
        }
    }
}
