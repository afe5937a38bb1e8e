/*
 * Runs an area poison attack. The trigger collider calls CheckItem and UncheckItem, which keep
 * otherAnimalsHealths as the attackable animals currently in range. Act spends venom, starts the
 * cooldown, plays the effect and animation, and marks every in-range health as poisoned. Update
 * then deals damagePerSecond scaled by frame time until poisonDuration has passed since the last
 * hit. Each venom change decides whether the ability can be activated.
 */
using System.Collections.Generic;
using UnityEngine;
using static MissionsController;

[UsesAnimation("poisonAttack")]
[Prefix("Ядовитая атака", "Poison attack", PrefixAttribute.PrefixType.Show), RequiredAbility(typeof(Venom))]
public class PoisonAttack : ActiveAbility, IItemChecker {

    public PlayerTriggerCollider trigger;
    public GameObject effectPrefab;

    public float poisonDuration = 10;
    public float perLevelDurationEncrease = 2;

    public float damagePerSecond = 5;
    public float neededVenom = 15;
    public float baseCooldown = 15;

    public System.Action<PoisonAttack, Health> Attacked;

    Venom venom;
    float baseDuration;
    Endurance endurance;
    List<Health> otherAnimalsHealths;
    List<PoisonedHealth> poisonedHealths;

    public class PoisonedHealth
    {
        public Health health;
        public float startTime;

        public PoisonedHealth(Health health)
        {
            this.health = health;
            startTime = Time.time;
        }
    }

    public override void AbilityAwake()
    {
        otherAnimalsHealths = new List<Health>();
        poisonedHealths = new List<PoisonedHealth>();
        disableAbilityItself = false;

        // baseDuration is captured before any level update, so UpdateLevel always adds to the
        // inspector value.
        baseDuration = poisonDuration;
        venom = GetAbility<Venom>();
        if (venom != null)
        {
            venom.ValueChanged += OnVenomChanged;
        }
        base.AbilityAwake();
    }

    public override void AbilityStart()
    {
        base.AbilityStart();
        trigger.AddItemChecker(this);
    }

    public override void Act()
    {
        base.Act();
        if (venom)
        {
            venom.Value -= neededVenom;
        }
        buttonCoolDown.SetTimer(baseCooldown);

        if (effectPrefab != null)
        {
            GameObject effect = Instantiate(effectPrefab, animal.transform.position, animal.transform.rotation);
            AudioSource source = effect.GetComponent<AudioSource>();
            if (source != null)
            {
                source.volume = SoundManager.globalSoundsVolume;
                // The sound starts one second after the effect spawns, and the effect object is
                // destroyed after 5 seconds.
                source.PlayDelayed(1);
            }
            Destroy(effect, 5);
        }

        animal.animators.ForEach(animator => animator.SetTrigger("poisonAttack"));

        foreach (Health health in otherAnimalsHealths)
        {
            if (health == null)
            {
                continue;
            }

            // A repeat hit restarts the timer instead of stacking a second entry. Death is
            // subscribed only on the first hit.
            PoisonedHealth poisonedHealth = poisonedHealths.Find(o => o.health == health);
            if (poisonedHealth == null)
            {
                poisonedHealth = new PoisonedHealth(health);
                health.Death += OnAnimalDies;
                poisonedHealths.Add(poisonedHealth);
            }
            else
            {
                poisonedHealth.startTime = Time.time;
            }

            if (Attacked != null)
            {
                Attacked(this, poisonedHealth.health);
            }
        }
    }

    private void Update()
    {
        for (int i = 0; i < poisonedHealths.Count; i++)
        {
            // For example, a target poisoned at t=20 with a duration of 10 is dropped on the first
            // frame after t=30. The i-- keeps the loop from skipping the element that moves into
            // the removed slot.
            if ((poisonedHealths[i].health == null) || (poisonedHealths[i].startTime + poisonDuration < Time.time))
            {
                poisonedHealths[i].health.Death -= OnAnimalDies;
                poisonedHealths.RemoveAt(i);
                i--;
            }
            else
            {
                // Damage scales with frame time: 5 per second at 60 fps is about 0.083 per frame,
                // or about 50 over 10 seconds.
                poisonedHealths[i].health.ApplyDamage(this, "Poisoned", damagePerSecond * Time.deltaTime, false);
            }
        }
    }

    void OnVenomChanged(StatAbility stat, float delta)
    {
        // The comparison is strict, so venom exactly equal to neededVenom (15 by default) keeps
        // the ability available.
        if (venom.Value < neededVenom)
        {
            RemoveActivator(this);
        }
        else
        {
            AddActivator(this);
        }
    }

    void OnAnimalDies(Health health, string message)
    {
        // This drops a target that dies before its poison runs out.
        poisonedHealths.RemoveAll(o => o.health == health);
    }

    public override void UpdateLevel()
    {
        // The base duration plus the bonus of the current level, however often this runs; at level
        // 3 with 2 per level, 6 is added.
        poisonDuration = baseDuration + perLevelDurationEncrease * level;
    }

    #region IItemChecker implementation

    public void CheckItem(GameObject item)
    {
        Animal otherAnimal = item.GetComponent<Animal>();
        // Only animals whose side is listed in animalsToAttack are tracked.
        if ((otherAnimal != null) && (animal.animalsToAttack.Contains(otherAnimal.side)))
        {
            Health otherAnimalHealth = otherAnimal.GetAbility<Health>();
            if (otherAnimalHealth != null)
            {
                otherAnimalsHealths.Add(otherAnimalHealth);
            }
        }
    }

    public void UncheckItem(GameObject item)
    {
        Animal otherAnimal = item.GetComponent<Animal>();
        if ((otherAnimal != null) && (animal.animalsToAttack.Contains(otherAnimal.side)))
        {
            Health otherAnimalHealth = otherAnimal.GetAbility<Health>();
            if (otherAnimalHealth != null)
            {
                otherAnimalsHealths.Remove(otherAnimalHealth);
            }
        }
    }

    #endregion
}
