// Stand-in for the advertising package (AdvertisingPack.Ads, AdsManager, AdsController, MyAdsManager).
// Not the package's code; written from what src calls. Shows are logged and recorded, never paid for.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace AdvertisingPack.Ads
{
    public static class Banner
    {
        /// <summary>Stand-in only: whether the banner is on screen.</summary>
        public static bool visible = true;

        public static void Hide()
        {
            visible = false;
            Console.WriteLine("[ads] banner hide");
        }
    }
}

/// <summary>Global: AdsControl.cs calls it without a using.</summary>
public class AdsManager
{
    public static AdsManager Instance { get; } = new AdsManager();

    /// <summary>Stand-in only: placements shown, in order.</summary>
    public readonly List<string> shown = new List<string>();
    /// <summary>Stand-in only: each hold as (realtime it was asked, seconds).</summary>
    public readonly List<(float time, float seconds)> holds = new List<(float, float)>();
    /// <summary>Realtime until which interval ads are held.</summary>
    public float holdUntil;

    public void Show(string placement)
    {
        shown.Add(placement);
        Console.WriteLine("[ads] show " + placement);
    }

    public void HoldIntervalAdsForSeconds(float seconds)
    {
        float now = Time.realtimeSinceStartup;
        holds.Add((now, seconds));
        holdUntil = Math.Max(holdUntil, now + seconds);
    }
}

/// <summary>Global: AbilitiesShop.cs calls it without a using; shows go to the same record as AdsManager.</summary>
public class AdsController
{
    public static AdsController Instance { get; } = new AdsController();

    public static implicit operator bool(AdsController controller) => controller != null;

    public void Show(string placement) => AdsManager.Instance.Show(placement);
}

/// <summary>Ads load state. Ads count as loaded at once, so a listener is called back when it is added.</summary>
public static class MyAdsManager
{
    private static readonly List<Action<bool>> listeners = new List<Action<bool>>();
    public static void AddOnLoadListener(Action<bool> listener)
    {
        listeners.Add(listener);
        listener(true);
    }

    public static void RemoveOnLoadListener(Action<bool> listener) => listeners.Remove(listener);
}
