using System;
using System.IO;
using UnityEngine;

/// <summary>
/// Loads a balance book from the local cache file (written by GoogleSheetReader.WriteAllToFile),
/// or from the copy shipped with the game when there is no cache yet.
/// </summary>
public class BalanceBookReader
{
    private static BalanceBookReader instance;

    public static BalanceBookReader Instance
    {
        get
        {
            if (instance == null)
                instance = new BalanceBookReader();
            return instance;
        }
    }

    internal static string ShippedFolder
    {
        get { return Path.Combine(AppContext.BaseDirectory, "Balance"); }
    }

    internal static string CacheFolder
    {
        get { return Path.Combine(Application.persistentDataPath, "Balance"); }
    }

    internal static string BookPath(string folder, string id)
    {
        return Path.Combine(folder, id + ".json");
    }

    /// <summary>
    /// Calls back true when the book was read, false when there is no such book.
    /// </summary>
    public void ReadBookFromFile(string id, Action<bool> callback)
    {
        string path = null;
        if (!string.IsNullOrEmpty(id))
        {
            path = BookPath(CacheFolder, id);
            if (!File.Exists(path))
                path = BookPath(ShippedFolder, id);
        }

        bool read = path != null && File.Exists(path);
        if (read)
            GoogleSheetReader.books[id] = GoogleSheetReader.Parse(File.ReadAllText(path));
        callback(read);
    }
}
