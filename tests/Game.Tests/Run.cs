using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Starts the game as play/ does and feeds it typed lines; Output holds what the game printed.</summary>
public static class Run
{
    public static StringWriter Output;

    /// <summary>A fresh game; pass the same prefs file again to play a second start.</summary>
    public static string Start(bool angry = false, string prefs = null)
    {
        EngineHost.Reset();
        prefs = prefs ?? Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N") + ".prefs");
        PlayerPrefs.path = prefs;
        Output = new StringWriter();
        Console.SetOut(Output);
        Scenes.Register(angry);
        SceneManager.LoadScene(0);
        EngineHost.RunSeconds(2);
        return prefs;
    }

    /// <summary>Runs typed lines through play/'s commands; returns what they printed.</summary>
    public static string Do(params string[] lines)
    {
        var w = new StringWriter();
        foreach (var line in lines) Commands.Run(line, w);
        return w.ToString();
    }

    public static T Find<T>(string name) where T : Component
    {
        foreach (var c in UnityEngine.Object.FindObjectsOfType<T>())
            if (c.name == name) return c;
        return null;
    }
}
