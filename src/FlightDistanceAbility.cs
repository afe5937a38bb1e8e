/*
 * Holds the flight distance for the current level, read from perLevelStats whenever the level
 * updates.
 */
using UnityEngine;

[Prefix("Дистанция затяжного прыжка")]
public class FlightDistanceAbility : StatAbility
{
	public float[] perLevelStats;
	public float currentDistance = 0.25f;
	public override void UpdateLevel()
	{
		currentDistance = perLevelStats[level];
	}
}
