using UnityEngine;

/// <summary>
/// Climbing: the animal clings to the surface under its feet or ahead of it and walks along it; with no surface left it falls off.
/// </summary>
[Prefix("Лазание по стенам", "Wall move", PrefixAttribute.PrefixType.Show)]
public class WallMoveAbility : BaseMoveAbility
{
    [Header("Wall move")]
    public LayerMask wallMask;
    public float wallDistance = 1;

    ChangeMoveTypeAbility changeMoveType;

    public override void AbilityAwake()
    {
        type = RefreshType.FixedUpdate;
        base.AbilityAwake();
        changeMoveType = GetAbility<ChangeMoveTypeAbility>();
    }

    protected override void OnActivate()
    {
        base.OnActivate();
        animal.useGravity = false;
        foreach (var animator in animal.animators)
            animator.SetInteger("moveType", 2);
    }

    protected override void OnDeactivate()
    {
        base.OnDeactivate();
        animal.animalTransform.eulerAngles = animal.animalTransform.eulerAngles.Y();
        animal.useGravity = true;
    }

    protected override void CastPlayerJoystick()
    {
        moveDirection = Player.Instance.Joystick;
    }

    protected override void CastBotMovement()
    {
        moveDirection = pathFindAbility.active && !pathFindAbility.TargetReached ? pathFindAbility.moveDirection.XZ() : Vector3.zero;
    }

    protected override void Move()
    {
        var t = animal.animalTransform;
        var origin = t.position + t.up * 0.5f;
        RaycastHit hit;
        if (!Physics.Raycast(origin, t.forward, out hit, wallDistance, wallMask, QueryTriggerInteraction.Ignore) &&
            !Physics.Raycast(origin, -t.up, out hit, wallDistance + 0.5f, wallMask, QueryTriggerInteraction.Ignore))
        {
            FallOff();
            return;
        }
        // Stand on the surface: up along its normal, forward kept as near as possible.
        var forward = t.forward - hit.normal * Vector3.Dot(t.forward, hit.normal);
        if (forward.sqrMagnitude < 0.001f)
            forward = Vector3.Cross(t.right, hit.normal);
        t.LookAt(t.position + forward, hit.normal);
        t.Rotate(0, moveDirection.x * rotateSpeed * refreshTime, 0);

        var velocity = t.forward * moveDirection.z * moveSpeed * speedMultiplier;
        if (animal.cc != null)
            animal.cc.Move(velocity * refreshTime);
        else
            animal.rb.velocity = velocity;
    }

    /// <summary>Leaves the wall: back to the ground move when the animal can switch moves, else this move just stops.</summary>
    public void FallOff()
    {
        var ground = GetAbility<MoveAbility>();
        if (changeMoveType != null && ground != null)
            changeMoveType.ChangeMoveType(ground);
        else
            AddDeactivator(this);
    }
}
