/*
 * Bot is an ability-driven Animal. In Start it limits path finding to one graph, marks itself on
 * the map and caches its Health. Allies get a green mark when their ChildAbility has a parent and
 * yellow otherwise, bosses get red, and other bots get no mark. The legend controller draws the
 * mark when present; otherwise a mark prefab is instantiated and tinted. On destruction the bot
 * unregisters from BotManager.
 */
using UnityEngine;
using GameCore;

public class Bot : Animal
{
    [HideInInspector]
    public BotType botType;

    public enum BotType
    {
        Custom,
        Peaceful,
        Passive,
        Agressive,
        Boss
    }

    [HideInInspector]
    public CustomizeMaterialAbility customizeMaterial;

    public int pathFindMaskShift;

    private PathFindAbility pathFindAbility;

    public bool mustLookOnTarget;

    /// <summary>
    /// The spawn area.
    /// </summary>
    internal BotManager.BotArea spawnArea;
    /// <summary>
    /// The spawn point.
    /// </summary>
    internal Transform spawnPoint;

    private Health health;

    protected override void Start()
    {
        base.Start();

        pathFindAbility = GetAbility<PathFindAbility>();

        if (pathFindAbility != null) {
            // The shift selects a single bit, so pathFindMaskShift 2 gives mask 4 and only graph 2
            // is searched. This is skipped for bots without the ability.
            pathFindAbility.graphMask = 1 << pathFindMaskShift;
        }

        CreateMark();

        health = GetAbility<Health>();
    }

    private void CreateMark()
    {
        if (GetAbility<AllyAbility>())
        {
            var childAbility = GetAbility<ChildAbility>();
            bool isBuyedAlly = childAbility != null && childAbility.parent != null;

            // Legend marks are placed 5 units below the map camera height.
            if (MapLegendController.Instance != null)
            {
                MapLegendController.Instance.CreateMapMark(isBuyedAlly ? LegendPointType.AllayAnimal : LegendPointType.Animal, transform,
                    MapController.Instance.cameraHeight - 5.0f);
            }
            else
            {
                var color = isBuyedAlly ? Color.green : Color.yellow;
                var mapMarkPrefab = GamePrefabs.Prefabs.mapMark;
                mapMark = Instantiate(mapMarkPrefab, transform.position.XZ(MapController.Instance.cameraHeight), mapMarkPrefab.transform.rotation);
                mapMark.transform.SetParent(GameManager.Instance.mapMarksContainer);
                var renderer = mapMark.GetComponentInChildren<Renderer>();
                // Reading renderer.material gives this renderer its own material copy, so the tint
                // leaves the prefab and other marks unchanged.
                var currentMarkMaterial = renderer.material;
                currentMarkMaterial.color = color;
            }
        }
        else
        {
            if (GetAbility<BossAbility>())
            {
                if (MapLegendController.Instance != null)
                {
                    MapLegendController.Instance.CreateMapMark(LegendPointType.Boss, transform,
                        MapController.Instance.cameraHeight - 5.0f);
                }
                else
                {
                    var mapMarkPrefab = GamePrefabs.Prefabs.mapMark;
                    mapMark = Instantiate(mapMarkPrefab, transform.position.XZ(MapController.Instance.cameraHeight), mapMarkPrefab.transform.rotation);
                    mapMark.transform.parent = GameManager.Instance.mapMarksContainer;
                    var renderer = mapMark.GetComponentInChildren<Renderer>();
                    var currentMarkMaterial = renderer.material;
                    currentMarkMaterial.color = Color.red;
                }
            }
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        // The null check covers the case where BotManager no longer exists when this bot is
        // destroyed.
        if (BotManager.Instance != null)
        {
            BotManager.Instance.RemoveBot(this);
        }
    }
}
