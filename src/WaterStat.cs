/*
 * Thirst stat advanced by the base Act. When Value is exactly zero, it applies thirst damage to
 * Health on each tick.
 */
using System.Xml.Serialization;
using UnityEngine;
using UnityEngine.Assertions;

[TargetRefresh(refreshType = RefreshMask.UpdateOrTimer, preferredRefresh = PassiveAbility.RefreshType.TimedDelay, refreshMin = 0, refreshMax = 3, refreshTime = 0.3f)]
[Prefix("Жажда", null, PrefixAttribute.PrefixType.Show)]
[RequiredAbility(typeof(DrinkAbility), typeof(Health))]
public class WaterStat : StatAbility
{
    Health health;
    public float damageSpeed = 0.3f;

    public override void AbilityStart()
    {
        base.AbilityStart();

        health = GetAbility<Health>();
    }

    public override void Act()
    {
        base.Act();

        if (Value == 0)
        {
            // Non-attack damage per tick. For example, damageSpeed 0.3 with refreshTime 0.3
            // removes 0.09 health.
            health.ApplyDamage(this, "thirst", damageSpeed * refreshTime, false);
        }
    }
}
