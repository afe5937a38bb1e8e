/*
 * Health stat whose ApplyDamage lowers Value, raises Damaged and, on the hit that reaches zero or
 * below, runs Die. Die raises Death, plays death sounds, marks every animator as dead, deactivates
 * every ability, and reshapes the colliders and rigidbody into a corpse. For the player, Die then
 * ends the game; any other animal is handed to DestroyManager. Resurrect clears the animator flag
 * and the deactivators that Die added, and refills Value to maxValue.
 */
using BzKovSoft.RagdollHelpers;
using System;
using UnityEngine;
using UnityEngine.Assertions;

[UsesAnimation("", "", UsesAnimationAttribute.MoveType.All, tag = "death")]
[UsesAnimation("", "", UsesAnimationAttribute.MoveType.All, tag = "die")]
[UsesAnimation("death", "", UsesAnimationAttribute.MoveType.All)]
[Prefix("Здоровье", null, PrefixAttribute.PrefixType.Show)]
public class Health : StatAbility
{
    public event Action<Health, string> Death;
    public event Action<UnityEngine.Object, Health, string> Damaged;

    public AudioClip[] attackedSounds;

    public AudioClip[] deathSounds;
    public AudioClip[] deathDelayedSounds;

    [Header("Sounds")]
    public float volume = 1;
    public float soundsDelay = 0.5f;

    [Header("Health")]
    public bool triggerColliderOnDeath = true;

    [ConditionalHide("triggerColliderOnDeath", false, true)]
    public bool isKinematicOnDeath = true;

    public Vector3 capsuleColliderOnDeathOffset;

    [HideInInspector]
    public float lastDamage;

    public float destroyDelay = 120;

    public bool fallOnGround = true;

    public FoodType corpseType = FoodType.Spetial;
    [ConditionalHide("corpseType", true)]
    public bool isSpecial = false;

    [ConditionalHide("corpseType", true)]
    public float healthRestore = 15;

    [ConditionalHide("corpseType", true)]
    public float satietyRestore = 15;

    [ConditionalHide("corpseType", true)]
    public bool percentRestore = false;

    public Transform grabPosition;

    GetAllysAbility getAllysAbility;

    public override void AbilityStart()
    {
        base.AbilityStart();

        getAllysAbility = GetAbility<GetAllysAbility>();
    }

    /// <summary>
    /// This undoes only the parts of Die keyed by this Health: the animator flags, the ability
    /// deactivators, the rigidbody rotation lock and Value.
    /// </summary>
    public void Resurrect()
    {
        foreach (var animator in animal.animators)
        {
            animator.SetBool("dead", false);
            animator.SetTrigger("die");
        }

        foreach (var ability in animal.abilities)
        {
            ability.RemoveDeactivator(this);
        }
        // The rigidbody is fetched again because Die destroys it for non-player animals when
        // triggerColliderOnDeath is set.
        animal.rb = animal.GetComponent<Rigidbody>();
        animal.rb.constraints = RigidbodyConstraints.FreezeRotation;

        Value = maxValue;
    }

    public bool ApplyDamage(UnityEngine.Object source, string message, float damage, bool isAttack, bool playSound = true)
    {
        // A Value of exactly zero counts as already dead, so the hit raises no event, plays no
        // sound and returns false.
        if (Value == 0)
        {
            return false;
        }

        Value -= damage;

        if (Damaged != null)
        {
            Damaged(source, this, message);
        }

        // Real time is used here, so the timestamp keeps advancing while Time.timeScale is 0.
        lastDamage = Time.realtimeSinceStartup;

        // Returns true only for the killing hit. For example, Value 10 minus damage 15 gives -5,
        // so Die runs and the method returns true.
        if (Value <= 0)
        {
            Die(message);

            return true;
        }

        // A hurt sound plays only for a non-lethal attack. The player hears it without position at
        // the global volume, while other animals play it at their own transform.
        if (playSound)
        {
            if (isAttack && attackedSounds != null && attackedSounds.Length > 0)
            {
                if (playerAbility)
                {
                    SoundManager.PlaySound(attackedSounds.RandomItem(), SoundManager.globalSoundsVolume * volume);
                }
                else
                {
                    SoundManager.PlaySound(attackedSounds.RandomItem(), volume, false, animal.animalTransform);
                }
            }
        }

        return false;
    }

