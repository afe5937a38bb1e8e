/*
 * Copies perLevelStats[level] into currentSpeed before the base update; FlyAbility reads it as
 * moveSpeed.
 */
using UnityEngine;
[Prefix("Скорость полета")]
public class FlightSpeedAbility : StatAbility
{
	public float[] perLevelStats;
	public float currentSpeed = 0.2f;
	public override void UpdateLevel()
	{
		currentSpeed = perLevelStats[level];
		base.UpdateLevel();
	}	
}
