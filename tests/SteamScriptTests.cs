/*
 * After the engine loop is reset, a new SteamScript makes the application request a quit within
 * one frame when Steam isn't running.
 */
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class SteamScriptTests
{
    [Fact]
    public void QuitsWhenSteamIsNotRunning()
    {
        EngineLoop.Reset();
        new GameObject("Steam").AddComponent<SteamScript>();
        Assert.False(Application.QuitRequested);
        EngineLoop.RunFrame();
        Assert.True(Application.QuitRequested);
    }
}
