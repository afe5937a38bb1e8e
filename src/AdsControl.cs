/*
 * Decides when to show the "lose" ad after the player dies, and holds interval ads for ten seconds
 * whenever the player takes damage. Awake and the Instance property keep one shared copy. Start
 * times the level and subscribes both handlers to the player's Health, so Player.Instance must
 * already exist. The loss counter lives in PlayerPrefs and carries across scenes and sessions, and
 * ads are requested only while the MissionsMode preference is 0.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class AdsControl : MonoBehaviour
{
    [Header("Использовать рекламу с условием по последнему урону")]
    [SerializeField]
    private bool useLastDamageAds = true;
    [SerializeField]
    private bool freeModeOnly = true;

    [Header("Использовать рекламу 'Каждый K проигрыш (но, если уровень длится дольше N секунд - показ по окончанию, независимо от этой схемы)'")]
    [SerializeField]
    private bool everyNLose = true;
    [SerializeField]
    private int requiredKLoseCount = 2;
    [SerializeField]
    private float secondsN = 180;
    private int CountWinLose
    {
        get
        {
            return PlayerPrefs.GetInt("countWinLose");
        }
        set
        {
            PlayerPrefs.SetInt("countWinLose", value);
        }
    }

    private int countPauses = 0;
    private int countUpgrades = 0;

    private static AdsControl _instance;

    private float startUnscaledTime;

    public static float lastFreeModeAds = 0;

    private Health playerHealth;

    /// <summary>
    /// Returns the scene's AdsControl, or creates a new GameObject carrying one if none is found.
    /// </summary>
    public static AdsControl Instance {
        get {
            if (_instance == null) {
                _instance = FindObjectOfType<AdsControl>();
                if (_instance == null)
                {
                    _instance = new GameObject("AdsControl", typeof(AdsControl)).GetComponent<AdsControl>();
                }
            }
            return _instance;
        }
    }

    void Awake()
    {
        if (_instance == null) {
            _instance = this;
        }
        else if (_instance != this){
            // A second copy is deactivated rather than destroyed, so the first stays the shared
            // instance.
            gameObject.SetActive(false);
        }

        lastFreeModeAds = Time.realtimeSinceStartup;
    }

    void Start()
    {
        startUnscaledTime = Time.unscaledTime;
        playerHealth = Player.Instance.GetAbility<Health>();

        playerHealth.Damaged += OnPlayerDamaged;
        playerHealth.Death += OnPlayerDeath;
    }

    private void OnPlayerDeath(Health health, string source)
    {
        if (everyNLose)
        {
            CountWinLose += 1;
            // With requiredKLoseCount 2, the first death sets the counter to 1 and 1+1>2 fails;
            // the second sets it to 2 and 3>2 passes, so the ad comes on every second loss. The
            // check passes at once when more than secondsN unscaled seconds have passed since
            // Start.
            if ((Time.unscaledTime - startUnscaledTime > secondsN) || CountWinLose + 1 > requiredKLoseCount)
            {
                if (PlayerPrefs.GetInt("MissionsMode") == 0)
                {
                    AdsManager.Instance.Show("lose");
                }
                // The counter is reset even when MissionsMode suppresses the ad, so losses in that
                // mode still use up the cycle.
                CountWinLose = 0;
            }
        }
        else
        {
            if (PlayerPrefs.GetInt("MissionsMode") == 0)
            {
                AdsManager.Instance.Show("lose");
            }
        }
    }

    private void OnPlayerDamaged(Object source, Health health, string message)
    {
        AdsManager.Instance.HoldIntervalAdsForSeconds(10.0f);
    }

}
