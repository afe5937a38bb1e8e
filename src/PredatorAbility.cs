/*
 * Turns attackable animals that die near a predator into food. CheckItem subscribes
 * OnOtherAnimalDies to the Death event of each living, edible target entering the trigger, and
 * UncheckItem unsubscribes living targets that leave. On death, the corpse is either replaced by
 * an effect and spawned food prefabs, or becomes Food itself through an added Food component
 * filled from Health's values. Afterwards, the corpse is offered again to the eat and grab
 * abilities if it is still inside their triggers.
 */
using UnityEngine;

[Prefix("Хищник", "Predator", PrefixAttribute.PrefixType.Show), RequiredAbility(typeof(EatAbility))]
public class PredatorAbility : Ability, IItemChecker {

    public PlayerTriggerCollider triggerCollider;
    public bool replaceCorpse;
    [ConditionalHide("replaceCorpse", true)]
    public GameObject foodPrefab;
    [ConditionalHide("replaceCorpse", true)]
    public GameObject effect;
    [ConditionalHide("replaceCorpse", true)]
    public float destroyDelay = 2;

    [ConditionalHide("replaceCorpse", true)]
    public int countOnBoss = 3;
    [ConditionalHide("replaceCorpse", true)]
    public int countOnRegularBot = 1;
    [ConditionalHide("replaceCorpse", true)]
    public float spawnRadius = 1;

    private EatAbility eatAbility;
    private GrabAbility grabAbility;

    public override void AbilityStart()
    {
        base.AbilityStart();
        eatAbility = animal.GetAbility<EatAbility>();
        grabAbility = animal.GetAbility<GrabAbility>();

        triggerCollider.AddItemChecker(this);
    }

    public void CheckItem(GameObject item)
    {
        // Passing true also finds an Animal on inactive children.
        Animal otherAnimal = item.GetComponentInChildren<Animal>(true);
        if ((otherAnimal != null) && (otherAnimal.enabled) && (this.animal.animalsToAttack.Contains(otherAnimal.side)))
        {
            Health animalHealth = otherAnimal.GetAbility<Health>();
            if ((animalHealth != null) && (animalHealth.corpseType != FoodType.Uneatable))
            {
                // Targets that have a CarAbility are ignored.
                if (otherAnimal.GetAbility<CarAbility>() != null)
                {
                    return;
                }
                // A target that is already dead when it enters is converted at once and passed to
                // eatAbility, but only without replaceCorpse; with replaceCorpse, nothing happens.
                if (animalHealth.Value == 0)
                {
                    if (!replaceCorpse)
                    {
                        OnOtherAnimalDies(animalHealth, null);
                        eatAbility.CheckItem(item);
                    }
                }
                else
                {
                    animalHealth.Death += OnOtherAnimalDies;
                }
            }
        }
    }

    public void UncheckItem(GameObject item)
    {
        Animal otherAnimal = item.GetComponentInChildren<Animal>(true);
        // Leaving is tested by a plain side difference, not by animalsToAttack.
        if ((otherAnimal != null) && (otherAnimal.enabled) && (otherAnimal.side != this.animal.side))
        {
            Health animalHealth = otherAnimal.GetAbility<Health>();
            if (animalHealth != null)
            {
                if (otherAnimal.GetAbility<CarAbility>() != null)
                {
                    return;
                }
                // Only targets that are still alive are unsubscribed here.
                if (animalHealth.Value > 0)
                {
                    animalHealth.Death -= OnOtherAnimalDies;
                }
            }
        }
    }

    private void OnOtherAnimalDies(Health health, string source)
    {
        GameObject animalObject = health.animal.gameObject;
        // An existing Food component means the corpse was already converted, so it is not handled
        // twice.
        if (animalObject.GetComponent<Food>() == null)
        {
            if (replaceCorpse)
            {
                Transform animalTransform = health.animal.transform;
                if (effect != null)
                {
                    GameObject boom = Instantiate(effect, animalTransform.position, animalTransform.rotation);
                    boom.SetActive(true);
                    Destroy(boom, 5);
                }
                if (foodPrefab != null)
                {
                    BossAbility boss = health.GetAbility<BossAbility>();
                    // For example, a boss gives countOnBoss items (3 by default) and any other
                    // animal gives countOnRegularBot items (1 by default).
                    int foodCount = (boss != null) ? countOnBoss : countOnRegularBot;
                    LayerMask raycastMask = (grabAbility != null) ? grabAbility.releaseRaycastMask : new LayerMask { value = 31 };
                    for (int i = 0; i < foodCount; i++)
                    {
                        if (spawnRadius > 0)
                        {
                            // Each item is cast from 2 units above the corpse, offset in a random
                            // XZ direction by exactly spawnRadius; a single item drops from
                            // straight above the centre. The downward ray reaches 5 units, and a
                            // miss spawns nothing for that item.
                            Vector3 randomPosition = animalTransform.position + Vector3.up * 2 + ((foodCount != 1) ? VectorExtensions.XZ(Random.insideUnitSphere).normalized * spawnRadius : Vector3.zero);
                            Ray ray = new Ray(randomPosition, Vector3.down);
                            if (Physics.Raycast(ray, out RaycastHit hit, 5, raycastMask))
                            {
                                Instantiate(foodPrefab, hit.point, animalTransform.rotation);
                            }
                        }
                        else
                        {
                            Instantiate(foodPrefab, animalTransform.position, animalTransform.rotation);
                        }
                    }
                }
                // The corpse's destroyDelay is set to this ability's value.
                health.destroyDelay = destroyDelay;
            }
            else
            {
                Food newFood = animalObject.AddComponent<Food>();
                newFood.size = health.animal.size;
                if (health.grabPosition != null)
                {
                    newFood.grabPosition = health.grabPosition;
                }
                // A set corpseType drives the food's stats through UpdateStats. With
                // FoodType.None, the explicit restore values are copied from Health instead.
                if (health.corpseType != FoodType.None)
                {
                    newFood.foodType = health.corpseType;
                    newFood.UpdateStats();
                }
                else
                {
                    newFood.healthRestore = health.healthRestore;
                    newFood.satietyRestore = health.satietyRestore;
                    newFood.isSpecial = health.isSpecial;
                    newFood.percentRestore = health.percentRestore;
                }
            }

            if ((eatAbility != null) && (eatAbility.trigger.collidedObjects.Contains(animalObject)))
            {
                eatAbility.CheckItem(animalObject);
            }

            if ((grabAbility != null) && (grabAbility.triggerCollider.collidedObjects.Contains(animalObject)))
            {
                grabAbility.CheckItem(animalObject);
            }
        }
    }

}
