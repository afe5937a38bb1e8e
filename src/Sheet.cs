/// <summary>
/// The balance sheet reader under its short name.
/// </summary>
public static class Sheet
{
    public static T[] ReadSheet<T>(string id, string sheet)
    {
        return GoogleSheetReader.ReadSheet<T>(id, sheet);
    }
}
