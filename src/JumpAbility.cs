/*
 * Makes the animal leap when Act runs. Act spends 10 endurance if the animal has an Endurance
 * ability, triggers the jump animation on every animator and sets the rigidbody velocity in one
 * step. The ability is its own activator, and UpdateLevel picks the player's multiplier from
 * perLevelMultiplier by level.
 */
using UnityEngine;

[RequiredAbility(typeof(MoveAbility))]
[UsesAnimation("jump", "", UsesAnimationAttribute.MoveType.All)]
[Prefix("Прыжок", "Лучше использовать LongJump (Затяжной прыжок), больше настроек", PrefixAttribute.PrefixType.Show)]
public class JumpAbility : ActiveAbility
{
    [Header("Jump")]
    public float jumpHeight = 5f;
    public float jumpLength = 3f;
    public float jumpMultiplier = 1f;
    public float[] perLevelMultiplier;
    private Rigidbody rb;
    private MoveAbility moveAbility;
    private Endurance endurance;
    public override void AbilityStart()
    {
        base.AbilityStart();

        endurance = this.GetAbility<Endurance>();
        moveAbility = this.GetAbility<MoveAbility>();
        rb = animal.GetComponent<Rigidbody>();
        AddActivator(this);

        UpdateLevel();
    }
    public override void Act()
    {
        base.Act();
        if (endurance != null)
            endurance.Value -= 10;
        this.animal.animators.ForEach(animator => animator.SetTrigger("jump"));

        // At the defaults the launch velocity is 5 upward plus 3 along the facing direction, all
        // scaled by jumpMultiplier.
        rb.velocity = (Vector3.up * jumpHeight + animal.animalTransform.forward * jumpLength) * jumpMultiplier;
    }
    public override void UpdateLevel()
    {
        base.UpdateLevel();
        if (playerAbility && perLevelMultiplier != null && perLevelMultiplier.Length > 0)
        {
            jumpMultiplier = perLevelMultiplier[level];
        }
    }
}
