/*
 * Lets the animal drink, adding 20 to its water stat on each Act. It becomes available only while
 * a Water-layer object is in the trigger, no deactivator is present and a downward ray from the
 * ability's pivot hits raycastLayerMask within raycastDistance. The ray is cast every frame before
 * the state is updated.
 */
using System;
using UnityEngine;

[Prefix("Способность пить","воду")]
[RequiredAbility(typeof(WaterStat))]
public class DrinkAbility:ActiveAbility,IItemChecker {
    [Header("Drink")]
    public PlayerTriggerCollider trigger;
    [Header("Пивот абилки должен находится в позиции, откуда будет Raycast")]
    public LayerMask raycastLayerMask;
    WaterStat stat;
    LayerMask waterLayer;
    bool raycasted;
    public float raycastDistance=1;

    public override void AbilityAwake() {
        disableAbilityItself=false;
        base.AbilityAwake();
    }

    public override void AbilityStart() {
        base.AbilityStart();
        trigger.AddItemChecker(this);
        waterLayer=LayerMask.NameToLayer("Water");
        stat=GetAbility<WaterStat>(); // нельзя быть без waterStat
    }

    public override void Act() {
        base.Act();
        AnalyticsPack.Analytics.Instance.events.animal.Action(6); // drink water
        stat.Value+=20;
    }

    protected override void Update() {
        base.Update();
        var ray=new Ray(transform.position,Vector3.down);
        // Trigger colliders count as hits, so a water trigger volume can satisfy the ray.
        raycasted=Physics.Raycast(ray,raycastDistance,raycastLayerMask,QueryTriggerInteraction.Collide);
        UpdateState();
    }

    protected override void CheckState() {

        active=deactivators.Count==0 && activators.Count>0 && raycasted;
    }

    public void CheckItem(GameObject item) {
        // Items on other layers are ignored, so only water counts as an activator.
        if (item.layer==waterLayer) {
            AddActivator(item);
        }
    }

    public void UncheckItem(GameObject item) {
        if (item.layer==waterLayer) {
            RemoveActivator(item);
        }
    }
}
