using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SocialSimulator.Data;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[Collection("Engine")]
public class StartChainTests
{
    [Fact]
    public void NewGameFromTheMainMenuRunsTheClockPastADayWithVillagersWorking()
    {
        EngineLoop.Reset();
        string playerData = Path.Combine(Path.GetTempPath(), "start-chain-" + Guid.NewGuid().ToString("N"));
        Application.persistentDataPath = playerData;
        List<Exception> thrown = new List<Exception>();
        Action<Exception> onException = e => thrown.Add(e);
        EngineLoop.ExceptionThrown += onException;
        try
        {
            Scenes.RegisterStartChain();
            Scenes.CreatePreroll(1);
            RunUntil(() => SceneManager.GetSceneByName("MainMenu").isLoaded && MenuManager.Instance != null, 1000);
            MainMenu menu = UnityEngine.Object.FindObjectOfType<MainMenu>();
            Assert.NotNull(menu);

            Scenes.Press(menu.ButtonListParent, "New Game");
            RunUntil(() => GameData.Instance != null && SceneManager.GetSceneByName(Scenes.FirstSection).isLoaded && !GameFade.Instance.FadeOut, 1000);
            GameData game = GameData.Instance;
            Assert.NotNull(game);
            Assert.True(SceneManager.GetSceneByName("Game").isLoaded);

            // The villagers pick their tasks in the simulation; during the day one of them works.
            int startDay = game.CurrentSimulation.CurrentTime.GetTotalDay();
            HashSet<string> tasks = new HashSet<string>();
            RunUntil(() =>
            {
                foreach (Character c in game.CurrentSimulation.Characters)
                {
                    if (c != game.PlayerCharacter && c.CurrentTask != null && c.CurrentTask.BaseTask.Tags != null)
                    {
                        tasks.UnionWith(c.CurrentTask.BaseTask.Tags);
                    }
                }
                return game.CurrentSimulation.CurrentTime.GetTotalDay() > startDay || thrown.Count > 0;
            }, 6000);

            Assert.Empty(thrown);
            Assert.Equal(startDay + 1, game.CurrentSimulation.CurrentTime.GetTotalDay());
            Assert.Contains("Work", tasks);
            Assert.Contains("Sleep", tasks);
        }
        finally
        {
            EngineLoop.ExceptionThrown -= onException;
            if (Directory.Exists(playerData))
            {
                Directory.Delete(playerData, true);
            }
        }
    }

    private static void RunUntil(Func<bool> done, int maxFrames)
    {
        for (int frame = 0; frame < maxFrames && !done(); frame++)
        {
            EngineLoop.RunFrame(Program.FrameTime);
        }
    }
}
