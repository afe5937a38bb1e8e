using UnityEngine;

[Prefix("Разрушение","Smash. Вроде как только для AngryAnimals, но не обязательно")]
public class BreakAbility:Ability {
    public bool breakOnAttack=true;
    AttackAbility attackAbility;
    LongJumpAbility longJump;

    public override void AbilityStart() {
        // Registration makes the animal forward its collision callbacks to this ability.
        animal.collisionCheckers.Add(this); // из-за того, что нету CollisionTracker 
        // просто буду вликаться на OnCollisionEnter 
        attackAbility=GetAbility<AttackAbility>();
        if (breakOnAttack && attackAbility!=null) {
            // OnActivate drops this subscription before adding its own, so one attack raises
            // OnAttack once.
            attackAbility.Attack+=OnAttack;
        }
        longJump=GetAbility<LongJumpAbility>();
    }

    protected override void OnActivate() {
        base.OnActivate();
        if (breakOnAttack && attackAbility!=null) {
            attackAbility.Attack-=OnAttack;
            attackAbility.Attack+=OnAttack;
        }
    }

    protected override void OnDeactivate() {
        base.OnDeactivate();
        // Only unsubscribes when the attack event has listeners.
        if (breakOnAttack && attackAbility!=null && attackAbility.Attack!=null) {
            attackAbility.Attack-=OnAttack;
        }
    }

    private void OnAttack() {
        var objects=attackAbility.trigger.collidedObjects;

        foreach (var obj in objects) {
            // Destroyed objects can still be in the trigger's list.
            if (!obj) continue;

            var breakeable=obj.GetComponent<Breakeable>();
            if (breakeable!=null) {
                // Force points along the animal's facing and scales with attack damage; damage is
                // also passed as the break amount.
                breakeable.Break(animal.animalTransform.forward*attackAbility.damage,
                    attackAbility.damage);
            }
        }

    }

    public override void AnimalOnCollisionEnter(Collision col) {
        // Breaking on contact happens only during a long jump, with a fixed strength of 1;
        // without a long jump ability nothing breaks on contact.
        if (longJump!=null && longJump.active) {
            var breakeable=col.gameObject.GetComponent<Breakeable>();
            if (breakeable!=null) {
                breakeable.Break(col.relativeVelocity,1);
            }
        }
    }

    public override void AnimalOnControllerColliderHit(ControllerColliderHit hit) {
        if (longJump!=null && longJump.active) {
            var breakeable=hit.gameObject.GetComponent<Breakeable>();
            if (breakeable!=null) {
                breakeable.Break(hit.moveDirection,1);
            }
        }
    }
}
