/*
 * Holds a base health value and a per-level bonus for allies, both overwritten from cloud data.
 * SpawnAlliesAbility is required alongside it.
 */
using Random = UnityEngine.Random;

[Prefix("Здоровье союзников", "Ally's Healh", PrefixAttribute.PrefixType.Show)]
[RequiredAbility(typeof(SpawnAlliesAbility))]
public class AllyHealthAbility : Ability {

    public float baseHealth;
    public float perLevelBonus;

    public override void ApplyCloudData (Animal.CloudAbilitiesData data) {
        baseHealth = data.baseLevel;
        perLevelBonus = data.perLevelBonus;
    }
}
