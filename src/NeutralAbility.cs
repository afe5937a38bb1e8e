/*
 * Starts with the aggressive ability held off. The first damage makes the bot hostile: it
 * deactivates the peaceful ability, releases the aggressive one and deactivates itself.
 */
using UnityEngine;

[Prefix("Пасиивный бот","Neutral/passive. Переключает между мирным и агрессивным при получении урона", PrefixType.Show)]
[RequiredAbility(typeof(PeacefulAbility),typeof(AgressiveAbility))]
public class NeutralAbility : Ability
{
    private Health health;
    private PeacefulAbility peacefulAbility;
    private AgressiveAbility agressiveAbility;

    public override void AbilityStart()
    {
        base.AbilityStart();
        health = GetAbility<Health>();
        peacefulAbility = GetAbility<PeacefulAbility>();
        agressiveAbility = GetAbility<AgressiveAbility>();
        // Rage stays subscribed to Damaged, so later damage runs it again.
        agressiveAbility.AddDeactivator(this);
        health.Damaged += Rage;
    }

    public void Rage(Object source, Health health, string message)
    {
        peacefulAbility.AddDeactivator(this);
        agressiveAbility.RemoveDeactivator(this);
        AddDeactivator(this);
    }
}
