using UnityEngine;

/// <summary>
/// A shop row for a player ability that is bought once; AbilitiesShop keeps it deactivated until
/// bought.
/// </summary>
public class BuyableAbility : MonoBehaviour
{
    public Ability ability;
    public string abilityTypeName;
    [HideInInspector] public bool bought;

    private void Awake()
    {
        if (ability == null)
            ability = UpgradableAbility.FindPlayerAbility(abilityTypeName);
    }
}
