/*
 * Keeps a single ghost ally near the player while this ability is active and the player's age
 * equals childPlayerAge; otherwise it removes the ghost. The check runs on every AgeChanged event,
 * and once at start with the current age.
 */
using System.Linq;
using UnityEngine;

[Prefix("Призывание союзника-призрака", "Summon ghost. Для возраста 'ребенок'", PrefixAttribute.PrefixType.Show)]
[RequiredAbility(typeof(AgeAbility))]
public class SummonGhostAbility : Ability
{
    public Age allyGhostAge;

    AllyAbility ghost;

    AgeAbility playerAge;
    public Age childPlayerAge;

    public override void AbilityStart()
    {
        base.AbilityStart();

        playerAge = GetAbility<AgeAbility>();

        if (playerAge)
        {
            playerAge.AgeChanged += ChangePlayerAge;
            ChangePlayerAge(playerAge);
        }
    }

    private void ChangePlayerAge(AgeAbility age)
    {
        // Only a bought (active) booster summons the ghost.
        if (active && playerAge.currentAge == childPlayerAge)
        {
            if (ghost == null)
            {
                SpawnGhost();
            }
            // The second check covers the case where SpawnGhost found no prefab and left ghost
            // null.
            if (ghost != null)
            {
                ghost.gameObject.SetActive(true);
            }
        }
        else
        {
            if (ghost != null)
            {
                // The ally is unregistered before its object is destroyed. Nulling the field lets
                // a later age change spawn a new ghost.
                ghost.DeleteAlly(Animal.Side.Ally);
                Destroy(ghost.animal.gameObject);
                ghost = null;
            }
        }
    }

    void SpawnGhost()
    {
        // Candidates are the ally prefabs that have an AgeAbility in their children, and one of
        // them is picked at random.
        var ghostPrefab = GamePrefabs.Prefabs.allies.Where(o => o.GetComponentInChildren<AgeAbility>() != null).ToArray().RandomItem();

        if (ghostPrefab != null)
        {
            var g = Instantiate(ghostPrefab, animal.animalTransform.position.RandomizeXZ(1, 2), Quaternion.identity);
            ghost = g.GetAbility<AllyAbility>();
            ghost.SetAlly(animal);

            var ageComponent = g.GetAbility<AgeAbility>();
            // The ghost's own age is forced to allyGhostAge, whatever the prefab's default is.
            ageComponent.Set(allyGhostAge, false);
        }
        else
        {
            Debug.LogError("Не найден союзник с поддержкой возраста!");
        }
    }

}
