/*
 * Moves an animal through an ordered list of Age assets. Set applies one age's scale, ability
 * suppression, stats multiplier and materials, and for the player it also applies the water level
 * and capsule collider shape. Grow steps to the next age and wraps back to the first. AbilityAwake
 * has to run before any Set, because it records the capsule's starting shape, which is restored
 * for ages that leave the collider alone. Deactivators are registered under this ability, so
 * switching ages undoes only the suppression that the previous age added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using AnalyticsPack;

[Prefix("Рост", "Grow", PrefixAttribute.PrefixType.Show)]
public class AgeAbility : CustomizeAbillity {
    public Action<AgeAbility> Grew;
    public Action<AgeAbility> AgeChanged;
    public List<Age> ages;
    public Age currentAge;

    GameObject growUpParticles;

    GameObject seaLevelCollider;

    Vector3 capsuleCenterDef;
    float capsuleRadiusDef;
    float capsuleHeightDef;
    int capsuleDirectionDef;

    CapsuleCollider capsuleCollider;

    public override void AbilityAwake () {
        base.AbilityAwake ();
        // Grow wraps the selected index at this count.
        totalObjects = ages.Count;
        if (playerAbility) {
            // Only the player's capsule is resized, so only the player's default shape is saved.
            capsuleCollider = animal.GetComponent<CapsuleCollider>();
            if (capsuleCollider != null) {
                capsuleCenterDef = capsuleCollider.center;
                capsuleRadiusDef = capsuleCollider.radius;
                capsuleHeightDef = capsuleCollider.height;
                capsuleDirectionDef = capsuleCollider.direction;
            } else {
                Debug.LogError("Нет CapsuleCollider у игрока!");
            }
        }
    }

    public void Set (Age age, bool ignoreAnalytics = false) {
        if (animal.currentPlayer && !ignoreAnalytics) {
            Analytics.Instance.events.animal.Action(12);
        }
        // IndexOf gives -1 for an age that isn't in the list, so a later Grow would restart at
        // index 0.
        selected = ages.IndexOf (age);
        animal.animalTransform.localScale = Vector3.one * age.Scale;
        var forDeactivate = new List<Ability>();
        foreach (var abilityType in age.AbilitiesTypesToDeactivate) {
            var type = Type.GetType (abilityType);
            var ability = animal.GetAbility (type);
            if (ability != null) {
                forDeactivate.Add (ability);
            }
        }
        var forActivate = new List<ActiveAbility> ();
        foreach (var abilityType in age.AbilitiesTypesToActivate) {
            var type = Type.GetType (abilityType);
            var ability = animal.GetAbility (type) as ActiveAbility;
            if (ability != null) {
                forActivate.Add (ability);
            }
        }
        // Lifts suppression only from abilities the old age switched off and the new age doesn't.
        // For example, if the old age deactivates A and B and the new one deactivates B, only A
        // gets RemoveDeactivator.
        if (currentAge != null) {
            var oldForDeactivate = new List<Ability>();
            foreach (var abilityType in currentAge.AbilitiesTypesToDeactivate) {
                var type = Type.GetType (abilityType);
                var ability = animal.GetAbility (type);
                if (ability != null) {
                    oldForDeactivate.Add (ability);
                }
            }
            foreach (var ability in forDeactivate) {
                oldForDeactivate.Remove (ability);
            }
            foreach (var ability in oldForDeactivate) {
                ability.RemoveDeactivator (this);
            }
        }
        foreach (var ability in forDeactivate) {
            ability.AddDeactivator (this);
        }
        // Sets the attack, movement and health multipliers directly from the age, so they replace
        // the previous age's values instead of stacking.
        ApplyStatsMultiplier (age.StatsMultiplier);
        var customizeAbilities = this.GetAbilities<CustomizeAbillity> ();
        // Other customize abilities are suppressed while unique materials are used. The materials
        // go onto the renderers of the CustomizeMaterialAbility components.
        if (age.UniqueMaterials != null && age.UniqueMaterials.Length > 0) {
            foreach (var ability in customizeAbilities) {
                if (ability != this) {
                    ability.AddDeactivator (this);
                }
            }
            var materialAbilities = this.GetAbilities<CustomizeMaterialAbility>();
            int renderCount = 0;
            if (materialAbilities.Count > 0) {
                foreach (var ability in materialAbilities) {
                    renderCount += ability.renderers.Length;
                    foreach (var renderer in ability.renderers) {
                        renderer.sharedMaterials = age.UniqueMaterials;
                    }
                }
            }
            // Fallback for when there are no material abilities or they list no renderers: every
            // MeshRenderer and SkinnedMeshRenderer under the animal gets the materials.
            if (materialAbilities.Count == 0 || renderCount == 0) {
                var allRenderers = animal.GetComponentsInChildren<Renderer>().Where(o => o as MeshRenderer || o as SkinnedMeshRenderer);
                foreach (var renderer in allRenderers) {
                    renderer.sharedMaterials = age.UniqueMaterials;
                }
            }
        } else {
            // Ages without unique materials release the other customize abilities and call
            // SetCustom(false) on them.
            foreach (var ability in customizeAbilities) {
                if (ability != this) {
                    ability.RemoveDeactivator (this);
                    ability.SetCustom (false);
                }
            }
        }
        // Assigned before AgeChanged fires and before the player block below, which both read
        // currentAge.
        currentAge = age;
        if (AgeChanged != null) {
            AgeChanged (this);
        }
        if (playerAbility) {
            if (currentAge.ChangeSeaLevel) {
                if (seaLevelCollider == null) {
                    seaLevelCollider = GameObject.FindGameObjectWithTag ("water");
                }
                if (seaLevelCollider != null) {
                    // A negative delta.y means the new water level is higher. The animal is then
                    // shifted by the same offset, so water moving from y 0 to y 2 gives delta.y -2
                    // and lifts the animal by 2. Lowering the water leaves the animal where it is.
                    var delta = seaLevelCollider.transform.localPosition - currentAge.SeaLevel;
                    if (delta.y < 0) {
                        animal.transform.position -= delta;
                    }
                    Debug.Log ("<color=magenta>Уровень воды изменен</color>");
                    seaLevelCollider.transform.localPosition = currentAge.SeaLevel;
                }
            }
            if (currentAge.ChangeCapsuleCollider) {
                if (capsuleCollider != null) {
                    Debug.Log("<color=magenta>Коллайдер игрока изменен</color>");
                    capsuleCollider.center = currentAge.Center;
                    capsuleCollider.radius = currentAge.Radius;
                    capsuleCollider.height = currentAge.Height;
                    capsuleCollider.direction = (int)currentAge.Direction;
                }
            } else if (capsuleCollider != null) {
                capsuleCollider.center = capsuleCenterDef;
                capsuleCollider.radius = capsuleRadiusDef;
                capsuleCollider.height = capsuleHeightDef;
                capsuleCollider.direction = capsuleDirectionDef;
            }
        }
    }

    /// <summary>
    /// Reapplies the age at the current index, as Grow does after advancing.
    /// </summary>
    protected override void Set (bool ignoreAnalytics = false) {
        var age = ages [selected];
        Set (age, ignoreAnalytics);
    }

    public void Grow () {
        // With 3 ages, an index of 2 becomes 3, which wraps to 0.
        selected++;
        if (selected >= totalObjects) {
            selected = 0;
        }
        Set ();
        if (playerAbility) {
            Mission.Progress(TaskType.GrowUp, 1);
        }

        // Unity's null check treats the particles as null once the 5-second Destroy has run, so
        // the next Grow after that spawns a new set.
        if (growUpParticles == null && GamePrefabs.Prefabs.childGrowUpParticles != null) {
            growUpParticles = Instantiate (GamePrefabs.Prefabs.childGrowUpParticles, animal.animalTransform.position, GamePrefabs.Prefabs.childGrowUpParticles.transform.rotation);
            Destroy (growUpParticles, 5f);
        }
        if (Grew != null) {
            Grew (this);
        }
    }

    /// <summary>
    /// Overwrites the attack damageMultiplier and the health maxValueMultiplier. Move abilities get
    /// the multiplier registered under this ability, and only those already initialized.
    /// </summary>
    protected void ApplyStatsMultiplier (float multiplier) {
        var attackAbility = this.GetAbility<AttackAbility> ();
        if (attackAbility != null) {
            attackAbility.damageMultiplier = multiplier;
        }
        var moveAbilities = this.GetAbilities<BaseMoveAbility> ();
        foreach (var ability in moveAbilities) {
            if (ability.initialized) {
                ability.AddMultiplier (this, multiplier);
            }
        }
        var healthAbility = this.GetAbility<Health> ();
        if (healthAbility != null) {
            healthAbility.maxValueMultiplier = multiplier;
        }
    }

    public override void UpdateAnalyticsParams (EventsAnimal events) {
        base.UpdateAnalyticsParams (events);
        // Reported as 1-based, so the first age is sent as 1.
        events.age = selected + 1;
    }
}
