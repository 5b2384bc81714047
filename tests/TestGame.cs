using System;
using System.IO;
using UnityEngine;

/// <summary>
/// Boots the host's scene on a fresh PlayerPrefs file and drives it with the host's commands.
/// </summary>
public class TestGame
{
    public readonly Game game;
    readonly StringWriter output = new StringWriter();
    readonly Commands commands;

    /// <summary>
    /// Boots on a fresh PlayerPrefs file, or on the one at prefsPath, and on a fresh leaderboards
    /// file, or on the one at scoresPath.
    /// </summary>
    public TestGame(bool leaveStartupCamera = true, string prefsPath = null, string scoresPath = null)
    {
        EngineHost.Reset();
        // Random is static: seed it so a test draws the same values whichever tests ran before.
        UnityEngine.Random.InitState(1);
        // BiPed keeps the corpse in a static: drop one left by the test before, as a new start would.
        BiPed.ActiveDeadInstance = null;
        EngineHost.PlayerPrefsPath = prefsPath ?? Path.Combine(Path.GetTempPath(), "prefs-" + Guid.NewGuid() + ".json");
        EngineHost.ScoresPath = scoresPath ?? Path.Combine(Path.GetTempPath(), "scores-" + Guid.NewGuid() + ".json");
        Inventory.Instance.Reload();
        game = Scene.Build();
        commands = new Commands(output);
        Run("frames 120");
        if (leaveStartupCamera)
        {
            Run("click Start", "frames 60");
        }
    }

    /// <summary>
    /// Runs the commands and returns what they printed.
    /// </summary>
    public string Run(params string[] lines)
    {
        output.GetStringBuilder().Clear();
        foreach (var line in lines)
        {
            commands.Run(line);
        }
        return output.ToString();
    }

    /// <summary>
    /// Runs the commands and returns what the game logged to the console meanwhile.
    /// </summary>
    public string RunLogged(params string[] lines)
    {
        var log = new StringWriter();
        var console = Console.Out;
        Console.SetOut(log);
        try
        {
            Run(lines);
        }
        finally
        {
            Console.SetOut(console);
        }
        return log.ToString();
    }
}
