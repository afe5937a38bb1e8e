/*
 * Endurance stat that refills on each tick unless the animal is moving along its local z axis, and
 * that other code can raise or lower through Change. AbilityStart caches the current move ability
 * and subscribes to ChangeMoveTypeAbility, so that Act always reads the move ability that is
 * currently in use.
 */
using UnityEngine;
using AnalyticsPack;

[Prefix("Выносливость", "Endurance", PrefixAttribute.PrefixType.Show)]
public class Endurance : StatAbility
{
    BaseMoveAbility moveAbility;
    AttackAbility attackAbility;

    public float regenRate = 10;

    public float slowdownSpeedValue = 5;

    public override void AbilityStart()
    {
        moveAbility = GetAbility<BaseMoveAbility>();

        var chMove = GetAbility<ChangeMoveTypeAbility>();
        if(chMove)
        {
            chMove.MoveTypeChanged += ChangeMove;
        }

        attackAbility = GetAbility<AttackAbility>();

        base.AbilityStart();
    }

    void ChangeMove(BaseMoveAbility obj)
    {
        moveAbility = obj;
    }

    public override void Act()
    {
        float regen = regenRate;

        // Only the z component matters. For example, z = 0 gives the full regenRate, z = 0.3 gives
        // half of Regeneration, and z = 0.8 gives no regeneration.
        var z = Mathf.Abs(moveAbility.moveDirection.z);
        if (z > 0)
        {
            if (z > 0.5f)
            {
                regen = 0;
            }
            else
            {
                regen = Regeneration / 2;
            }
        }

        // Regeneration is scaled by refreshTime so that it acts as a per-second rate.
        Value += regen * refreshTime;
    }


    public void Change(float change)
    {
        Value += change;
    }

    public override void UpdateAnalyticsParams(EventsAnimal events)
    {
        base.UpdateAnalyticsParams(events);
        events.energy_current = Value / maxValue;
        events.endurance = level != 0 ? ((float)level / 10) : 0.0f;
    }
}
