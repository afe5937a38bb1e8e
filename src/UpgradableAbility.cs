using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A shop row for one of the player's abilities, named by abilityTypeName. Its buy button calls
/// Buy, which asks the shop to upgrade the ability at this row's index.
/// </summary>
public class UpgradableAbility : MonoBehaviour
{
    public Ability ability;
    public string abilityTypeName;
    [HideInInspector] public int index;
    public int[] levelsPrices;
    public Text nameText;
    public Text priceText;
    public GameObject buyButton;
    public LevelBar bar;

    public event Action<int> UpgradeEvent;

    /// <summary>
    /// Public: AbilitiesShop calls it for rows whose object has not woken yet.
    /// </summary>
    public void Awake()
    {
        if (ability == null)
            ability = FindPlayerAbility(abilityTypeName);
    }

    public void Buy()
    {
        if (UpgradeEvent != null)
            UpgradeEvent(index);
    }

    /// <summary>
    /// The player's ability of the named type, or null.
    /// </summary>
    internal static Ability FindPlayerAbility(string typeName)
    {
        Type type = string.IsNullOrEmpty(typeName) ? null : Type.GetType(typeName);
        if (type == null || Player.Instance == null)
            return null;
        return Player.Instance.GetAbility(type);
    }
}
