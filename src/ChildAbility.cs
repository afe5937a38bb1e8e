/*
 * Makes a bot act as a child. With a mother set, it turns off her ally and peaceful abilities and
 * sends her path finder after the child. With a home set, each timed Act sends the child to a
 * random point near the home's spawn position. While active, it also turns off its own peaceful
 * and ally abilities.
 */
using UnityEngine;
using Random = UnityEngine.Random;

[TargetRefresh(refreshType = RefreshMask.Timer,refreshMin = 0.2f,refreshMax = 5,refreshTime = 2)]
[Prefix("Ребенок","Child",PrefixType.Show)]
[RequiredAbility(typeof(PeacefulAbility),typeof(PathFindAbility),typeof(AllyAbility))]
public class ChildAbility : PassiveAbility
{
    public Home home;
    public Animal parentFemale;
    public ParentAbility parent;
    public float eatFoodRadius = 0.5f;

    private PathFindAbility pathFindAbility;
    private PeacefulAbility peacefulAbility;
    private AllyAbility allyAbility;
    private Transform runTargetTransform;
    private PeacefulAbility parentPeacefulAbility;
    private AllyAbility parentAllyAbility;
    private PathFindAbility parentPathFindAbility;

    public override void AbilityAwake()
    {
        base.AbilityAwake();
        pathFindAbility = GetAbility<PathFindAbility>();
        peacefulAbility = GetAbility<PeacefulAbility>();
        allyAbility = GetAbility<AllyAbility>();
    }

    public override void AbilityStart()
    {
        base.AbilityStart();
        if (parentFemale != null)
        {
            parentAllyAbility = parentFemale.GetAbility<AllyAbility>();
            // Nothing in this file removes these deactivators from the mother again.
            parentAllyAbility.AddDeactivator(this);

            parentPeacefulAbility = parentFemale.GetAbility<PeacefulAbility>();
            parentPeacefulAbility.AddDeactivator(this);

            parentPathFindAbility = parentFemale.GetAbility<PathFindAbility>();
            parentPathFindAbility.SetTarget(this,transform);
        }
        // Without a home no run target is made, and Act returns early; a later call reuses it.
        if (home != null)
        {
            if (runTargetTransform == null)
                runTargetTransform = new GameObject("childRunTarget").transform;
            runTargetTransform.position = home.SpawnObjectsPosition;
        }
    }

    protected override void OnActivate()
    {
        base.OnActivate();
        peacefulAbility.AddDeactivator(this);
        allyAbility.AddDeactivator(this);
    }

    protected override void OnDeactivate()
    {
        base.OnDeactivate();
        allyAbility.RemoveDeactivator(this);
    }

    /// <summary>
    /// AbilityStart runs again, e.g. after home or parent are set; the mother's deactivators and the
    /// run target are kept, not added again.
    /// </summary>
    public void ForceStart()
    {
        AbilityStart();
    }

    public override void Act()
    {
        base.Act();
        if(home == null)return;

        // Offsets fall in the range from -eatFoodRadius to eatFoodRadius on each axis. The 1f
        // selects the float overload, so with the 0.5 default the point lands in a 1 × 1 square
        // around the spawn position.
        float offsetX = Random.Range(-1,1f) * eatFoodRadius;
        float offsetZ = Random.Range(-1,1f) * eatFoodRadius;
        runTargetTransform.position = home.SpawnObjectsPosition + new Vector3(offsetX,0,offsetZ);
        // The same transform and requester are reused, so only the first call resets the path
        // finder's reached flag; later calls just move the target.
        pathFindAbility.SetTarget(this,runTargetTransform);
    }
}
