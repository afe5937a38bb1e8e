/// <summary>
/// One row of a balance sheet: a name and its value.
/// </summary>
[System.Serializable]
public class BaseCloudData
{
    public string name;
    public int value;
}
