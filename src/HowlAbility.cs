using UnityEngine;
using AnalyticsPack;

#if UNITY_EDITOR
[UnityEditor.CanEditMultipleObjects]
#endif
[UsesAnimation("howl", "", UsesAnimationAttribute.MoveType.All)]
[RequiredAbility(typeof(Endurance))]
[Prefix("Вой", "Howl", PrefixAttribute.PrefixType.Show)]
public class HowlAbility : ActiveAbility
{

    Endurance endurance;
    MoveAbility move;
    [Header("Howl")]
    public float animationDuration = 1f;
    public override void AbilityStart()
    {
        base.AbilityStart();
        endurance = GetAbility<Endurance>();
        move = GetAbility<MoveAbility>();
        AddActivator(this);
    }

    public override void Act()
    {
        base.Act();
        Analytics.Instance.events.animal.Action(Analytics.Events.Animal.AbilityName.Howl);
        buttonCoolDown.CD_multiplier = (60f - 5f * level) / 60f;
        move.delay = animationDuration;
        animal.animators.ForEach(animator => animator.SetTrigger("howl"));
        endurance.Value += float.PositiveInfinity;
    }
}
