using System.Linq;
using SocialSimulator.Data;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using static JobSteps;

// The ghosts: the blood moon that rises once the player has been down to Limbo, and the ghost
// the player is asked to follow; reached by letting the calendar run or by sleeping in a new game.
[Collection("Engine")]
public class GhostJobsTests
{
    private const long MoonDraught = 16420;
    private const long Ring = 9600;

    [Fact]
    public void OnceThePlayerHasBeenDownToLimboABloodMoonRisesWithTheGhostCaptainWithinTwoWeeks()
    {
        using (GameRun run = GameRun.NewGame())
        {
            GameData game = run.Game;
            FestivalJobsTests.NeedsOff(run);
            // West out of the village to the witch's cottage ground, and down to Limbo, where its
            // guide, who stands there all day, speaks the first time; then back home.
            WalkThrough(run, new Vector3(-30f, 0f, 0f), "Section_05_Special");
            WalkThrough(run, new Vector3(10f, 0f, 10f), "Section_08_Limbo");
            run.RunUntil(() => game.CutsceneMode == CutsceneMode.TOTAL || run.Thrown.Count > 0, 300);
            Assert.Equal("Limbo", game.CurrentCutscene.DialogCutscene.name);
            Character guide = game.CurrentSimulation.LimboBills[0];
            Assert.Equal("Limbo_Ghosts", guide.Location.First.Name);
            FestivalJobsTests.Hear(run, (guide, "So you found the way down. This is where the village's dead wait."), (guide, "When the moon turns red, we walk among the living again."));
            Assert.Contains("Section_08_Limbo", game.PlayedCutscenes);
            WalkThrough(run, new Vector3(0f, 0f, -20f), "Section_05_Special");
            WalkThrough(run, new Vector3(0f, 0f, -20f), Scenes.FirstSection);

            // A blood moon comes one to two weeks on; its captain visits, and at eight the moon
            // is up.
            for (int day = 0; day < 15 && !game.BloodMoonData.Today && run.Thrown.Count == 0; day++)
            {
                RunToNextDay(run);
            }
            Assert.Empty(run.Thrown);
            Assert.True(game.BloodMoonData.Today);
            Character captain = Assert.Single(game.CurrentSimulation.GhostBills, ghost => game.Tags[ghost].Contains("GhostCaptain"));
            Assert.Contains(captain, game.CurrentSimulation.Characters);
            Assert.False(game.BloodMoonActive());
            FestivalJobsTests.RunToTimeOfDay(run, 20 * 3600);
            Assert.True(game.BloodMoonActive());

            // From nine the captain stands at the boat's berth in the village, and trades his
            // moon draughts for coins.
            FestivalJobsTests.RunToTimeOfDay(run, 21 * 3600 + 60);
            Assert.Equal("Boat_Bed", captain.Location.First.Name);
            Give(run, GameData.Coin.BaseItem.Id, 500);
            Press(Choice(TalkTo(run, captain.FullName), "Dialog - Trade"));
            run.RunFrames(1);
            Shop shop = game.ShopOverlay;
            shop.BuyableItems.GetComponentsInChildren<TradeItemBox>().First(box => box.StaticItem != null && box.StaticItem.BaseItem.Id == MoonDraught).OnPointerClick(new PointerEventData(null) { button = PointerEventData.InputButton.Left });
            Press(shop.TradeButton.GetComponent<UnityEngine.UI.Button>());
            Assert.Equal(1, Count(game, MoonDraught));
            Assert.Equal(2, Count(captain.Inventory, BaseItem.AllItemsById[MoonDraught]));
            Assert.True(Count(game, GameData.Coin.BaseItem.Id) < 500);
            Press(shop.CancelButtons[0].GetComponent<UnityEngine.UI.Button>());
            CloseBubble(run);

            // Two visitors stand there too; one has lost a ring at the graveyard, which the
            // player finds there and brings back for the reward.
            Character visitor = game.CurrentSimulation.GhostBills.First(ghost => game.Tags[ghost].Contains("GhostTourist"));
            Assert.Equal(2, game.CurrentSimulation.GhostBills.Count(ghost => game.Tags[ghost].Contains("GhostTourist")));
            Press(Choice(TalkTo(run, visitor.FullName), "Dialog - View Quest"));
            run.RunFrames(1);
            Press(game.QuestDescriptionOverlay.AcceptButton);
            Quest quest = Assert.Single(game.Quests, q => q.QuestGiver == visitor);
            Assert.Equal(Ring, quest.Requirements[0].Item.BaseItem.Id);
            CloseBubble(run);
            int coins = Count(game, GameData.Coin.BaseItem.Id);
            WalkThrough(run, new Vector3(-40f, 0f, 40f), "Section_05_Graveyard");
            Click(run, WorldObject(8010), () => Count(game, Ring) == 1);
            WalkThrough(run, new Vector3(0f, 0f, -10f), Scenes.FirstSection);
            Press(Choice(TalkTo(run, visitor.FullName), "Dialog - Turn in Quest"));
            Assert.Equal(QuestStatus.COMPLETED, quest.Status);
            Assert.Equal(0, Count(game, Ring));
            Assert.Equal(coins + 100, Count(game, GameData.Coin.BaseItem.Id));
            Assert.Empty(run.Thrown);
        }
    }

