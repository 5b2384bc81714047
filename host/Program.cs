using System;
using UnityEngine;

/// <summary>
/// The start: sets the engine host's settings, builds the scene and runs the commands read from
/// standard input until it ends.
/// </summary>
public static class Program
{
    public static void Main()
    {
        var prefs = Environment.GetEnvironmentVariable("GAME_PREFS");
        if (!string.IsNullOrEmpty(prefs))
        {
            EngineHost.PlayerPrefsPath = prefs;
        }
        var scores = Environment.GetEnvironmentVariable("GAME_SCORES");
        if (!string.IsNullOrEmpty(scores))
        {
            EngineHost.ScoresPath = scores;
        }
        Scene.Build();
        var commands = new Commands(Console.Out);
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            commands.Run(line);
        }
    }
}
