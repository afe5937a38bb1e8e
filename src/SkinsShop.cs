using UnityEngine;

/// <summary>
/// Holds the skins and the selected one (kept in PlayerPrefs). The player wears the selected skin,
/// and the other shop pages are told about every new selection.
/// </summary>
public class SkinsShop : ShopPanel
{
    public static SkinsShop Instance { get; private set; }

    public Skin[] skins;
    public int selectedSkin;

    /// <summary>
    /// At Start every Awake has run, so the player is there to wear the skin.
    /// </summary>
    private void Start()
    {
        Initialize();
    }

    public override void Initialize()
    {
        if (initialized) return;
        initialized = true;
        Instance = this;
        selectedSkin = PlayerPrefs.GetInt("SelectedSkin", selectedSkin);
        Wear();
    }

    public override void Select(int index)
    {
        selectedSkin = index;
        PlayerPrefs.SetInt("SelectedSkin", index);
        Wear();

        if (ShopController.Instance != null)
            foreach (var panel in ShopController.Instance.GetComponentsInChildren<ShopPanel>(true))
                if (panel != this)
                    panel.Select(index);
    }

    /// <summary>
    /// The player's customize ability keeps the index until it is active (CustomizeAbillity.SetCustom).
    /// </summary>
    private void Wear()
    {
        CustomizeMaterialAbility customize = Player.Instance != null ? Player.Instance.GetAbility<CustomizeMaterialAbility>() : null;
        if (customize != null)
            customize.SetCustom(selectedSkin);
    }
}
