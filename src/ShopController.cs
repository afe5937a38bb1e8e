using UnityEngine;

/// <summary>
/// The shop: its pages are this object's children. Every page is initialized at Start, so bought
/// levels apply to the player before the shop is ever shown.
/// </summary>
public class ShopController : MonoBehaviour
{
    public static ShopController Instance { get; private set; }
    public static AbilitiesShop statsShop, abilitiesShop;

    public SkinsShop skinsShop;
    public AbilitiesShop statsPanel, abilitiesPanel;

    private void Awake()
    {
        Instance = this;
        statsShop = statsPanel;
        abilitiesShop = abilitiesPanel;
    }

    private void Start()
    {
        if (skinsShop != null)
            skinsShop.Initialize();
        foreach (var panel in GetComponentsInChildren<ShopPanel>(true))
            panel.Initialize();
    }

    /// <summary>
    /// Shop buttons call this: the page is shown alone.
    /// </summary>
    public void Open(ShopPanel panel)
    {
        foreach (var page in GetComponentsInChildren<ShopPanel>(true))
            page.gameObject.SetActive(page == panel);
        panel.Initialize();
        panel.OnOpen();
    }
}
