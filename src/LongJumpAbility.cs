/*
 * Runs a controlled jump arc as a passive ability that stays off by listing itself as its own
 * deactivator. When Act runs while the ability is off, it launches the animal along the angle and
 * speed taken from the flight abilities and removes that self-deactivation. When Act runs while
 * the ability is on, it advances the arc by one refreshTime step. While active, the ability blocks
 * every MoveAbility, sets the fly animation and listens for collisions. A contact, the time limit
 * or running out of endurance puts the self-deactivation back, which ends the jump.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using UnityEngine.UI;
using System.Linq;

[UsesAnimation("jump", "", UsesAnimationAttribute.MoveType.All)]
[TargetRefresh(refreshType = RefreshMask.FixedUpdate)]
[Prefix("Затяжной прыжок", "Long Jump", PrefixAttribute.PrefixType.Show)]
public class LongJumpAbility : PassiveAbility
{
    [Header("LongJump")]
    [ColorBackground(ColorBackground.ColorType.GUI)]
    public Button jumpButton;

    Vector3 jumpVector;
    public List<MoveAbility> moveAbilities;
    Endurance endurance;

    FlightSpeedAbility speed;
    FlightDistanceAbility distance;
    FatigueAbility fatique;
    FlightVectorAbility vector;
    float jumpedTime;
    public float maxJumpTime = 3f;
    public float collisionStayCoolDown = 1.5f;
    public override void AbilityAwake()
    {
        disableAbilityItself = false;

        base.AbilityAwake();
    }
    public override void AbilityStart()
    {
        // Adding itself as a deactivator before base.AbilityStart keeps the jump off until the
        // first Act.
        AddDeactivator(this);

        moveAbilities = this.GetAbilities<MoveAbility>();
        endurance = this.GetAbility<Endurance>();
        speed = this.GetAbility<FlightSpeedAbility>();
        distance = this.GetAbility<FlightDistanceAbility>();
        fatique = this.GetAbility<FatigueAbility>();
        vector = this.GetAbility<FlightVectorAbility>();

        base.AbilityStart();
    }

    protected override void OnActivate()
    {
        base.OnActivate();
        foreach (var ability in moveAbilities)
        {
            ability.AddDeactivator(this);
        }
        foreach (var animator in animal.animators)
        {
            animator.SetBool("fly", true);
            animator.SetTrigger("jump");
        }

        if (!animal.collisionCheckers.Contains(this))
        {
            animal.collisionCheckers.Add(this);
        }

        jumpedTime = Time.time;
    }
    protected override void OnDeactivate()
    {
        base.OnDeactivate();
        foreach (var ability in moveAbilities)
        {
            ability.RemoveDeactivator(this);
        }

        // If something else caused the deactivation, the self-deactivation is restored as well, so
        // a new Act is needed once that other deactivator goes away.
        if (deactivators.Exists(o => o != this))
        {
            AddDeactivator(this);
        }

        animal.collisionCheckers.Remove(this);

        foreach (var animator in animal.animators)
        {
            animator.SetBool("fly", false);
        }
    }

    protected override void UpdateState()
    {
        base.UpdateState();
        if(jumpButton != null)
        {
            // The jump button is shown only when this ability's own entry is the single
            // deactivator, which means the ability is idle and nothing else is blocking it.
            jumpButton.gameObject.SetActive(deactivators.Count == 1 && deactivators[0] == this);
        }
    }

    public override void Act()
    {
        if (active)
        {
            JumpAct();
        }
        else if (endurance == null || endurance.Value >= (fatique.currentFatigue * refreshTime))
        {
            Vector3 jumpDirection;
            // currentVector is an angle in degrees in the local up/forward plane. At 30° and a
            // speed of 10, jumpVector is about (0, 5, 8.66).
            jumpDirection = new Vector3(0, Mathf.Sin(vector.currentVector * Mathf.Deg2Rad), Mathf.Cos(vector.currentVector * Mathf.Deg2Rad));
            jumpVector = jumpDirection * speed.currentSpeed;

            if (animal.cc != null)
            {
                animal.cc.detectCollisions = false;
                // On this path the first step is moved at once with collision detection and
                // gravity switched off. Both come back on at the first contact.
                animal.useGravity = false;

                animal.cc.Move(animal.animalTransform.TransformDirection(jumpVector) * refreshTime);
            }
            else
            {
                animal.rb.velocity = animal.animalTransform.TransformDirection(jumpVector);
            }

            // Clearing the self-deactivation makes the ability active on the next state check,
            // provided no other deactivator is listed.
            RemoveDeactivator(this);
        }
    }

    public override void AnimalOnCollisionEnter(Collision col)
    {
        // Facing is flattened to the horizontal before gravity returns and the jump ends.
        animal.animalTransform.LookAt(animal.animalTransform.forward.XZ() + animal.animalTransform.position);

        animal.useGravity = true;
        if (animal.cc != null)
        {
            animal.cc.detectCollisions = true;
        }
        AddDeactivator(this);
    }

    public override void AnimalOnControllerColliderHit(ControllerColliderHit hit)
    {
        // Hits on objects that carry a CharacterController do not end the jump.
        if (hit.gameObject.GetComponent<CharacterController>() == null)
        {
            animal.animalTransform.LookAt(animal.animalTransform.forward.XZ() + animal.animalTransform.position);

            animal.useGravity = true;
            if (animal.cc != null)
            {
                animal.cc.detectCollisions = true;
            }
            AddDeactivator(this);
        }
    }
    public override void AnimalOnCollisionStay(Collision col)
    {
        // Stay contacts count only after collisionStayCoolDown seconds have passed since takeoff.
        // After that, they end the jump just like a new contact.
        if (jumpedTime + collisionStayCoolDown <= Time.time)
        {
            AnimalOnCollisionEnter(col);
        }
    }

    private void JumpAct()
    {
        // Gravity is added to the local jump vector on each step. With refreshTime 0.02 and a
        // gravity of -9.81, the vertical part drops by about 0.196 per step.
        jumpVector += refreshTime * Physics.gravity;
        Vector3 newVelocity = animal.animalTransform.TransformDirection(jumpVector);

        if (animal.cc != null)
        {
            animal.cc.Move(newVelocity * refreshTime);
        }
        else
        {
            animal.rb.velocity = newVelocity;
        }

        if (jumpedTime + maxJumpTime < Time.time)
        {
            // The jump ends after maxJumpTime seconds, even in mid-air.
            AddDeactivator(this);
        }

        if (endurance != null)
        {
            endurance.Value -= fatique.currentFatigue * refreshTime;

            if (endurance.Value <= 0)
            {
                // Running out of endurance ends the jump, and if the animal has a WallMoveAbility
                // it also drops off the wall.
                AddDeactivator(this);

                WallMoveAbility wallMoveAbility = this.GetAbility<WallMoveAbility>();
                if (wallMoveAbility != null)
                {
                    wallMoveAbility.FallOff();
                }
            }
        }
    }
}
