using UnityEngine;

/// <summary>
/// One page of the shop. ShopController calls Initialize once, then OnOpen on every opening;
/// Select tells the page which skin is now selected.
/// </summary>
public abstract class ShopPanel : MonoBehaviour
{
    protected bool initialized;

    public virtual void Initialize()
    {
        initialized = true;
    }

    public virtual void OnOpen() { }

    public virtual void Select(int index) { }
}
