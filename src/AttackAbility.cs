/*
 * A timed melee hit. Act starts the attack animation, records the start time, holds movement for
 * animationDuration and charges endurance. Update then calls ActAttack attackDelay seconds later,
 * which damages each hostile animal inside the trigger. It stops after the first kill when
 * singeAnimalPerAttack is true. Attack fires before any damage, Attacked fires per hit and Kill
 * fires per kill. The player's damage comes from the perLevelDamage table, which cloud data fills.
 */
using System;
using AnalyticsPack;
using UnityEngine;
using Random = UnityEngine.Random;

[UsesAnimation ("", "", tag = "attack")]
[Prefix("Атака", "Attack", PrefixAttribute.PrefixType.Show)]
public class AttackAbility : ActiveAbility {
    public Action<AttackAbility, Health> Attacked;
    public Action Attack;
    public Action<Animal> Kill;

    [Header ("Attack")]
    public float damage = 10;
    /// <summary>
    /// AgeAbility sets this per age, and it scales every hit.
    /// </summary>
    public float damageMultiplier = 1;
    public float[] perLevelDamage;

    public float attackDelay = 0.2f;
    public float animationDuration = 0.3f;
    public bool singeAnimalPerAttack = true;

    public float enduranceCost = 5f;

    public PlayerTriggerCollider trigger;

    private float attackStartTime = -1;

    private BaseMoveAbility moveAbility;
    private Endurance endurance;

    [HideInInspector]
    public Coroutine showEnemiesHealthCoroutine;

    public override void AbilityAwake () {
        base.AbilityAwake ();
        AddActivator (this);
    }

    public override void AbilityStart () {
        if (trigger == null) {
            trigger = animal.GetComponentInChildren<PlayerTriggerCollider> ();
        }
        base.AbilityStart ();
        moveAbility = this.GetAbility<BaseMoveAbility> ();
        endurance = this.GetAbility<Endurance> ();
    }

    protected override void Update() {
        base.Update();
        // attackStartTime of -1 means no attack pending; damage lands attackDelay seconds after
        // Act.
        if (attackStartTime >= 0 && attackStartTime + attackDelay <= Time.time) {
            ActAttack();
            attackStartTime = -1;
        }
    }

    private bool CheckEndurance() {
        if (endurance != null){
            if (endurance.Value >= enduranceCost){ return true; }else{ return false; }
        } else{ return true; }
    }

    /// <summary>
    /// A new attack starts only when none is pending. Calls made while one is pending still reset
    /// the movement delay and charge endurance.
    /// </summary>
    public override void Act () {
        if (attackStartTime == -1)
        {
            base.Act();
            attackStartTime = Time.time;
            animal.animators.ForEach(animator => { animator.SetTrigger("attack"); });
        }
        moveAbility.delay = animationDuration;
        if (endurance != null)
        {
            endurance.Change(-enduranceCost);
        }
    }

    void ActAttack () {
        if (Attack != null) {
            Attack ();
        }
        // Null entries, such as destroyed objects still listed by the trigger, are skipped.
        foreach (var item in trigger.collidedObjects) {
            if (item == null) {
                continue;
            }
            var otherAnimal = item.GetComponent<Animal> ();
            if (otherAnimal != null && animal.animalsToAttack.Contains(otherAnimal.side)) {
                var otherHealth = otherAnimal.GetAbility<Health> ();
                if (otherHealth != null) {
                    // Final damage is damage times damageMultiplier, so 10 × 1.5 deals 15.
                    var killed = otherHealth.ApplyDamage (this, "attacked by " + animal.name, damage * damageMultiplier, true);
                    if (Attacked != null) {
                        Attacked (this, otherHealth);
                    }
                    
                    if (killed) {
                        if (Kill != null) {
                            Kill (otherAnimal);
                        }
                        if (singeAnimalPerAttack) {
                            break;
                        }
                    }
                } else {
                    Debug.Log ("There is no Health on " + otherAnimal.name + ". Make sure everything is fine.", otherAnimal);
                }
            }
        }
    }

    public override void UpdateLevel () {
        base.UpdateLevel ();
        if (playerAbility) {
            // Only the player's damage follows the table, and level must be a valid index into it.
            damage = perLevelDamage [level];
        }
    }

    public override void ApplyCloudData (Animal.CloudAbilitiesData data) {
        for (var i = 0; i < perLevelDamage.Length; i++) {
            // The table keeps its length. For example, base 10 and bonus 2 give 10, 12, 14 and so
            // on.
            perLevelDamage [i] = data.baseLevel + data.perLevelBonus * i;
        }
    }
}
