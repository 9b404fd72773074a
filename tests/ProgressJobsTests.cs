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

    // A list row of a quest screen, by its title.
    private static Button QuestRow(Transform list, string title)
    {
        return list.Cast<Transform>().Select(row => row.GetComponent<Button>()).Single(row => row.GetComponentsInChildren<TMPro.TextMeshProUGUI>().Any(text => text.text == title));
    }
}
