using System.Collections.Generic;
using System.IO;
using System.Text.Json;

/// <summary>
/// Balance books in memory. A book is a JSON object: sheet name -> array of rows, each row an
/// object whose keys are the row type's public fields. Books ship in the Balance folder as
/// {id}.json; the reader loads a book the first time one of its sheets is asked for.
/// </summary>
public static class GoogleSheetReader
{
    internal static readonly Dictionary<string, Dictionary<string, JsonElement>> books = new Dictionary<string, Dictionary<string, JsonElement>>();
    private static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };

    /// <summary>
    /// The rows of a sheet, or null when the book or the sheet does not exist.
    /// </summary>
    public static T[] ReadSheet<T>(string id, string sheet)
    {
        if (string.IsNullOrEmpty(id))
            return null;
        if (!books.ContainsKey(id))
            BalanceBookReader.Instance.ReadBookFromFile(id, loaded => { });

        Dictionary<string, JsonElement> book;
        JsonElement rows;
        if (!books.TryGetValue(id, out book) || !book.TryGetValue(sheet, out rows))
            return null;
        return JsonSerializer.Deserialize<T[]>(rows, options);
    }

    /// <summary>
    /// Stores every book as fetched into the local cache files. With no sheet service, the
    /// fetched books are the shipped ones.
    /// </summary>
    public static void WriteAllToFile()
    {
        if (!Directory.Exists(BalanceBookReader.ShippedFolder))
            return;
        Directory.CreateDirectory(BalanceBookReader.CacheFolder);
        foreach (string file in Directory.GetFiles(BalanceBookReader.ShippedFolder, "*.json"))
        {
            string id = Path.GetFileNameWithoutExtension(file);
            string text = File.ReadAllText(file);
            books[id] = Parse(text);
            File.WriteAllText(BalanceBookReader.BookPath(BalanceBookReader.CacheFolder, id), text);
        }
    }

    internal static Dictionary<string, JsonElement> Parse(string text)
    {
        return JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(text);
    }
}
