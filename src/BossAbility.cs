/*
 * Keeps a boss near where it spawned. AbilityStart drops a marker at the spawn position under the
 * map marks container. Each timed Act, while the aggressive ability is not active, checks the
 * boss's distance from that marker. Once the boss has strayed past the aggressive ability's
 * letItGoRadius, the path finder is sent back to the marker.
 */
using fXoDm9202VIE8131cXent1659aFunttG;
using UnityEngine;
using Random = UnityEngine.Random;

[TargetRefresh(refreshType = RefreshMask.Timer, refreshMin = 0.2f, refreshMax = 5, refreshTime = 2)]
[Prefix("Босс", "Boss", PrefixType.Show)]
[RequiredAbility(typeof(AgressiveAbility),typeof(PathFindAbility),typeof(AttackAbility))]
public class BossAbility : PassiveAbility
{
    private Transform startPos;
    private AgressiveAbility agressiveAbility;
    private PathFindAbility pathFindAbility;

    public override void AbilityStart()
    {
        base.AbilityStart();
        startPos = new GameObject("BossStartPos").transform;
        startPos.position = animal.animalTransform.position;
        startPos.SetParent(GameManager.Instance.mapMarksContainer);
        agressiveAbility = GetAbility<AgressiveAbility>();
        pathFindAbility = GetAbility<PathFindAbility>();
    }

    public override void Act()
    {
        base.Act();
        if(agressiveAbility.activated) return;
        float distance = Vector3.Distance(animal.animalTransform.position,startPos.position);
        if(distance > agressiveAbility.letItGoRadius)
        {
            // The aggressive ability is passed as requester, so the path finder's reached flag
            // resets whenever the requester or the target differs from its last SetTarget call.
            pathFindAbility.SetTarget(agressiveAbility,startPos);
            agressiveAbility.activated = false;
        }
    }

    private void OnEnable()
    {
        OnActivate();
    }

    private void OnDisable()
    {
        OnDeactivate();
    }
}
