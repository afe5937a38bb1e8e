/*
 * Holds the fatigue value for the current level, copied from perLevelStats on each level update.
 */
using UnityEngine;

[Prefix("Усталось прыжка", "Работает только с затяжным прыжком")]
public class FatigueAbility : StatAbility
{
	public float[] perLevelStats;
	public float currentFatigue = 100;

	public override void UpdateLevel()
	{
		currentFatigue = perLevelStats[level];
	}
}
