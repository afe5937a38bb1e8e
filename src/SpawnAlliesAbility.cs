/*
 * Ally-spawn action that is enabled when the SpawnAllies bar is full and the pack is below
 * MaxAllies. Act empties the bar and drops an AlliesSpawner at the animal. While the owning animal
 * stays in that spawner's trigger, progress builds; at 1 the allies are created with stats from
 * the ally ability levels, and the spawner is destroyed. Leaving the trigger resets the progress.
 */
using UnityEngine;

[Prefix("Спаун союзников", "Только для AngryAnimals", PrefixAttribute.PrefixType.Show)]
[RequiredAbility(typeof(AllyAttackAbility), typeof(AllyHealthAbility), typeof(SizeOfPackAbility), typeof(SpawnAllies))]
public class SpawnAlliesAbility : ActiveAbility
{
    public AlliesSpawner spawnerPrefab;
    public Bot allyPrefab;

    private SpawnAllies spawnStat;

    AllyAttackAbility allyAttackAbility;
    AllyHealthAbility allyHealthAbility;
    SizeOfPackAbility sizeOfPackAbility;

    public override void AbilityStart()
    {
        base.AbilityStart();

        spawnStat = GetAbility<SpawnAllies>();

        animal.collisionCheckers.Add(this);

        allyAttackAbility = GetAbility<AllyAttackAbility>();
        allyHealthAbility = GetAbility<AllyHealthAbility>();
        sizeOfPackAbility = GetAbility<SizeOfPackAbility>();
    }

    protected override void Update()
    {
        base.Update();

        // No spawn is allowed once spawned reaches MaxAllies.
        if (spawnStat.Value == spawnStat.maxValue && sizeOfPackAbility.spawned < sizeOfPackAbility.MaxAllies)
        {
            // This is re-evaluated every frame, with an activator keyed by this.
            AddActivator(this);
        }
        else
        {
            RemoveActivator(this);
        }
    }

    public override void Act()
    {
        base.Act();

        spawnStat.Value = 0;

        var spawner = Object.Instantiate(spawnerPrefab, animal.animalTransform.position, animal.animalTransform.rotation);
        spawner.spawnCount = 1;
        // Setting parentAnimal means only the owner's trigger callbacks advance or reset this
        // spawner.
        spawner.parentAnimal = animal;

        UIController.Instance.ResetProgressBar(buttonSprite, 0);
    }

    public override void AnimalOnTriggerStay(Collider col)
    {
        var spawner = col.GetComponent<AlliesSpawner>();
        if (spawner != null && spawner.parentAnimal == animal && sizeOfPackAbility.spawned < sizeOfPackAbility.MaxAllies)
        {
            // Progress grows by 0.1 per second, so about 10 seconds inside the trigger complete a
            // spawn.
            spawner.currentProgress += Time.deltaTime * 0.1f;
            UIController.Instance.ShowProgress(buttonSprite, spawner.currentProgress, 3f, false);

            if (spawner.currentProgress >= 1)
            {
                spawner.currentProgress = 0;
                for (int i = 0; i < spawner.spawnCount; i++)
                {
                    var ally = Object.Instantiate(allyPrefab, spawner.transform.position, Quaternion.identity);
                    var allyAbility = ally.GetAbility<AllyAbility>();
                    allyAbility.SetAlly(animal);
                    // The spawned count is raised for each ally, which the guards in Update and
                    // above compare against MaxAllies.
                    sizeOfPackAbility.spawned++;

                    // Ally stats are base plus a bonus per level. For example, base 50, bonus 10
                    // and level 2 give 70.
                    allyAbility.GetAbility<Health>().maxValue = allyHealthAbility.baseHealth + allyHealthAbility.perLevelBonus * allyHealthAbility.level;
                    allyAbility.GetAbility<AttackAbility>().damage = allyAttackAbility.baseAttack + allyAttackAbility.perLevelBonus * allyAttackAbility.level;
                }
                Object.Destroy(spawner.gameObject);
            }
        }
    }

    public override void AnimalOnTriggerExit(Collider col)
    {
        var spawner = col.GetComponent<AlliesSpawner>();
        if (spawner != null && spawner.parentAnimal == animal)
        {
            // Leaving the trigger discards the partial progress, so the full time is needed again.
            spawner.currentProgress = 0;
            UIController.Instance.ShowProgress(buttonSprite, spawner.currentProgress, 3f, false);
        }
    }
}
