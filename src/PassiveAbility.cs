/*
 * Runs Act repeatedly while the ability is active. On activation one coroutine is chosen by type:
 * once per frame, after each physics step, or every refreshTime seconds; any other type starts no
 * loop. In the per-frame and physics modes refreshTime is set to the step length before Act, so
 * Act can use it as its time step; in timed mode it is the interval itself. A nonzero delay is
 * consumed before the next Act.
 */
using System.Collections;
using UnityEngine;

public abstract class PassiveAbility : Ability
{
    /// <summary>
    /// Values are separate bits, so they can be combined into masks.
    /// </summary>
    public enum RefreshType
    {
        None = 1,
        Update = 1 << 1,
        FixedUpdate = 1 << 2,
        TimedDelay = 1 << 3,
        OnActivate = 1 << 4,
        OnDeactivate = 1 << 5
    }

    [HideInInspector]
    public RefreshType type;
    [Header("Passive")]
    public float refreshTime;
    [ColorBackground(ColorBackground.ColorType.DebugOnly)]
    public float delay;

    /// <summary>
    /// Handle of the running loop, kept so activation and deactivation can stop it.
    /// </summary>
    Coroutine mainCoroutine;

    protected override void OnActivate()
    {
        base.OnActivate();
        // Stops any earlier loop so activating again never leaves two loops running.
        StopMainCoroutine();

        switch (type)
        {
            case RefreshType.Update:
                mainCoroutine = StartCoroutine(UpdateCoroutine());
                break;
            case RefreshType.FixedUpdate:
                mainCoroutine = StartCoroutine(FixedUpdateCoroutine());
                break;
            case RefreshType.TimedDelay:
                mainCoroutine = StartCoroutine(TimedCoroutine());
                break;
        }
    }

    protected override void OnDeactivate()
    {
        base.OnDeactivate();
        StopMainCoroutine();
    }

    void StopMainCoroutine()
    {
        if (mainCoroutine != null)
        {
            StopCoroutine(mainCoroutine);
            mainCoroutine = null;
        }
    }

    IEnumerator UpdateCoroutine()
    {
        while (active)
        {
            // The wait comes first, so the first Act runs one frame after activation.
            yield return null;
            if (delay != 0)
                yield return Delay();

            // In Update mode refreshTime is the frame time, so regeneration and speed per second
            // scale correctly.
            refreshTime = Time.deltaTime;
            Act();
        }
    }

    IEnumerator FixedUpdateCoroutine()
    {
        while (active)
        {
            yield return new WaitForFixedUpdate();
            if (delay != 0)
                yield return Delay();

            refreshTime = Time.fixedDeltaTime;
            Act();
        }
    }

    IEnumerator TimedCoroutine()
    {
        while (active)
        {
            // The wait comes first, so the first Act runs one full interval after activation; Act
            // then sees refreshTime as the interval.
            yield return new WaitForSeconds(refreshTime);
            if (delay != 0)
                yield return Delay();

            Act();
        }
    }

    IEnumerator Delay()
    {
        if (delay > 0)
        {
            // Waits the delay once, then subtracts only the time waited, so a delay raised during
            // the wait leaves the rest for the next pass. Example: delay 3 raised to 5 meanwhile
            // leaves 2.
            float tempDelay = delay;
            yield return new WaitForSeconds(tempDelay);

            delay -= tempDelay;
        }
        else if (delay < 0)
            delay = 0;
    }
}
