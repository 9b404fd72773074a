using System.Linq;
using SocialSimulator.Data;
using Xunit;

// A villager of the new game growing old: the days before are counted by the game's own day's end
// (ClearDay), the last one passes on the clock.
[Collection("Engine")]
public class AgeingTests
{
    [Fact]
    public void AVillagerReachingOldAgeTurnsElderlyWithTheElderlyHeadAndGreyHair()
    {
        using (GameRun run = GameRun.NewGame())
        {
            GameData game = run.Game;
            Character ada = JobSteps.Villager("Ada Barley");
            Assert.Equal(12001, ada.Cosmetics[CosmeticSlots.HEAD].Id);
            while (ada.GetStat("Age") < Character.OldAge - FarmTime.TICKS_IN_DAY)
            {
                game.ClearDay();
            }
            Assert.DoesNotContain("Elderly", game.Tags[ada]);

            JobSteps.RunToNextDay(run);
            run.RunFrames(10);

            Assert.Empty(run.Thrown);
            Assert.Contains("Elderly", game.Tags[ada]);
            Assert.Equal(12004, ada.Cosmetics[CosmeticSlots.HEAD].Id);
            Assert.Equal(InkType.GREY, ada.CosmeticInks[CosmeticSlots.HAIR]);
            Assert.Equal(4, ada.GetStat("WalkType"));
        }
    }

    // An adult the game makes itself (a newcomer off the boat) wears a head of their gender, and
    // turns elderly at the year's end as the villagers do. (Limbo's special ghost, made so at the
    // start, is one of Limbo's ghosts, who do not age.)
    [Fact]
    public void TheAdultsTheGameMakesTurnElderlyWithTheElderlyHeadOfTheirGender()
    {
        using (GameRun run = GameRun.NewGame())
        {
            GameData game = run.Game;
            Character newcomer = game.CreateAdult();
            game.CurrentSimulation.Characters.Add(newcomer);
            game.CurrentSimulation.AllCharacters.Add(newcomer);
            Assert.Equal(newcomer.Gender == Gender.FEMALE ? 12001 : 12002, newcomer.Cosmetics[CosmeticSlots.HEAD].Id);
            while (newcomer.GetStat("Age") < Character.OldAge - FarmTime.TICKS_IN_DAY)
            {
                game.ClearDay();
            }

            JobSteps.RunToNextDay(run);
            run.RunFrames(10);

            Assert.Empty(run.Thrown);
            Assert.Contains("Elderly", game.Tags[newcomer]);
            Assert.Equal(newcomer.Gender == Gender.FEMALE ? 12004 : 12003, newcomer.Cosmetics[CosmeticSlots.HEAD].Id);
        }
    }
}
