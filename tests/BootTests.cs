using System;
using System.IO;
using UnityEngine;
using Xunit;

public class BootTests
{
    [Fact]
    public void BootsToTheMenuAndLeavesTheStartupCamera()
    {
        EngineHost.Reset();
        var prefs = Path.Combine(Path.GetTempPath(), "boot-" + Guid.NewGuid() + ".json");
        EngineHost.PlayerPrefsPath = prefs;
        var game = Scene.Build();
        var output = new StringWriter();
        var commands = new Commands(output);

        commands.Run("frames 120");
        commands.Run("show");
        Assert.Contains("button: Start", output.ToString());
        Assert.True(game.IsInStartupCamera);

        commands.Run("click Start");
        commands.Run("frames 120");
        output.GetStringBuilder().Clear();
        commands.Run("show");
        Assert.False(game.IsInStartupCamera);
        Assert.True(game.IsInGameplay);
        Assert.Contains("text: Tap to take a step", output.ToString());
        File.Delete(prefs);
    }
}
