/// <summary>Binds a screen bar to the player's stat for one interface layout (Interface_changer).</summary>
[System.Serializable]
public class BarAbility
{
    public StatBar bar;
    public StatAbility ability;
}
