/*
 * Prepares a scene when it loads: hides the banner, reads the local balance sheet when play did
 * not begin at scene 0 and no remote balance was fetched, loads an optional additive scene, spawns
 * prefabs, and spawns one random prefab. Objects meant to outlive scene loads are created once per
 * run and tracked in a static list shared by every instance. On its first Update it can rescan the
 * A* graph, then it destroys itself.
 */
using AdvertisingPack.Ads;
using System.Collections.Generic;
using GameCore;
using UnityEngine;
using UnityEngine.SceneManagement;

public class WorldInit : MonoBehaviour
{
    public GameObject[] prefabs;
    public GameObject[] dontDestroyOnLoadPrefabs;
    /// <summary>
    /// Static, so it persists across scene loads; it holds prefab references, not spawned copies,
    /// and the duplicate check compares against them.
    /// </summary>
    public static List<GameObject> instantiatedObjects;
    public GameObject[] randomSpawn;

    public string additiveScene;

    public bool rescanAstar;
    [SerializeField]
    private AstarPath astar;

    private void Awake()
    {
        Banner.Hide();

        if (SceneManager.GetActiveScene().buildIndex != 0)
        {
            if (!RemoteBalance.isCurrentFetched)
            {
                Debug.Log("Запуск не с первой сцены. Загружается локальный файл баланса " + GameManager.balanceSheetId);
                
                BalanceBookReader.Instance.ReadBookFromFile(GameManager.balanceSheetId, (loaded)=>{});
            }
        }
        else
        {
            PlayerPrefs.SetInt("MainMenuState", 0);
        }

        if (instantiatedObjects == null)
            instantiatedObjects = new List<GameObject>();

        // An empty name skips the load; additive mode keeps the current scene loaded alongside the
        // new one.
        if (!additiveScene.Equals(string.Empty))
        {
            SceneManager.LoadScene(additiveScene, LoadSceneMode.Additive);
        }

        for (int i = 0; i < prefabs.Length; i++)
        {
            if (prefabs[i] != null)
            {
                Instantiate(prefabs[i]);
            }
        }

        for (int i = 0; i < dontDestroyOnLoadPrefabs.Length; i++)
        {
            if (!instantiatedObjects.Contains(dontDestroyOnLoadPrefabs[i]))
            {
                var obj = Instantiate(dontDestroyOnLoadPrefabs[i]);
                DontDestroyOnLoad(obj);
                instantiatedObjects.Add(dontDestroyOnLoadPrefabs[i]);
            }
        }

        if (randomSpawn != null && randomSpawn.Length > 0)
        {
            GameObject randomPrefab = randomSpawn.RandomItem();
            if (randomPrefab != null)
            {
                GameObject.Instantiate(randomPrefab);
            }
        }

        // Searched after the spawns above, so a pathfinder created by those prefabs is found.
        astar = GameObject.FindObjectOfType<AstarPath>();
    }

    bool Contains(int[] array, int number)
    {
        for (int i = 0; i < array.Length; i++)
        {
            if (array[i] == number)
                return true;
        }

        return false;
    }

    void Start()
    {

    }

    /// <summary>
    /// Runs once: the optional rescan happens on the first frame after Awake and Start, then the
    /// component removes itself.
    /// </summary>
    void Update()
    {
        if (astar != null && rescanAstar)
            astar.Scan();

        Destroy(this);
    }
}
