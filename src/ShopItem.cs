using System;
using UnityEngine;

/// <summary>
/// An item shown in the shop, optionally on a mannequin. InitializeEvent tells listeners at Start
/// whether there is a mannequin to dress.
/// </summary>
public class ShopItem : MonoBehaviour
{
    public Mannequin mannequin;

    public event Action<bool> InitializeEvent;

    private void Start()
    {
        if (InitializeEvent != null)
            InitializeEvent(mannequin != null);
    }
}
