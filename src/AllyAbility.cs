/*
 * Turns a bot into a follower of another animal through SetAlly, and reverts it through
 * DeleteAlly. While allied, each Act keeps a path target, attacks when any tracked living enemy is
 * present and the ally is within maxPlayerDistance, and otherwise scans a sphere around itself for
 * activated AgressiveAbility animals to hunt. Trigger callbacks keep the enemy list and
 * targetReached up to date. On death it frees a pack slot when following the player in
 * angry-animal mode, and it leaves the ally's GetAllysAbility list.
 */
using System.Collections.Generic;
using System;
using Object = UnityEngine.Object;
using UnityEngine;
using Random = UnityEngine.Random;

[TargetRefresh (refreshType = RefreshMask.Timer, refreshMin = 0.2f, refreshMax = 5f, refreshTime = 2f)]
[Prefix("Союзник", "Ally", PrefixAttribute.PrefixType.Show)]
[RequiredAbility(typeof(PeacefulAbility), typeof(PathFindAbility), typeof(AttackAbility))]
public class AllyAbility : PassiveAbility, IItemChecker {
    public Action<AllyAbility> BecameAlly;

    public float maxPlayerDistance = 30;

    public PlayerTriggerCollider triggerCollider;

    public bool isAlly;

    public bool iFuckedWithYou;

    /// <summary>
    /// Radius of the sphere cast in Act, and the layers it hits.
    /// </summary>
    public float allyDefenseRadius;
    public LayerMask allyDefenseMask;

    PathFindAbility pathFindAbility;
    PeacefulAbility peacefulAbility;
    AttackAbility attackAbility;

    Health health;

    Animal ally;

    /// <summary>
    /// AgressiveAbility components of animals that were activated and alive when they entered the
    /// trigger.
    /// </summary>
    List<AgressiveAbility> enemies;

    public override void AbilityAwake () {
        base.AbilityAwake();
        this.enemies = new List<AgressiveAbility>();
        pathFindAbility = this.GetAbility<PathFindAbility>();
        peacefulAbility = this.GetAbility<PeacefulAbility>();
        attackAbility = this.GetAbility<AttackAbility>();
        health = this.GetAbility<Health>();
        // Subscribed once here. OnDeath unsubscribes only when an ally is set, and DeleteAlly
        // unsubscribes as well.
        health.Death += OnDeath;
    }

    private void OnDeath(Health health, string source) {
        // Decrements SizeOfPackAbility.spawned only when following the player in angry-animal
        // mode.
        if (ally == Player.Instance && GameManager.Instance.IsAngryAnimal) {
            var sizeOfPackAbility = ally.GetAbility<SizeOfPackAbility>();
            if (sizeOfPackAbility != null) {
                sizeOfPackAbility.spawned--;
            }
        }
        if (ally != null) {
            health.Death -= OnDeath;
            // Leaving the ally's list here means GetAllysAbility no longer holds a dead ally.
            ally.GetAbility<GetAllysAbility>().allies.Remove(this);
        }
        if (animal.mapMark != null) {
            Destroy(animal.mapMark);
        }
    }

