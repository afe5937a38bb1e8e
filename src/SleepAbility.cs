/*
 * Sleep action that a Home enables through the trigger collider, or that Sleepinness forces. Both
 * Act and ForcedSleep run SleepCoroutine. The coroutine deactivates the other active abilities,
 * freezes the rigidbody, fades to black, and pauses time for six real seconds. It then restores
 * the abilities and the rigidbody, refills health, and adds sleepiness.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[RequiredAbility(typeof(Sleepinness))]
[Prefix("Сон", null, PrefixAttribute.PrefixType.Show)]
public class SleepAbility : ActiveAbility, IItemChecker
{
    public Sprite sleepSprite;
    public PlayerTriggerCollider triggerCollider;

    private Sleepinness sleepiness;
    private Health health;
    private Home home;

    [Header("Sleep")]
    public float sleepTime = 5;
    public float forcedSleepRegen = 0.5f;

    private List<Ability> disabledAbilities;

    private Coroutine sleepCoroutine = null;

    public override void AbilityStart()
    {
        base.AbilityStart();

        health = GetAbility<Health>();
        sleepiness = GetAbility<Sleepinness>();

        triggerCollider.AddItemChecker(this);

        gameObject.SetActive(false);
    }

    public override void Act()
    {
        base.Act();
        AnalyticsPack.Analytics.Instance.events.animal.Action(EventAnimal.ActionType.rest);
        // Voluntary sleep passes a fixed 10000 to Regen. Forced sleep passes forcedSleepRegen
        // times maxValue, for example 0.5 × 100 = 50.
        StartCoroutine(SleepCoroutine(10000));
    }

    public void CheckItem(GameObject item)
    {
        // Only objects that carry a Home become activators. Each is keyed by its GameObject, so
        // UncheckItem removes the same key.
        Home home = item.GetComponent<Home>();
        if (home != null)
        {
            this.home = home;
            AddActivator(item);
        }
    }

    public void UncheckItem(GameObject item)
    {
        RemoveActivator(item);
    }

    /// <summary>
    /// Called every tick by Sleepinness while wakefulness is low. A running forced sleep is left
    /// to finish, so repeated calls neither restart it nor stack several.
    /// </summary>
    public void ForcedSleep()
    {
        // The activator is added on every call and removed by the coroutine when it finishes.
        AddActivator(this);

        if (sleepCoroutine != null)
        {
            return;
        }

        AnalyticsPack.Analytics.Instance.events.animal.Action(EventAnimal.ActionType.sleepiness);

        sleepCoroutine = StartCoroutine(SleepCoroutine(forcedSleepRegen*sleepiness.maxValue));
    }

    private IEnumerator SleepCoroutine(float sleepinnessRegen)
    {
        button.gameObject.SetActive(false);

        if (animal.cc != null)
        {
            animal.cc.enabled = false;
        }

        // The original constraints are saved so they can be restored after waking. The value is
        // None when there is no rigidbody.
        var constraints = animal.rb == null ? RigidbodyConstraints.None : animal.rb.constraints;

        // Only abilities whose object is active at this point are deactivated, so abilities that
        // were already off stay off after waking.
        disabledAbilities = new List<Ability>();
        foreach (var ability in animal.abilities)
        {
            if (ability != this && ability.gameObject.activeSelf)
            {
                disabledAbilities.Add(ability);
                ability.AddDeactivator(this);
            }
        }

        if (animal.rb != null)
        {
            animal.rb.constraints = RigidbodyConstraints.FreezeRotation | RigidbodyConstraints.FreezePosition;
        }

        UIController.Instance.SetControlButtons(false);

        UIController.Instance.FadeTo(Color.black, 1);

        // This wait runs in scaled time and happens before timeScale drops to 0.
        yield return new WaitForSeconds(1.5f);

        Time.timeScale = 0;
        UIController.Instance.ShowProgressBar(sleepSprite, 0, 1, 5, true);
        float time = Time.realtimeSinceStartup;

        // With timeScale at 0, WaitForSeconds would never finish, so the loop polls real time for
        // 6 seconds and yields once per frame.
        while (time + 6f > Time.realtimeSinceStartup)
        {
            yield return null;
        }
        Time.timeScale = 1;

        UIController.Instance.FadeTo(new Color(0, 0, 0, 0), 1);

        UIController.Instance.SetControlButtons(true);

        if (animal.rb != null)
        {
            animal.rb.constraints = constraints;
        }
        foreach (var ability in disabledAbilities)
        {
            ability.RemoveDeactivator(this);
        }

        // Health is refilled to maxValue before sleepiness is added. Clearing sleepCoroutine last
        // is what allows a later ForcedSleep to start.
        health.Value = health.maxValue;
        sleepiness.Regen(sleepinnessRegen);

        RemoveActivator(this);
        sleepCoroutine = null;
    }
}
