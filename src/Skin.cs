/// <summary>
/// A skin sold in the skins shop. minValue is the level bonus it gives every ability, maxValue the
/// level cap with that bonus (AbilitiesShop.baseUpgrade).
/// </summary>
[System.Serializable]
public class Skin
{
    public bool bought;
    public int minValue;
    public int maxValue;
}
