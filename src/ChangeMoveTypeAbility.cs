/*
 * Switches an animal between its move abilities by deactivating every move but the chosen one.
 * When playerAbility is false and another deactivator holds the chosen move, the switch is stored
 * in targetMove and retried on each Act. Act also follows the path target: if the target is an
 * Animal, the first of its active move types that this animal also has is chosen. For the player,
 * switches send analytics events, and every switch raises MoveTypeChanged.
 */
using System;
using System.Collections.Generic;
using AnalyticsPack;
using UnityEngine;
using UnityEngine.Assertions;
using fXoDm9202VIE8131cXent1659aFunttG;
using Object = UnityEngine.Object;

[TargetRefresh(preferredRefresh = RefreshType.TimedDelay , refreshMax = 5f,refreshMin = 0.2f,refreshTime = 0.5f,refreshType = RefreshMask.All)]
[Prefix("Смена типа передвижения", "Change move type. Необходима для переключения между несколькими способами передвижения. Лучше выключить, если включен только один способ.", PrefixType.Show)]
public class ChangeMoveTypeAbility : PassiveAbility
{
    [Header("ChangeMoveType")]
    public BaseMoveAbility startMove;
    
    private PathFindAbility pathFind;
    
    public Action<BaseMoveAbility> MoveTypeChanged;

    private Transform prevTarget;
    internal Animal targetAnimal;
    internal BaseMoveAbility targetMove;
    internal BaseMoveAbility currentMove;
    
    private List<BaseMoveAbility> moves;

    public override void AbilityAwake()
    {
        base.AbilityAwake();
        pathFind = GetAbility<PathFindAbility>();
        moves = GetAbilities<BaseMoveAbility>();
    }

    public override void AbilityStart()
    {
        base.AbilityStart();
        // The start move alone is on from the first frame; nothing is reported for it. The moves have
        // started on (Animal starts this last): each turns off once, the start move last turns on again.
        if (startMove != null)
        {
            startMove.AddDeactivator(this);
            ChangeMoveType(startMove, true);
        }
    }

    public override void Act()
    {
        base.Act();
        // A pending switch is retried before target matching, which may then replace it in the
        // same tick.
        if (targetMove != null)
        {
            ChangeMoveType(targetMove);
        }
        if (prevTarget != pathFind.target)
        {
            prevTarget = pathFind.target;
            targetAnimal = null;
            if (prevTarget != null)
            {
                // The target's Animal is looked up only when the path target changes; no target, or
                // one without Animal, gives null and stops matching.
                targetAnimal = pathFind.target.GetComponent<Animal>();
            }
        }

        if (targetAnimal != null)
        {
            var otherMoves = targetAnimal.GetAbilities<BaseMoveAbility>();
            if (otherMoves != null)
            {
                otherMoves.RemoveAll(o=> !o.active);
                // Types are matched exactly, so a subclass of the target's move does not match its
                // base type. Target moves with no match here are dropped from the front until one
                // matches or the list is empty.
                while (otherMoves.Count > 0 && moves.Count > 0)
                {
                    BaseMoveAbility move = moves.Find(o => o.GetType() == otherMoves[0].GetType());
                    if (move != null)
                    {
                        ChangeMoveType(move);
                        break;
                    }
                    otherMoves.RemoveAt(0);
                }
            }
        }
    }

    /// <summary>
    /// A call with one argument binds to this overload rather than to the one with an optional
    /// parameter, so it reports analytics.
    /// </summary>
    public void ChangeMoveType(BaseMoveAbility move) => ChangeMoveType(move, false);
    public void ChangeMoveType(BaseMoveAbility move , bool ignoreAnalytics = false)
    {
        // The deferred branch still sets currentMove and raises MoveTypeChanged, so listeners see
        // the move as chosen before it is actually freed.
        if (!playerAbility && move.deactivators.Exists(o => o != this))
        {
            targetMove = move;
        }
        else
        {
            targetMove = null;
            foreach (BaseMoveAbility current in moves)
            {
                if (move != current)
                {
                    // A fly move that was running with no deactivators when switched away from
                    // sends the leaving-flight events.
                    if(animal.currentPlayer && !ignoreAnalytics && current.deactivators.Count == 0 && current as FlyAbility)
                    {
                        MonoSingleton<Analytics>.Instance.events.animal.Action(10);
                        MonoSingleton<Analytics>.Instance.events.animal.StartMovement(1);
                    }
                    current.AddDeactivator(this);
                }
            }
            move.RemoveDeactivator(this);
        }
        currentMove = move;

        if (animal.currentPlayer && !ignoreAnalytics)
        {
            if (currentMove as FlyAbility)
            {
                MonoSingleton<Analytics>.Instance.events.animal.Action(9);
                MonoSingleton<Analytics>.Instance.events.animal.StartMovement(2);
            }
            else if (currentMove as SwimAbility)
            {
                MonoSingleton<Analytics>.Instance.events.animal.Action(11);
                MonoSingleton<Analytics>.Instance.events.animal.StartMovement(3);
            }
        }

        MoveTypeChanged?.Invoke(move);
    }
}
