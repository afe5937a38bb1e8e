/*
 * Lets a parent carrying food feed its children: a child with an active ChildAbility in the
 * trigger becomes a feed target only while food is in the mouth. Fed adds positive infinity to
 * every child's satiety, counts the feeding, and after needToFeedTimes feedings resets the count
 * and makes all children grow up. The first child's satiety is shown as a progress bar once
 * children are born.
 */
using System;
using UnityEngine;


[Prefix("Кормление")]
[RequiredAbility(typeof(GrabAbility),typeof(ParentAbility),typeof(MakeChildAbility))]
public class FeedChildAbility:ActiveAbility,IItemChecker {
    public Action<FeedChildAbility> Feed;

    public int needToFeedTimes=3;

    public PlayerTriggerCollider trigger;
    [Header("Feed")]
    [ColorBackground(ColorBackground.ColorType.GUI)]
    public Sprite feedIcon;

    public int feedTimes=0;

    bool showProgress;

    Satiety childSatiety;
    GrabAbility grabAbility;
    ParentAbility parentAbility;

    public override void AbilityStart() {
        base.AbilityStart();

        grabAbility=GetAbility<GrabAbility>();
        parentAbility=GetAbility<ParentAbility>();
        GetAbility<MakeChildAbility>().Done+=OnChildsBorn;

        trigger.AddItemChecker(this);
    }

    protected override void Update() {
        base.Update();
        if (childSatiety!=null && childSatiety.active) {
            // Value divided by maxValue gives the bar fill, e.g. 30 of 120 shows 0.25.
            UIController.Instance.ShowProgress(feedIcon,childSatiety.Value/childSatiety.maxValue,1,false);
        }
    }

    void OnChildsBorn() {
        // Only the first child is tracked for the progress bar.
        childSatiety=parentAbility.childs[0].GetAbility<Satiety>();
    }

    public void Fed() {
        AnalyticsPack.Analytics.Instance.events.animal.Action(4); // feed

        feedTimes++;
        foreach (var ability in parentAbility.childs) {
            ability.GetAbility<Satiety>().Value+=float.PositiveInfinity;
            Destroy(grabAbility.foodInMouth.gameObject);
        }
        // The food is gone: no child is a feed target until food is carried to one again.
        ClearActivators();
        if (feedTimes>=needToFeedTimes) {
            // With needToFeedTimes 3, the third feeding triggers growth and the count restarts at
            // 0.
            feedTimes=0;
            AllGrowUp();
        }
    }

    void AllGrowUp() {
        parentAbility.GrowChilds();
    }
    public void CheckItem(GameObject item) {
        var childAnimal=item.GetComponent<Animal>();
        if (childAnimal != null && grabAbility.foodInMouth!=null) {
            var child=childAnimal.GetAbility<ChildAbility>();
            if (child!=null && child.active) {
                AddActivator(item);
            }
        }
    }

    public void UncheckItem(GameObject item) {
        RemoveActivator(item);
    }
}
