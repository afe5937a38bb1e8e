/*
 * Makes a bot stand or wander on a timer and flee when hurt. At full health, each Act stands still
 * with probability standPossibility and otherwise heads for a point from BotManager. Once the bot
 * is damaged, every Act heads for such a point.
 */
using UnityEngine;


[TargetRefresh(refreshType = RefreshMask.Timer,refreshMin = 0.2f,refreshMax = 5,refreshTime = 2)]
[Prefix("Мирный","Peaceful. Если нет агрессивной абилки, то пытается убежать",PrefixType.Show)]
[RequiredAbility(typeof(PathFindAbility))]
public class PeacefulAbility : PassiveAbility
{
    public float standPossibility = 0.5f;
    
    private PathFindAbility pathFinder;
    private Health health;
    private bool scared;

    public override void AbilityStart()
    {
        base.AbilityStart();
        pathFinder = GetAbility<PathFindAbility>();
        health = GetAbility<Health>();
    }

    public override void Act()
    {
        base.Act();
        if(Random.value < standPossibility && health.Value == health.maxValue)
            pathFinder.SetTarget(this,animal.animalTransform);
        else {
            pathFinder.SetTarget(this,BotManager.Instance.GetTargetPoint(animal as Bot));
        }
    }

    private void Update()
    {
        if(health == null)
            health = GetAbility<Health>();
        if(pathFinder == null)
            pathFinder = GetAbility<PathFindAbility>();
        // Once health is below max, a flee point is picked on the first frame and again each time
        // the last one is reached; scared is never cleared here.
        if(!scared || pathFinder.TargetReached)
            if (health.Value < health.maxValue)
            {
                scared = true;
                pathFinder.SetTarget(this,BotManager.Instance.GetTargetPoint(animal as Bot));
            }
    }
}
