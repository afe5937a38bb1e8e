/*
 * Sets how many extra allies a pack may have, growing linearly with level. Cloud data overwrites
 * both numbers.
 */
using Random = UnityEngine.Random;

[Prefix("Базовый размер стаи", "Size of Pack", PrefixAttribute.PrefixType.Show)]
[RequiredAbility(typeof(SpawnAlliesAbility))]
public class SizeOfPackAbility : Ability {

    public int additionalAllies = 5;
    public int perLevelBonus = 1;
    public int spawned;

    public int MaxAllies {
        // For example, 5 + 1 × 3 gives 8 allies at level 3.
        get { return additionalAllies + perLevelBonus * level; }
    }

    public override void ApplyCloudData (Animal.CloudAbilitiesData data) {
        // The int casts truncate, so a cloud value of 2.7 becomes 2.
        additionalAllies = (int)data.baseLevel;
        perLevelBonus = (int)data.perLevelBonus;
    }
}
