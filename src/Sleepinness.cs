/*
 * Wakefulness stat advanced by the base Act. At or below 0.5, it slows an active flight once or
 * forces sleep; above that, it restores the cached flight speed. flightSpeed is cached from
 * FlyAbility at start and again on each flyUpdateLevelEvent, so it holds the unslowed speed.
 */
using UnityEngine;
using AnalyticsPack;

[Prefix("Бодрость", null, PrefixAttribute.PrefixType.Show)]
[RequiredAbility(typeof(SleepAbility))]
public class Sleepinness : StatAbility
{
    SleepAbility sleepAbility;
    FlyAbility flyAbility;

    bool isSlower;

    [Range(0.05f, 1)]
    public float moveSlowDown = 0.35f;

    float flightSpeed = 1;

    public override void AbilityStart()
    {
        base.AbilityStart();

        sleepAbility = GetAbility<SleepAbility>();
        flyAbility = GetAbility<FlyAbility>();

        if (flyAbility != null)
        {
            flyAbility.flyUpdateLevelEvent += SetFlightSpeed;

            SetFlightSpeed();
        }
    }

    public override void Act()
    {
        base.Act();

        // The threshold is an absolute 0.5, not a fraction of maxValue.
        if (Value <= 0.5f)
        {
            if (flyAbility != null && flyAbility.active)
            {
                // isSlower makes sure the multiplier is applied only once. For example, a speed of
                // 10 becomes 3.5 with moveSlowDown 0.35.
                if (!isSlower)
                {
                    flyAbility.moveSpeed *= moveSlowDown;
                    
                    isSlower = true;
                }
            }
            else
            {
                // This runs every tick while Value stays low; a forced sleep already running is left
                // to finish.
                sleepAbility.ForcedSleep();
            }
        }
        else if (isSlower && flyAbility != null && flyAbility.active)
        {
            // The cached speed is assigned back rather than dividing by moveSlowDown, which keeps
            // the speed that was in effect at the last level update.
            flyAbility.moveSpeed = flightSpeed;
            isSlower = false;
        }
    }

    public void Regen(float regen)
    {
        Value += regen;
    }

    void SetFlightSpeed()
    {
        flightSpeed = flyAbility.moveSpeed;
    }

    public override void UpdateAnalyticsParams(AnalyticsPack.EventsAnimal events)
    {
        base.UpdateAnalyticsParams(events);
        events.sleepy_current = Value / maxValue;
        events.sleep = level != 0 ? ((float)level / 10) : 0.0f;
    }
}
