/*
 * Starts a new game through GameRun, checks that the Game scene is loaded, then runs the engine
 * until the day count passes the starting day or something is thrown. On each step it collects the
 * task tags of every villager except the player. At the end nothing may be thrown, exactly one day
 * must have passed, and both "Work" and "Sleep" must be among the tags.
 */
using System.Collections.Generic;
using SocialSimulator.Data;
using UnityEngine.SceneManagement;
using Xunit;

[Collection("Engine")]
public class StartChainTests
{
    [Fact]
    public void NewGameFromTheMainMenuRunsTheClockPastADayWithVillagersWorking()
    {
        using (GameRun run = GameRun.NewGame())
        {
            GameData game = run.Game;
            Assert.NotNull(game);
            Assert.True(SceneManager.GetSceneByName("Game").isLoaded);

            // The villagers pick their tasks in the simulation; during the day one of them works.
            int startDay = game.CurrentSimulation.CurrentTime.GetTotalDay();
            HashSet<string> tasks = new HashSet<string>();
            run.RunUntil(() =>
            {
                foreach (Character c in game.CurrentSimulation.Characters)
                {
                    // Tasks whose tags are null are skipped, because UnionWith throws on a null
                    // collection.
                    if (c != game.PlayerCharacter && c.CurrentTask != null && c.CurrentTask.BaseTask.Tags != null)
                    {
                        tasks.UnionWith(c.CurrentTask.BaseTask.Tags);
                    }
                }
                return game.CurrentSimulation.CurrentTime.GetTotalDay() > startDay || run.Thrown.Count > 0;
            }, 6000);

            Assert.Empty(run.Thrown);
            Assert.Equal(startDay + 1, game.CurrentSimulation.CurrentTime.GetTotalDay());
            Assert.Contains("Work", tasks);
            Assert.Contains("Sleep", tasks);
        }
    }
}
