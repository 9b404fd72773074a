using System.Collections.Generic;
using System.Linq;
using UnityEngine;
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

    // The night posts the data's board quests; the player takes one at the quest board, turns
    // another down, and brings the first one's bread to its giver for the reward. Its experience
    // brings the social skill to level five: the next morning the skill-up dialog offers two
    // perks, and the one picked is kept.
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
            run.RunFrames(1);
            Press(skillUp.Perks[1].Button);

            Assert.Empty(run.Thrown);
            Assert.False(skillUp.gameObject.activeSelf);
            Assert.Equal(new[] { 302 }, game.SkillPerks);
            Assert.Equal(1.5f, game.GetMultiplier(302));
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
            RunToNextDay(run);
            run.RunUntil(() => !game.Sleeping, 3000);
            MailboxOverlay mailbox = game.MailboxOverlay;

            Click(run, WorldObject(10308), () => mailbox.gameObject.activeSelf);
            Mail letter = Assert.Single(game.Mail);
            Press(QuestRow(mailbox.QuestItems, "Bread by Tomorrow"));
            Assert.True(letter.Read);
            Press(mailbox.AcceptButton);
            Assert.Equal(MailQuestStatus.ACCEPTED, letter.QuestStatus);
            Assert.False(mailbox.AcceptButton.gameObject.activeSelf);
            Press(mailbox.CancelButton);
            Assert.False(game.MenuOpen);
            Quest errand = Assert.Single(game.Quests, quest => quest.BaseId == 9703);
            Assert.Equal(QuestStatus.ACTIVE, errand.Status);

            Press("Quests");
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

    // The calendar in the square opens the tabbed menu on its map page; the family page's Calendar
    // button shows the month, with the market day icon on each week's last day.
    [Fact]
    public void TheCalendarObjectOpensTheMapAndTheFamilyPagesCalendarShowsTheMarketDays()
    {
        using (GameRun run = GameRun.NewGame())
        {
            GameData game = run.Game;
            TabbedMenu menu = game.TabbedMenu;

            // The game's clock starts once the day's schedule is made.
            long start = game.CurrentSimulation.CurrentTime.CurrentTime;
            run.RunUntil(() => game.CurrentSimulation.CurrentTime.CurrentTime > start, 300);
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
            Press(calendar.CancelButtons[0]);
            Assert.False(calendar.gameObject.activeSelf);
            Assert.Empty(run.Thrown);
        }
    }

    // A list row of a quest screen, by its title.
    private static Button QuestRow(Transform list, string title)
    {
        return list.Cast<Transform>().Select(row => row.GetComponent<Button>()).Single(row => row.GetComponentsInChildren<TMPro.TextMeshProUGUI>().Any(text => text.text == title));
    }
}
