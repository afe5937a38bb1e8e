/*
 * Breeding: when a Home enters the trigger collider and an eligible ally is in the group, the home
 * is stored and the ability gets an activator. Act then picks a random eligible ally as the female
 * and starts MakeChildCoroutine, which freezes the pair, plays the ritual and screen fades, spawns
 * eggs that hatch after a timer or spawns children straight away, and removes the female from the
 * saved allies. Each new child and the ability itself are added as deactivators, which keeps the
 * ability blocked after the birth. ChildBorn fires for every child and Done once at the end.
 */
using AnalyticsPack;
using static GamePrefabs;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[RequiredAbility(typeof(GetAllysAbility), typeof(ParentAbility))]
[Prefix("Размножение", "Здесь же настраивается, яйцекладущее ли животное", PrefixAttribute.PrefixType.Show)]
public class MakeChildAbility : ActiveAbility, IItemChecker
{
    public Action<ChildAbility> ChildBorn;
    public Action Done;

    [Header("MakeChild")]
    public Age targetAge;
    public PlayerTriggerCollider triggerCollider;

    public bool useEggs;
    public float eggGrowTimer = 60;
    public int childsPerBirth = 1;
    public Sprite eggSprite;
    /// <summary>
    /// Eggs waiting to hatch; every egg in this list hatches at the end of the timer.
    /// </summary>
    public List<GameObject> eggs;

    public float spawnRadius;

    GetAllysAbility getAllysAbility;
    BaseMoveAbility moveAbility;
    ParentAbility parentAbility;

    /// <summary>
    /// Set only by CheckItem when an eligible ally exists; Act gives up while it is null.
    /// </summary>
    Home home;

    public override void AbilityStart()
    {
        base.AbilityStart();
        // Registers so the trigger collider calls CheckItem and UncheckItem when objects enter and
        // leave.
        triggerCollider.AddItemChecker(this);
        getAllysAbility = GetAbility<GetAllysAbility>();
        moveAbility = GetAbility<BaseMoveAbility>();
        parentAbility = GetAbility<ParentAbility>();
    }

    public override void Act()
    {
        base.Act();
        // A copy, so the flagged allies and active children stay in the shared allies list.
        var list = new List<AllyAbility>(getAllysAbility.allies);
        list.RemoveAll(o => o.iFuckedWithYou || (o.GetAbility<ChildAbility>() != null && o.GetAbility<ChildAbility>().active));

        // Eligible allies are those not flagged and without an active ChildAbility; this must
        // match the predicate in CheckItem.
        var female = list.RandomItem();
        // Clearing the activators makes the ability wait for another home trigger before it tries
        // again.
        if (female == null || home == null)
        {
            ClearActivators();
            return;
        }

        Analytics.Instance.events.animal.Action(5);
        StartCoroutine(MakeChildCoroutine(female));
    }

    public void CheckItem(GameObject item)
    {
        var home = item.GetComponent<Home>();
        if (home != null)
            if (getAllysAbility.allies.Count > 0)
            {
                // Same eligibility test as in Act, so a home only counts when a possible female
                // exists.
                if (getAllysAbility.allies.Exists(b =>
                    {
                        return !b.iFuckedWithYou && (b.GetAbility<ChildAbility>() == null || !b.GetAbility<ChildAbility>().active);
                    }))
                {
                    this.home = home;

                    // Counted each time a home enters with an eligible ally present, not once per
                    // birth.
                    Mission.Progress(TaskType.MoveFemaleToHome, 1);
                    AddActivator(item);
                }
            }
    }

    /// <summary>
    /// Zeroes the saved counters of allies, children and grown children.
    /// </summary>
    public void Restart()
    {
        PlayerPrefs.SetInt("alliesCount", 0);
        PlayerPrefs.SetInt("childsCount", 0);
        PlayerPrefs.SetInt("grownChildsCount", 0);
    }

    /// <summary>
    /// Leaving the home removes the activator, but the stored home is kept for a later Act.
    /// </summary>
    public void UncheckItem(GameObject item)
    {
        RemoveActivator(item);
    }

