/*
 * Hunger stat whose Value is advanced by the base Act. When Value is exactly zero, Act applies
 * starvation damage to Health on each tick.
 */
using System.Xml.Serialization;
using UnityEngine;
using UnityEngine.Assertions;
using AnalyticsPack;

[Prefix("Сытость", null, PrefixAttribute.PrefixType.Show)]
[RequiredAbility(typeof(Health), typeof(EatAbility))]
public class Satiety : StatAbility
{

    Health health;

    public float damageSpeed = 1;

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
            // The damage is per tick. For example, damageSpeed 1 and refreshTime 0.5 remove 0.5
            // health. The hit is not marked as an attack, so no hurt sound plays.
            health.ApplyDamage(this, "starving", damageSpeed * refreshTime, false);
        }
    }

    public override void UpdateAnalyticsParams(AnalyticsPack.EventsAnimal events)
    {
        base.UpdateAnalyticsParams(events);
        events.hungry_current = Value / maxValue;
        events.hunger = level != 0 ? ((float)level / 10) : 0.0f;
    }
}
