/*
 * Eats food found in the trigger, taking eatTime seconds per whole item. Act makes the latest
 * activator current and starts it; Update then advances the current food each frame and turns the
 * eaten amount into health, satiety and venom. CheckItem, UncheckItem and each food's Destroyed
 * event keep the activator list in step.
 */
using System;
using UnityEngine;

[Prefix("Способность есть")]
[RequiredAbility(typeof(Satiety),typeof(Health))]
[UsesAnimation("eat","",UsesAnimationAttribute.MoveType.All)]// also crawling and dive
public class EatAbility:ActiveAbility,IItemChecker {
    public Action<Food> StartEating;
    public Action<Food> EndEating;
    public Action<Food> AteFood;

    [Header("Eat")]
    public PlayerTriggerCollider trigger;
    public Food currentFood;
    public float eatTime=3.5f;

    Health health;
    Satiety satiety;
    Venom venom;
    GrabAbility grabAbility;

    public override void AbilityStart() {
        base.AbilityStart();
        health=GetAbility<Health>();
        satiety=GetAbility<Satiety>();
        venom=GetAbility<Venom>();

        grabAbility=GetAbility<GrabAbility>();

        trigger.AddItemChecker(this);
    }

    public override void Act() {
        if (activators.Count>0) {
            if (currentFood==null) {

                // A food is picked only when none is current, so repeated Act calls keep eating
                // the same item; the pick is the last activator in the list.
                currentFood=activators.LastItem() as Food;
            }
            DestroyManager.RefreshTimer(currentFood.gameObject);

            if (StartEating!=null)
                StartEating(currentFood);

            UIController.Instance.ResetProgressBar(buttonSprite,currentFood.progress);

            PlayLoopedSounds();
        }
    }

    protected override void Update() {
        base.Update();
        // Eating continues only while a food is current and some activator exists; otherwise the
        // animation flag is cleared and sounds stop.
        if (activators.Count>0 && currentFood!=null) {
            PlayLoopedSounds();

            animal.animators.ForEach((animator) => {
                animator.SetBool("eating",true);
            });

            // The amount requested is a fraction of the whole item per frame: with eatTime 3.5 and
            // a 0.02 s frame, about 0.0057, and the returned value scales the restores below.
            float eaten=currentFood.Eat(this,1/eatTime*Time.deltaTime);
            if (eaten>0) {
                UIController.Instance.ShowProgress(buttonSprite,currentFood.progress);

                if (health!=null) {
                    // With percentRestore the restore is a fraction of maxValue: eaten 0.1,
                    // healthRestore 0.5 and maxValue 200 add 10; otherwise the same numbers add
                    // 0.05.
                    health.Value+=!currentFood.percentRestore
                                  ? eaten*currentFood.healthRestore
                                  : eaten*currentFood.healthRestore*health.maxValue;
                }
                if (satiety!=null) {
                    satiety.Value+=!currentFood.percentRestore
                                   ? eaten*currentFood.satietyRestore
                                   : eaten*currentFood.satietyRestore*satiety.maxValue;
                }
                if (venom!=null) {
                    venom.Value+=!currentFood.percentRestore
                                 ? eaten*currentFood.healthRestore
                                 : eaten*currentFood.healthRestore*venom.maxValue;
                }
            }
        }
        else {
            animal.animators.ForEach((animator) => {
                animator.SetBool("eating",false);
            });

            StopSounds();
        }
    }

    public void Ate(Food food) {
        AnalyticsPack.Analytics.Instance.events.animal.Action(8); // ate food

        animal.animators.ForEach((animator) => {
            animator.SetBool("eating",false);
        });

        if (AteFood!=null) {
            AteFood(food);
        }
    }

    /// <summary>
    /// Subscribed to food destruction, so a destroyed item leaves the activator list and the grab
    /// sprite is refreshed.
    /// </summary>
    void OnDestroyFood(Food food) {
        UncheckItem(food.gameObject);
        if (grabAbility!=null) {
            grabAbility.UpdateSprite();
        }
    }

    public void CheckItem(GameObject item) {
        var food=Food.Check(item);
        if (food!=null) {
            var otherAnimal=item.GetComponent<Animal>();
            if (otherAnimal!=null) {
                var otherHealth=otherAnimal.GetAbility<Health>();
                // Because && binds tighter than ||, a living animal or one on the same side is
                // skipped unless its side is Food, while a dead enemy is accepted.
                if (otherHealth!=null && otherHealth.Value>0 || otherAnimal.side==animal.side) {
                    if (otherAnimal.side!=Animal.Side.Food) {
                        return; // may eat other animals, if they are dead, or enemy
                    }
                }
            }
            AddActivator(food);
            // Held food stays subscribed after leaving the trigger, so an earlier subscription is
            // dropped first and the food is subscribed once.
            food.Destroyed-=OnDestroyFood;
            food.Destroyed+=OnDestroyFood;
        }
    }

    public void UncheckItem(GameObject item) {
        var food=item.GetComponent<Food>();

        if (food!=null) {
            // Food held in the mouth and not yet fully eaten stays an activator after leaving the
            // trigger, and stays subscribed so its destruction still removes it.
            if (grabAbility!=null && grabAbility.foodInMouth==food && food.progress<1) {
                return;
            }
            food.Destroyed-=OnDestroyFood;

            // EndEating fires and the current food is cleared only when that food was an activator
            // and was current.
            if (RemoveActivator(food) && food==currentFood) {
                if (EndEating!=null)
                    EndEating(currentFood);
                currentFood=null;
            }
        }
    }
}
