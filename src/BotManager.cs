using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Spawns the bots of each area and hands them target points to wander to; cars get theirs from carPoints.
/// </summary>
public class BotManager : MonoBehaviour
{
    [Serializable]
    public class BotArea
    {
        public string name;
        public Bot[] bots;
        public int count;
        public Transform[] spawnPoints;
        public Transform[] targetPoints;
        [HideInInspector] public List<Bot> spawnedBots = new List<Bot>();
    }

    public static BotManager Instance { get; private set; }

    public Transform[] carPoints;
    public BotArea[] botAreas;

    void Awake()
    {
        Instance = this;
    }

    void Start()
    {
        foreach (var area in botAreas)
            for (int i = area.spawnedBots.Count; i < area.count; i++)
            {
                var point = area.spawnPoints.RandomItem();
                var bot = Instantiate(area.bots.RandomItem(), point.position, point.rotation);
                bot.spawnArea = area;
                bot.spawnPoint = point;
                area.spawnedBots.Add(bot);
            }
    }

    public void RemoveBot(Bot bot)
    {
        foreach (var area in botAreas)
            area.spawnedBots.Remove(bot);
    }

    /// <summary>A random target point of the bot's own area; a bot from no area takes a random area's.</summary>
    public Transform GetTargetPoint(Bot bot)
    {
        var area = bot != null && bot.spawnArea != null ? bot.spawnArea : botAreas.RandomItem();
        return area != null ? area.targetPoints.RandomItem() : null;
    }
}
