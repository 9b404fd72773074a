/*
 * Runs a two-screen preroll frame by frame and checks that each screen reaches full opacity in
 * order, only while it is active, before the Persistant scene is built exactly once.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[Collection("Engine")]
public class PrerollTests
{
    [Fact]
    public void FadesEachScreenInOrderThenLoadsPersistantOnce()
    {
        EngineLoop.Reset();
        int loads = 0;
        // Counts builds of the Persistant scene, so the test can tell that it happens once and
        // only after every screen.
        SceneManager.SceneBuilders["Persistant"] = scene => loads++;
        Preroll preroll = Scenes.CreatePreroll(2);
        List<int> fullyShown = new List<int>();
        for (int frame = 0; frame < 400; frame++)
        {
            EngineLoop.RunFrame();
            for (int i = 0; i < preroll.Infos.Length; i++)
            {
                // The Contains check records each screen once, even if it stays opaque for several
                // frames.
                if (preroll.Infos[i].Image.color.a == 1f && !fullyShown.Contains(i))
                {
                    // A screen is shown only while it is the current one.
                    Assert.True(preroll.Infos[i].TurnOn.activeSelf);
                    Assert.Equal(0, loads);
                    fullyShown.Add(i);
                }
            }
        }
        Assert.Equal(new[] { 0, 1 }, fullyShown);
        Assert.Equal(1, loads);
        Assert.True(SceneManager.GetSceneByName("Persistant").isLoaded);
    }
}