    [Fact]
    public void SleepingFromTheThirdNightOnStartsTheFollowTheGhostQuestAtMidnight()
    {
        using (GameRun run = GameRun.NewGame())
        {
            GameData game = run.Game;
            FestivalJobsTests.NeedsOff(run);
            FestivalJobsTests.RunToDayOfYear(run, 2);
            FestivalJobsTests.RunToTimeOfDay(run, 22 * 3600);
            Assert.Null(game.FollowGhostQuest.Quest);

            // The player goes to bed until dawn.
            SleepOverlay overlay = game.SleepOverlay;
            Interactable bed = Object.FindObjectsOfType<Interactable>().Single(i => i.Data.BaseId == 9001 && i.Data.Entity.EntityState.Owner == game.PlayerCharacter);
            Click(run, bed, () => overlay.gameObject.activeSelf);
            Press(overlay.DawnButton);
            Press(overlay.SleepButton);
            run.RunUntil(() => (game.PlayerCharacter.CurrentTask == null && !game.Sleeping) || run.Thrown.Count > 0, 3000);
            Assert.Empty(run.Thrown);

            Quest quest = Assert.Single(game.Quests, q => q.BaseId == 19);
            Assert.Same(quest, game.FollowGhostQuest.Quest);
            Assert.Equal(QuestStatus.ACTIVE, quest.Status);
            // The night's sleep ends at midnight, when the quest begins.
            Assert.InRange(game.CurrentSimulation.CurrentTime.GetTimeOfDay(), 0, 300);

            // Out on the farm's own section, its ghost waits and speaks.
            WalkThrough(run, new Vector3(-50f, 0f, -50f), "Section_02");
            Character ghost = game.FollowGhostQuest.Ghost;
            Assert.NotNull(ghost);
            Assert.Contains(ghost, game.CurrentSimulation.Characters);
            Assert.Contains("Ghost", game.Tags[ghost]);
            run.RunUntil(() => Object.FindObjectOfType<SpeechBubble2>() != null || run.Thrown.Count > 0, 300);
            Assert.Equal("FollowGhostIntro", game.CurrentCutscene.DialogCutscene.name);
            SpeechBubble2 bubble = Object.FindObjectOfType<SpeechBubble2>();
            Assert.Same(ghost, bubble.Character);
            Assert.Equal("You there, awake at this hour... You can see me?", bubble.DialogText.text);
            FestivalJobsTests.SkipCutscene(run);
            Assert.True(game.FollowGhostQuest.CutscenePlayed);

            // The player follows it back to the village, where it goes ahead on the way to the
            // witch's cottage ground; there it is gone, and the player says so.
            WalkThrough(run, new Vector3(30f, 0f, 10f), Scenes.FirstSection);
            WalkingScript ahead = Object.FindObjectsOfType<WalkingScript>().Single(w => w.Character == ghost);
            Assert.True(ahead.transform.position.x > Player().transform.position.x + 5f);
            WalkThrough(run, new Vector3(-30f, 0f, 0f), "Section_05_Special");
            FestivalJobsTests.Hear(run, (game.PlayerCharacter, "Here the ghost fades into the trees."));
            Assert.Equal(QuestStatus.COMPLETED, quest.Status);
        }
    }

    // The ghosts' requests: each day Limbo's ghost asks for something made by living hands (a
    // loaf of bread). The player goes down to Limbo, where the ghost offers the request, and
    // hands in the bread for the ghost's coins.
    [Fact]
    public void LimbosGhostOffersARequestThatThePlayerHandsIn()
    {
        using (GameRun run = GameRun.NewGame())
        {
            GameData game = run.Game;
            FestivalJobsTests.NeedsOff(run);
            RunToNextDay(run);
            FestivalJobsTests.RunToTimeOfDay(run, 8 * 3600);
            WalkThrough(run, new Vector3(-30f, 0f, 0f), "Section_05_Special");
            WalkThrough(run, new Vector3(10f, 0f, 10f), "Section_08_Limbo");
            run.RunUntil(() => game.CutsceneMode == CutsceneMode.TOTAL || run.Thrown.Count > 0, 300);
            Character ghost = game.CurrentSimulation.LimboBills[0];
            FestivalJobsTests.Hear(run, (ghost, "So you found the way down. This is where the village's dead wait."), (ghost, "When the moon turns red, we walk among the living again."));

            Press(Choice(TalkTo(run, ghost.FullName), "Dialog - View Quest"));
            run.RunFrames(1);
            Press(game.QuestDescriptionOverlay.AcceptButton);
            Quest quest = Assert.Single(game.Quests, q => q.QuestGiver == ghost);
            Assert.Contains("Ghost", game.Tags[ghost]);
            Assert.Equal(9204, quest.Requirements[0].Item.BaseItem.Id);
            CloseBubble(run);

            Give(run, 9204, 1);
            int coins = Count(game, GameData.Coin.BaseItem.Id);
            Press(Choice(TalkTo(run, ghost.FullName), "Dialog - Turn in Quest"));
            Assert.Equal(QuestStatus.COMPLETED, quest.Status);
            Assert.Equal(0, Count(game, 9204));
            Assert.Equal(coins + 50, Count(game, GameData.Coin.BaseItem.Id));
            Assert.Empty(run.Thrown);
        }
    }
}
