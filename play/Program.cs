using System;
using UnityEngine.SceneManagement;

/// <summary>Starts the game as the engine would (scene 0 first) and feeds it typed input.</summary>
public static class Program
{
    public static void Main(string[] args)
    {
        Scenes.Register(args.Length > 0);
        SceneManager.LoadScene(0);
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            Console.WriteLine("> " + line);
            if (!Commands.Run(line, Console.Out)) break;
        }
    }
}
