/*
 * Regenerates health passively: each Act adds regenSpeed times refreshTime to Health while Satiety
 * is above 0.1, and each level update replaces regenSpeed with the table entry for that level.
 */
using UnityEngine;

[Prefix("Регенерация", "Regeneration", PrefixAttribute.PrefixType.Show), RequiredAbility(typeof(Health)), TargetRefresh(refreshType = RefreshMask.UpdateOrTimer, refreshMin = 0.01f, refreshMax = 3, refreshTime = 2, preferredRefresh = RefreshType.TimedDelay)]
public class RegenerationAbility : PassiveAbility {

    public float regenSpeed = 0.5f;

    public float[] perLevelRegenerationSpeed;

    private Health health;
    private Satiety satiety;

    public override void AbilityStart()
    {
        base.AbilityStart();
        health = GetAbility<Health>();
        satiety = GetAbility<Satiety>();
    }

    public override void Act()
    {
        base.Act();
        if (satiety.Value > 0.1f) 
        {
            // For example, a regenSpeed of 0.5 with a refreshTime of 2 adds 1 health per Act.
            health.Value += regenSpeed * refreshTime;
        }
    }

    public override void UpdateLevel()
    {
        base.UpdateLevel();

        // The level is used directly as the index, so the table needs an entry for every level
        // starting at 0.
        regenSpeed = perLevelRegenerationSpeed[level];
    }
	
}