    public override void Act () {
        base.Act ();

        if (!isAlly) {
            return;
        }

        // A missing target, for example a destroyed enemy, falls back to following the ally.
        if (pathFindAbility.target == null) {
            pathFindAbility.SetTarget(this, ally.transform);
        }

        if (enemies.Count > 0) {
            var allyDistance = Vector3.Distance(ally.transform.position, this.transform.position);
            // Leash check: with the default 30, an ally 35 away clears every enemy, so no attack
            // happens this tick.
            if (allyDistance > maxPlayerDistance) {
                enemies.Clear();
            }
            // Enemies killed since they entered the trigger are dropped before deciding whether to
            // attack.
            enemies.RemoveAll(o => o.GetAbility<Health>().Value <= 0);
            if (enemies.Count > 0) {
                attackAbility.Act();
            }
        } else {
            var targetAnimal = pathFindAbility.target.GetComponent<Animal>();
            var targetHealth = targetAnimal != null ? targetAnimal.GetAbility<Health>() : null;
            // A new target is searched for only when the bot is following the ally or its target
            // animal has died. Any other live target keeps being chased.
            if (pathFindAbility.target == ally.transform || (targetAnimal != null && targetHealth != null && targetHealth.Value == 0)) {
                var found = false;
                var hits = Physics.SphereCastAll(animal.animalTransform.position,
                                            allyDefenseRadius,
                                            Vector3.up,
                                            allyDefenseRadius,
                                            allyDefenseMask);
                // There is no break, so each qualifying hit overwrites the target and the last one
                // in the hits array wins.
                foreach (var hit in hits) {
                    var otherAnimal = hit.collider.GetComponent<Animal>();
                    if (otherAnimal != null){
                        var agressive = otherAnimal.GetAbility<AgressiveAbility>();
                        var health = otherAnimal.GetAbility<Health>();
                        if (agressive != null && agressive.activated && health != null && health.Value > 0) {
                            pathFindAbility.SetTarget(this, otherAnimal.transform);
                            found = true;
                        }
                    }
                }
                // No activated, living aggressor nearby sends the bot back to the ally.
                if (!found) {
                    pathFindAbility.SetTarget(this, ally.transform);
                }
            }
        }
    }

    /// <summary>
    /// Flags the path target as reached, and records animals that are aggressive, activated and
    /// alive as enemies.
    /// </summary>
    public void CheckItem (GameObject item) {
        if (pathFindAbility.target == item.transform) {
            pathFindAbility.targetReached = true;
        }
        var otherAnimal = item.GetComponent<Animal>();
        if (otherAnimal != null) {
            var agressive = otherAnimal.GetAbility<AgressiveAbility>();
            var health = otherAnimal.GetAbility<Health>();
            if (agressive != null && agressive.activated && health != null && health.Value > 0) {
                enemies.Add(agressive);
            }
        }
    }

    public void UncheckItem (GameObject item) {
        if (pathFindAbility.target == item.transform) {
            pathFindAbility.targetReached = false;
        }
        var otherAnimal = item.GetComponent<Animal>();
        if (otherAnimal != null) {
            var agressive = otherAnimal.GetAbility<AgressiveAbility>();
            if (agressive != null) {
                // List.Remove takes out one matching entry.
                enemies.Remove(agressive);
            }
        }
    }

    /// <summary>
    /// Takes the bot out of BotManager, allows the "home" tag for pathing, suppresses
    /// PeacefulAbility, switches the side to Ally, follows the new ally and registers with the
    /// trigger. The player's records are counted only in angry-animal mode. BecameAlly fires last,
    /// after all state is set.
    /// </summary>
    public void SetAlly (Animal animal) {
        BotManager.Instance.RemoveBot(this.animal as Bot);
        if (pathFindAbility != null) {
            pathFindAbility.SetTagAvailability("home", true);
        }
        if (peacefulAbility != null) {
            peacefulAbility.AddDeactivator(this);
        }
        this.isAlly = true;
        this.ally = animal;
        this.animal.side = Animal.Side.Ally;
        pathFindAbility.SetTarget(this, ally.transform);
        triggerCollider.AddItemChecker(this);
        if (this.ally == Player.Instance && GameManager.Instance.IsAngryAnimal) {
            RecordsCounter.Instance.allies++;
            RecordsCounter.Instance.spawnedAnimals++;
        }
        if (BecameAlly != null) {
            BecameAlly(this);
        }
    }

    public void DeleteAlly (Animal.Side newSide) {
        if (peacefulAbility != null) {
            peacefulAbility.RemoveDeactivator(this);
        }
        triggerCollider.RemoveItemChecker(this);
        // The bot leaves the ally's list before ally is cleared, because the next steps null that
        // reference.
        ally.GetAbility<GetAllysAbility>().allies.Remove(this);
        isAlly = false;
        ally = null;
        animal.side = newSide;
        health.Death -= OnDeath;
    }
}
