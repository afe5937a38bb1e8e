/*
 * Copies perLevelStats[level] into currentVector before the base update; FlyAbility reads it as
 * rotateSpeed.
 */
using UnityEngine;
[Prefix("Маневренность полета")]
public class FlightVectorAbility : StatAbility
{
	public float[] perLevelStats;
	public float currentVector = 45;
	public override void UpdateLevel()
	{
		currentVector = perLevelStats[level];
		base.UpdateLevel();
	}
}