    IEnumerator MakeChildCoroutine(AllyAbility female)
    {
        // Blocks this ability from starting again until the young grow up or all of them starve
        // (ParentAbility lifts it).
        AddDeactivator(this);

        // задать стартовую позицию самке на доме
        female.animal.animalTransform.position = home.SpawnObjectsPosition;

        // повернуть животного в сторону самку
        animal.animalTransform.LookAt(female.transform.position.XZ(animal.animalTransform.position));

        // отключить у животного и самки перемещение
        moveAbility.AddDeactivator(this);
        // Every block uses this ability as its key, so RemoveDeactivator(this) lifts exactly
        // these.
        female.GetAbility<BaseMoveAbility>().AddDeactivator(this);
        female.AddDeactivator(this);

        // проиграть анимацию ритуала
        Destroy(Instantiate(Prefabs.makeChildParticles, female.animal.animalTransform.position, Prefabs.makeChildParticles.transform.rotation), 5);

        // ждать окончания проигрывания анимации
        var ritualEnd = Time.time + 2;
        // Waits 2 s for the ritual, then the 1 s fade to black plus 4 s of black screen.
        while (ritualEnd > Time.time)
            yield return null;

        // затемнение экрана
        UIController.Instance.SetControlButtons(false);
        UIController.Instance.FadeTo(Color.black, 1);

        yield return new WaitForSeconds(4);

        // заспавнить детеныша / яйцо
        UIController.Instance.FadeTo(new Color(0, 0, 0, 0), 1);
        UIController.Instance.SetControlButtons(true);
        // With eggs the female is removed at once and the player can move during incubation;
        // without eggs children appear immediately next to the animal.
        if (useEggs)
        {
            // убираем самку
            if (female != null)
            {
                // Saved right away so the female does not reappear if the game closes while the
                // eggs incubate.
                getAllysAbility.allies.Remove(female);
                getAllysAbility.SaveAllies();
                Destroy(female.animal.gameObject);
            }

            // спавним яйцо
            for (int i = 0; i < childsPerBirth; i++)
                SpawnEgg();

            // Movement is unblocked while the eggs incubate and blocked again just before they
            // hatch.
            moveAbility.RemoveDeactivator(this);

            // ждем задержку перед выведением детеныша
            float eggSpawnTime = Time.time;

            while (eggSpawnTime + eggGrowTimer > Time.time)
            {
                // Fraction of incubation done. Example: eggGrowTimer 60 and 15 s elapsed gives
                // 0.25.
                float progress = (Time.time - eggSpawnTime) / eggGrowTimer;
                UIController.Instance.ShowProgress(eggSprite, progress);
                yield return null;
            }

            moveAbility.AddDeactivator(this);

            // затемнение экрана
            UIController.Instance.SetControlButtons(false);
            UIController.Instance.FadeTo(Color.black, 1);

            yield return new WaitForSeconds(1);

            // вылупливание яиц
            while (eggs.Count > 0)
            {
                // Each child takes the position of its egg.
                MakeChild(female, eggs[0].transform.position);
                Destroy(eggs[0]);
                eggs.RemoveAt(0);
            }

            UIController.Instance.FadeTo(new Color(0, 0, 0, 0), 1);
            UIController.Instance.SetControlButtons(true);
        }
        else
        {
            // Children are spread randomly within spawnRadius of the animal and lifted 0.1 units.
            for (int i = 0; i < childsPerBirth; i++)
                MakeChild(female, animal.animalTransform.position.RandomizeXZ(spawnRadius) + 0.1f * Vector3.up);
        }

        // убираем самку
        if (female != null)
        {
            getAllysAbility.allies.Remove(female);
            getAllysAbility.SaveAllies();
            Destroy(female.animal.gameObject);
        }

        // конец
        Done?.Invoke();
        // Unblocks movement, then removes every activator, so a further birth needs a new home
        // trigger.
        moveAbility.RemoveDeactivator(this);
        while (activators.Count > 0)
        {
            RemoveActivator(activators[0]);
        }

        Mission.Progress(TaskType.MakeAChild, 1);
    }

    void SpawnEgg()
    {
        // Eggs are placed around the home's spawn point when a home is set, otherwise around the
        // animal.
        GameObject egg = Instantiate(Prefabs.egg, (!home ? animal.animalTransform.position.RandomizeXZ(spawnRadius) : home.SpawnObjectsPosition.RandomizeXZ(spawnRadius)) + 0.1f * Vector3.up, Quaternion.identity);

        eggs.Add(egg);
    }

    ChildAbility MakeChild(AllyAbility female, Vector3 targetPosition)
    {
        // Chooses among the ally prefabs that have a ChildAbility in their hierarchy.
        Bot[] childs = Prefabs.allies.Where(b => b.GetComponentInChildren<ChildAbility>() != null).ToArray();

        var child = Instantiate(childs.RandomItem(), targetPosition, Quaternion.identity);

        var childAbility = child.GetAbility<ChildAbility>();
        var age = child.GetAbility<AgeAbility>();
        age.Set(targetAge, false);

        // задаём дом, где дети будут расти
        childAbility.home = home;

        // задаём убыть сытости
        var childSatiety = childAbility.GetAbility<Satiety>();
        // A child with no satiety change at all would never get hungry, so a default drain of 1
        // per second is set.
        if (childSatiety.baseRegeneration == 0)
        {
            Debug.Log("Убыль сытости ребенка заданa автоматически -1 / сек");
            childSatiety.baseRegeneration = -1;
        }

        // задаём родителя
        if (female != null)
            childAbility.parentFemale = female.animal;

        childAbility.parent = parentAbility;

        // Each child keeps this ability blocked until its deactivator is removed.
        AddDeactivator(childAbility);

        ChildBorn?.Invoke(childAbility);

        return childAbility;
    }

}