    void Die(string message)
    {
        // Death is raised before the abilities are deactivated, so listeners still see the animal
        // as it was when it died.
        if (Death != null)
        {
            Death(this, message);
        }

        PlayDeathSounds();
        foreach (var animator in animal.animators)
        {
            animator.SetBool("dead", true);
            animator.SetTrigger("die");
        }
        foreach (var ability in animal.abilities)
        {
            ability.AddDeactivator(this);
        }


        if (animal.cc != null)
        {
            animal.cc.enabled = false;
            
            // Non-players get a CapsuleCollider with the same height, center and radius as the
            // disabled CharacterController, so the corpse keeps a solid shape.
            if (!playerAbility)
            {
                var col = animal.gameObject.AddComponent<CapsuleCollider>();
                col.height = animal.cc.height;
                col.center = animal.cc.center;
                col.radius = animal.cc.radius;
            }
        }

        if (triggerColliderOnDeath)
        {
        
            if (!playerAbility)
            {
                // Unity defers Destroy to the end of the frame, so the null check below still
                // finds this rigidbody and freezes it for the rest of the frame.
                Destroy(animal.rb);
            }
            if (animal.rb != null)
            {
                // Если при смерти коллайдер меняется на триггер - rigidbody (если он есть) замораживается, иначе при взаимодействии с объектом,
                // с которым триггер сталкивается - объект падает => неверная физика.
                animal.rb.constraints = RigidbodyConstraints.FreezeRotation | RigidbodyConstraints.FreezePosition;
            }
            var cols = animal.GetComponents<Collider>();
            foreach(var collider in cols)
            {
                // So damage check is still works
                if (collider is CharacterController)
                    continue;

                collider.isTrigger = true;
            }
        }
        else if(animal.rb != null)
        {
            // Если при смерти коллайдер НЕ меняется на триггер - rigidbody (если он есть) замораживается, Чтобы труп можно было толкать.
            animal.rb.constraints = RigidbodyConstraints.FreezeRotation | RigidbodyConstraints.FreezePosition;
            animal.rb.isKinematic = isKinematicOnDeath;
        }

        // The offset shifts every capsule on the animal, including one added above.
        if (capsuleColliderOnDeathOffset != Vector3.zero)
        {
            var cols = animal.GetComponents<CapsuleCollider>();
            foreach(var collider in cols)
            {
                collider.center += capsuleColliderOnDeathOffset;
            }
        }

        if (playerAbility)
        {
            // A player death records analytics and then calls Lose.
            AnalyticsPack.Analytics.Instance.events.animal.Action(EventAnimal.ActionType.death);

            GameManager.Instance.Lose();
        }
        else
        {
            // Any Breakeable component on the corpse is broken immediately, while the corpse
            // itself is removed after destroyDelay.
            DestroyManager.Destroy(animal.gameObject, destroyDelay, fallOnGround);

            var breakeable = animal.GetComponent<Breakeable>();
            if (breakeable != null)
            {
                breakeable.Break(Vector3.zero, float.PositiveInfinity);
            }
        }
    }

    /// <summary>
    /// Player sounds use a temporary AudioSource on the main camera, which is removed after the
    /// clip length plus 0.5 s, plus soundsDelay for the delayed clip. Other animals go through
    /// SoundManager, and the delayed clip is restarted with PlayDelayed.
    /// </summary>
    void PlayDeathSounds()
    {
        if (deathSounds != null && deathSounds.Length > 0)
        {
            if (playerAbility)
            {
                var aSrc = Camera.main.gameObject.AddComponent<AudioSource>();
                aSrc.clip = deathSounds.RandomItem();
                aSrc.volume = SoundManager.globalSoundsVolume;
                aSrc.Play();
                Destroy(aSrc, aSrc.clip.length + 0.5f);
            }
            else
            {
                SoundManager.PlaySound(deathSounds.RandomItem(), volume, false, animal.animalTransform);
            }
        }

        if (deathDelayedSounds != null && deathDelayedSounds.Length > 0)
        {
            if (playerAbility)
            {
                var aSrc = Camera.main.gameObject.AddComponent<AudioSource>();
                aSrc.clip = deathDelayedSounds.RandomItem();
                aSrc.volume = SoundManager.globalSoundsVolume;
                aSrc.PlayDelayed(soundsDelay);
                Destroy(aSrc, aSrc.clip.length + 0.5f + soundsDelay);
            }
            else
            {
                var id = SoundManager.PlaySound(deathDelayedSounds.RandomItem(), volume, false, animal.animalTransform);
                var audio = SoundManager.GetSoundAudio(id);
                audio.audioSource.PlayDelayed(soundsDelay);
            }
            
        }
    }

    public override void UpdateAnalyticsParams(AnalyticsPack.EventsAnimal events)
    {
        base.UpdateAnalyticsParams(events);
        events.health_current = Value / maxValue;
        // The level is reported as tenths, so level 3 gives 0.3 and level 0 gives 0.
        events.health = level != 0 ? ((float)level / 10) : 0.0f;
    }
}
