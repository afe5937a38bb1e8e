/*
 * Holds a base attack value and a per-level bonus for allies, both overwritten from cloud data.
 * SpawnAlliesAbility is required alongside it.
 */
using Random = UnityEngine.Random;

[Prefix("Атака союзников", "Ally's Attack", PrefixAttribute.PrefixType.Show)]
[RequiredAbility(typeof(SpawnAlliesAbility))]
public class AllyAttackAbility : Ability {

    public float baseAttack;
    public float perLevelBonus;

    public override void ApplyCloudData (Animal.CloudAbilitiesData data) {
        baseAttack = data.baseLevel;
        perLevelBonus = data.perLevelBonus;
    }
}
