/*
 * Makes a bot chase the player once the player comes within agressiveRadius. It gives up when the
 * player is farther than letItGoRadius from the spot where the chase began. While chasing, it
 * suppresses PeacefulAbility and registers with the trigger collider as an item checker. It also
 * collects living animals whose side is in animalsToAttack, picking them up from the trigger or
 * from whoever damaged it. While at least one is tracked, movement is suppressed and
 * AttackAbility.Act runs on every Act. Death events prune the list and retarget the player.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

[TargetRefresh (refreshType = RefreshMask.UpdateOrTimer, refreshMin = 0.5f, refreshMax = 5f, refreshTime = 2f, preferredRefresh = PassiveAbility.RefreshType.TimedDelay)]
[Prefix ("Агрессивный", "Agressive", PrefixAttribute.PrefixType.Show)]
[RequiredAbility (typeof(PeacefulAbility), typeof(PathFindAbility), typeof(AttackAbility))]
public class AgressiveAbility : PassiveAbility, IItemChecker {
    public float agressiveRadius = 20;
    public float letItGoRadius = 30;

    public PlayerTriggerCollider triggerCollider;

    /// <summary>
    /// Squared once in AbilityStart and compared with sqrMagnitude, which avoids square roots. A
    /// radius of 20 becomes 400.
    /// </summary>
    private float agressiveRadiusSquared;
        private float letItGoRadiusSquared;

        private Transform player;

    private PeacefulAbility peaceful;
    private PathFindAbility pathFinder;
    private AttackAbility attackAbility;
    private Health health;
    private List<MoveAbility> moves;

    public bool activated;

    private Vector3 agressiveStartPos;

    private List<Animal> otherAnimals;
        /// <summary>
        /// Depends on Player.Instance already existing. It also needs the PathFindAbility that the
        /// RequiredAbility attribute demands, which is used without a null check.
        /// </summary>
        public override void AbilityStart () {
        base.AbilityStart ();
        if (triggerCollider == null) {
            triggerCollider = animal.GetComponentInChildren<PlayerTriggerCollider> ();
        }
        agressiveRadiusSquared = agressiveRadius * agressiveRadius;
        letItGoRadiusSquared = letItGoRadius * letItGoRadius;

        otherAnimals = new List<Animal>();

        player = Player.Instance.transform;

        peaceful = this.GetAbility<PeacefulAbility> ();
        pathFinder = this.GetAbility<PathFindAbility> ();
        attackAbility = this.GetAbility<AttackAbility> ();
        moves = this.GetAbilities<MoveAbility> ();
        health = this.GetAbility<Health> ();
        if (health != null) {
            health.Damaged += OnDamaged;
        }
        pathFinder.needToLookAtTarget = true;
    }

    /// <summary>
    /// Ignored while the ability is inactive. Otherwise it retargets the attacker and starts
    /// tracking the attacker if it is hostile and still alive.
    /// </summary>
    private void OnDamaged (UnityEngine.Object source, Health health, string message) {
        if (active) {
            var ability = source as Ability;
            if (ability != null) {
                pathFinder.SetTarget (this, ability.animal.animalTransform);

                var otherAnimal = ability.animal;
                if (otherAnimal != null && this.animal.animalsToAttack.Contains(otherAnimal.side) && !otherAnimals.Contains(otherAnimal)) {
                    var otherHealth = otherAnimal.GetAbility<Health>();
                    if (otherHealth != null && otherHealth.Value > 0) {
                        otherAnimals.Add(otherAnimal);
                        otherHealth.Death += RecheckAnimals;
                    }
                }
            }
        }
    }

    public override void Act () {
        base.Act ();

        if (!activated) {
            var difference = animal.animalTransform.position - player.position;
            var distanceSquared = difference.sqrMagnitude;
            // For example, with radius 20 a player 15 away gives 225, which is below 400, so the
            // chase starts.
            if (distanceSquared < agressiveRadiusSquared) {
                activated = true;
                // The release distance is measured from this spot and not from the bot. With the
                // default 30, the player standing 31 from here ends the chase even when the bot is
                // right beside them.
                agressiveStartPos = animal.animalTransform.position;
                if (peaceful != null) {
                    peaceful.AddDeactivator (this);
                }
                pathFinder.SetTarget (this, player);
                triggerCollider.AddItemChecker(this);
            }
        } else {
            var difference = agressiveStartPos - player.position;
            var distanceSquared = difference.sqrMagnitude;
            if (distanceSquared > letItGoRadiusSquared) {
                activated = false;
                if (peaceful != null) {
                    peaceful.RemoveDeactivator (this);
                }
                // Targeting its own transform stops the pursuit.
                pathFinder.SetTarget(this, animal.animalTransform);

                triggerCollider.RemoveItemChecker(this);
            } else {
                // Reached exactly while the trigger collider currently holds the target's object.
                pathFinder.targetReached = triggerCollider.collidedObjects.Contains (pathFinder.target.gameObject);
            }
        }
        // Fighting requires both an active chase and at least one tracked hostile. Movement
        // deactivators are added or removed under this ability every tick to match.
        var newActive = activated && otherAnimals.Count > 0;
        if (newActive) {
            moves.ForEach (move => { move.AddDeactivator (this); });
            attackAbility.Act();
        } else {
            moves.ForEach (move => { move.RemoveDeactivator (this); });
        }
    }

    private void RecheckAnimals (Health health, string source) {
        // Drops destroyed animals and those with no health left. Once none remain, the bot goes
        // back to pursuing the player.
        otherAnimals.RemoveAll(o => o == null || o.GetAbility<Health>().Value <= 0);
        if (otherAnimals.Count == 0) {
            pathFinder.targetReached = false;
            pathFinder.SetTarget(this, player);
        }
    }

    protected override void OnActivate () {
        base.OnActivate ();
        triggerCollider.RecheckItems ();
    }

    /// <summary>
    /// Flags the path target as reached. Hostile, living animals that aren't tracked yet are added,
    /// and their Death event is subscribed so RecheckAnimals can prune them later.
    /// </summary>
    public void CheckItem (GameObject item) {
        if (item.transform == pathFinder.target) {
            pathFinder.targetReached = true;
        }
        var otherAnimal = item.GetComponent<Animal>();
        if (otherAnimal != null && this.animal.animalsToAttack.Contains(otherAnimal.side) && !otherAnimals.Contains(otherAnimal)) {
            var otherHealth = otherAnimal.GetAbility<Health>();
            if (otherHealth != null && otherHealth.Value > 0) {
                otherAnimals.Add(otherAnimal);
                otherHealth.Death += RecheckAnimals;
            }
        }
    }

    public void UncheckItem (GameObject item) {
        if (item.transform == pathFinder.target) {
            pathFinder.targetReached = false;
        }
        var otherAnimal = item.GetComponent<Animal>();
        // Remove returns false for animals that were never tracked, so the handler is unsubscribed
        // only from animals that were subscribed.
        if (otherAnimal != null && otherAnimals.Remove(otherAnimal)) {
            otherAnimal.GetAbility<Health>().Death -= RecheckAnimals;
        }
    }
}
