/*
 * Spawns a random blood particle effect at the animal on each Damaged event, and removes it after
 * 5 seconds. It subscribes on activation and unsubscribes on deactivation, and it runs only when
 * blood is enabled in GamePrefabs.
 */
using UnityEngine;

[Prefix("Всплески крови", null, PrefixAttribute.PrefixType.Show)]
[RequiredAbility(typeof(Health))]
public class SplashBloodAbility : Ability
{
    private Health health;

    public override void AbilityStart()
    {
        if (GamePrefabs.Prefabs.useBlood)
        {
            health = GetAbility<Health>();
        }
        else
        {
            // With blood turned off, health stays null, so OnActivate never subscribes.
            AddDeactivator(this);
        }

        base.AbilityStart();
    }

    protected override void OnActivate()
    {
        base.OnActivate();

        if (health != null)
        {
            health.Damaged += OnDamage;
        }
    }

    protected override void OnDeactivate()
    {
        base.OnDeactivate();

        if (health != null)
        {
            health.Damaged -= OnDamage;
        }
    }

    public void OnDamage(Object source, Health health, string message)
    {
        var go = Instantiate(GamePrefabs.Prefabs.bloodParticles.RandomItem(), animal.animalTransform.position, animal.animalTransform.rotation);

        Destroy(go, 5);
    }
}
