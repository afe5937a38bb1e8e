// Stand-in for the Unity engine (UnityEngine): Debug, Application, UnityEngine.Assertions. Not Unity's code; written from what src calls.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void Log(object message, Object context) => Log(message);
        public static void LogWarning(object message) => Console.WriteLine("[Warning] " + message);
        public static void LogWarning(object message, Object context) => LogWarning(message);
        public static void LogError(object message) => Console.WriteLine("[Error] " + message);
        public static void LogError(object message, Object context) => LogError(message);
        public static void LogException(Exception exception) => Console.WriteLine("[Error] " + exception);
    }

    public static class Application
    {
        public static int targetFrameRate { get; set; } = -1;
        /// <summary>Stand-in: the current directory.</summary>
        public static string persistentDataPath => System.IO.Directory.GetCurrentDirectory();
        public static void OpenURL(string url) => Console.WriteLine("OpenURL: " + url);
    }
}

namespace UnityEngine.Assertions
{
    /// <summary>src only imports this namespace; no assertion is called.</summary>
    public static class Assert { }
}
