/*
 * Spawns scene objects from groups of prefabs onto the child points of each group's point
 * container, then keeps track of them while the scene runs. Awake places each spawn-enabled group
 * once. Start launches a coroutine that, every half second, lets each such group check one of its
 * spawned instances; when that instance is gone, its point is freed and, if keepCount is set,
 * another item is spawned. Find and FindAll search the prefab lists of all groups in order, and
 * the static accessors find the scene instance lazily and cache it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

public class GamePrefabs : MonoBehaviour
{
    private static GamePrefabs instance;
    [SerializeField]
    private GamePrefabsSO prefabs;
    public List<GameItem> items;

    /// <summary>
    /// Found with FindObjectOfType on first use and cached; null while no instance exists in the
    /// scene.
    /// </summary>
    public static GamePrefabs Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType<GamePrefabs>();
            }

            return instance;
        }
    }

    public static GamePrefabsSO Prefabs
    {
        get
        {
            return Instance.prefabs;
        }
    }

    private YieldInstruction checkDelay = new WaitForSeconds(0.5f);

    private void Awake()
    {
        foreach (GameItem item in items)
        {
            if (!item.spawn)
                continue;

            item.Spawn();
        }
    }

    private void Start()
    {
        StartCoroutine(CheckPrefabs());
    }

    /// <summary>
    /// Never exits, so it runs for the life of the component; each pass waits 0.5 s, then moves
    /// each spawn-enabled group's check forward by one entry.
    /// </summary>
    private IEnumerator CheckPrefabs()
    {
        while (true)
        {
            yield return checkDelay;

            foreach (var item in items)
            {
                if (!item.spawn)
                    continue;

                item.CheckSpawned();
            }
        }
    }

    /// <summary>
    /// Returns the first match across groups in list order, or null. The match is cast to T before
    /// the test, so the predicate has to accept only T objects; the Unity truth test also treats
    /// destroyed objects as missing.
    /// </summary>
    public T Find<T>(Predicate<UnityEngine.Object> match)
        where T : UnityEngine.Object
    {
        foreach (var item in items)
        {
            T search = (T)item.items.Find(match);
            if (search)
            {
                return search;
            }
        }

        return null;
    }

    public List<UnityEngine.Object> FindAll(Predicate<UnityEngine.Object> match)
    {
        List<UnityEngine.Object> list = new List<UnityEngine.Object>();

        foreach (var item in items)
        {
            List<UnityEngine.Object> search = item.items.FindAll(match);
            list.AddRange(search);
        }

        return list;
    }

    [Serializable]
    public class GameItem
    {
        public string name;
        public bool spawn = true;
        [Prefix("Тэг для спауна", "Выставляется при спауне объекта. Не изменяет тэг, если строка пуста.")]
        public string tag;
        public List<UnityEngine.Object> items;
        [Prefix("Контейнер точек")]
        public Transform pointsContainer;
        [HideInInspector]
        public Transform container;
        [HideInInspector]
        public Transform[] points;
        [Prefix("Спаун сразу по всем точкам")]
        public bool spawnAll = true;
        [Prefix("Случайный поворот по Y")]
        public bool randomYRotation = true;
        [Prefix("Количество элементов для спауна")]
        public int spawnCount;
        [Prefix("Поддерживать количество")]
        public bool keepCount;

        private int checkIndex;
        private List<Spawned> spawned;
        /// <summary>
        /// Points with no tracked instance on them, while spawned pairs each live instance with its
        /// point; both lists are created on the first Spawn.
        /// </summary>
        private List<Transform> freePoints;

        public void Spawn()
        {
            // Refreshed on every call, while freePoints is filled from points only on the first
            // call, when container is still null.
            points = this.pointsContainer.Childs();

            if (this.container == null)
            {
                this.container = new GameObject(this.name).transform;
                this.container.parent = GamePrefabs.Instance.transform;
                this.freePoints = new List<Transform>(this.points);
                this.spawned = new List<Spawned>();
            }

            // spawnAll uses every non-null point, free or not. Otherwise spawnCount random picks
            // come from freePoints, which SpawnItem shrinks, so no point is picked twice: with 5
            // free points and spawnCount 3, two stay free.
            if (spawnAll)
            {
                for (int i = 0; i < this.points.Length; i++)
                {
                    var point = this.points[i];

                    if (point == null)
                        continue;

                    SpawnItem(point);
                }
            }
            else
            {
                for (int i = 0; i < this.spawnCount; i++)
                {
                    var point = this.freePoints.RandomItem();

                    if (point == null)
                        continue;

                    SpawnItem(point);
                }
            }
        }

        private void SpawnItem(Transform point)
        {
            Quaternion rotation = this.randomYRotation ? QuaternionExtensions.RandomYRotation() : point.rotation;
            // The instance is read as a GameObject, so entries in items need to be GameObject
            // prefabs for the parent assignment to work.
            GameObject itemGo = Instantiate(this.items.RandomItem(), point.position, rotation) as GameObject;
            itemGo.transform.parent = this.container;

            if (!string.Equals(tag, string.Empty))
            {
                itemGo.tag = tag;
            }

            Spawned spawnData = new Spawned(itemGo, point);
            this.spawned.Add(spawnData);
            this.freePoints.Remove(point);
        }

        /// <summary>
        /// Places the instance at the parent's origin with a local rotation and keeps it out of
        /// spawned, so CheckSpawned never tracks or refills it; returns null if the prefab lacks
        /// TSpawned.
        /// </summary>
        public TSpawned CreateNewWithParent<TSpawned>(Transform parent)
            where TSpawned : MonoBehaviour
        {
            Quaternion rotation = this.randomYRotation ? QuaternionExtensions.RandomYRotation() : Quaternion.identity;
            GameObject itemGo = Instantiate(this.items.RandomItem(), parent) as GameObject;
            TSpawned item = itemGo.GetComponent<TSpawned>();
            itemGo.transform.localRotation = rotation;
            itemGo.transform.localPosition = Vector3.zero;

            if (!string.Equals(tag, string.Empty))
            {
                itemGo.tag = tag;
            }

            return item;
        }

        public TSpawned CreateNewWithParent<TSpawned>(Transform parent, Vector3 localPosition)
            where TSpawned : MonoBehaviour
        {
            TSpawned item = CreateNewWithParent<TSpawned>(parent);
            Transform itemTransform = item.transform;
            // The offset is added to the zero position set above, so the final local position
            // equals it: (0, 1, 0) puts the item one unit above the parent's origin.
            itemTransform.localPosition = itemTransform.localPosition + localPosition;
            return item;
        }

        /// <summary>
        /// Checks one entry per call. With three entries the cursor visits 0, 1 and 2, then on the
        /// fourth call wraps to 0 without checking anything, so a full sweep takes four ticks.
        /// </summary>
        public void CheckSpawned()
        {
            if (this.checkIndex >= this.spawned.Count || this.checkIndex < 0)
            {
                this.checkIndex = 0;
                return;
            }

            if (this.spawned[this.checkIndex].go == null)
            {
                // The refill runs before the freed point rejoins the pool, so the replacement goes
                // to another point; if no other point is free, nothing is spawned.
                if (this.keepCount)
                {
                    if (this.freePoints.Count > 0)
                    {
                        SpawnItem(this.freePoints.RandomItem());
                    }
                }

                this.freePoints.Add(this.spawned[this.checkIndex].point);
                this.spawned.RemoveAt(this.checkIndex);
                // Removal shifts the next entry into this slot, and the decrement cancels the
                // increment below, so that entry is checked on the next call.
                this.checkIndex--;
            }

            this.checkIndex++;
        }

        public class Spawned
        {
            public GameObject go;
            public Transform point;

            public Spawned(GameObject _go, Transform _point)
            {
                this.go = _go;
                this.point = _point;
            }
        }
    }
}
