/*
 * Removes game objects after a delay, with one timer per object kept in a dictionary on a runner
 * that is created on first use. Destroy adds or replaces a timer, RefreshTimer restarts it from
 * its full delay, Cancel drops it, and Update destroys objects whose time is up. Before the first
 * Destroy call there is no runner, so RefreshTimer and Cancel do nothing.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Removes objects after a delay that can be restarted or cancelled. Runs on a hidden object made on first use.
/// </summary>
public class DestroyManager : MonoBehaviour
{
    class Timer { public float delay, end; }

    static DestroyManager runner;
    readonly Dictionary<GameObject, Timer> timers = new Dictionary<GameObject, Timer>();

    static DestroyManager Runner
    {
        get
        {
            if (runner == null)
                runner = new GameObject("DestroyManager").AddComponent<DestroyManager>();
            return runner;
        }
    }

    /// <summary>fallOnGround drops the object onto the ground below it first.</summary>
    public static void Destroy(GameObject obj, float delay, bool fallOnGround)
    {
        if (fallOnGround)
            DropOnGround(obj.transform);
        // Calling this again for the same object replaces its timer instead of adding a second
        // one.
        Runner.timers[obj] = new Timer { delay = delay, end = Time.time + delay };
    }

    public static void RefreshTimer(GameObject obj)
    {
        // For example, a delay of 5 refreshed at time 12 now ends at 17.
        if (runner != null && runner.timers.TryGetValue(obj, out var timer))
            timer.end = Time.time + timer.delay;
    }

    public static void Cancel(GameObject obj)
    {
        if (runner != null)
            runner.timers.Remove(obj);
    }

    static void DropOnGround(Transform target)
    {
        int mask = GamePrefabs.Instance != null ? GamePrefabs.Prefabs.onDeathFallLayerMask.value : Physics.DefaultRaycastLayers;
        float nearest = float.MaxValue;
        // The ray starts half a unit up, so an object already resting on the ground still hits it.
        // Hits on the object's own hierarchy are skipped.
        foreach (var hit in Physics.RaycastAll(target.position + Vector3.up * 0.5f, Vector3.down, 1000, mask, QueryTriggerInteraction.Ignore))
        {
            if (hit.distance < nearest && !IsPartOf(hit.transform, target))
            {
                nearest = hit.distance;
                target.position = hit.point;
            }
        }
    }

    static bool IsPartOf(Transform t, Transform root)
    {
        for (; t != null; t = t.parent)
            if (t == root)
                return true;
        return false;
    }

    void Update()
    {
        // Due objects are gathered first because the dictionary can't change while it is
        // enumerated. Objects already destroyed elsewhere also leave here.
        var due = new List<GameObject>();
        foreach (var pair in timers)
            if (pair.Key == null || Time.time >= pair.Value.end)
                due.Add(pair.Key);
        foreach (var obj in due)
        {
            timers.Remove(obj);
            if (obj != null)
                Object.Destroy(obj);
        }
    }
}
