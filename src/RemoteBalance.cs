/// <summary>
/// Whether this run fetched the balance from the sheet service. There is no server: the balance
/// ships with the game, so it stays false and scenes read the local book (WorldInit).
/// </summary>
public static class RemoteBalance
{
    public static bool isCurrentFetched;
}
