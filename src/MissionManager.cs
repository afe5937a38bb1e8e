/*
 * Picks the active mission among the Mission components under this object and switches between
 * them. Start reads missions mode and the saved level, lets the player's age ability override the
 * level, initializes every mission and keeps only the current one active. Age changes switch
 * missions through SetMission, and Mission.NextTask moves on through NextMission. In angry-animal
 * mode the component disables itself.
 */
using UnityEngine;

public class MissionManager : MonoBehaviour
{
    private static MissionManager instance;

    private int currentLevel;

    [HideInInspector]
    public Mission[] levels;

    public int maxDifficulty = 3;

    public Mission currentMission { get; private set; }

    public bool missionMode { get; private set; }

    public static MissionManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType<MissionManager>();
            }

            return instance;
        }
    }

    void Start()
    {
        if (GameManager.Instance.IsAngryAnimal)
        {
            gameObject.SetActive(false);
            return;
        }

        this.missionMode = PlayerPrefs.GetInt("MissionsMode") != 0;

        // The order follows the hierarchy, and the level number indexes this array.
        this.levels = GetComponentsInChildren<Mission>();
        this.currentLevel = PlayerPrefs.GetInt("currentLevel");

        AgeAbility ageAbility = Player.Instance.GetAbility<AgeAbility>();
        if (ageAbility != null)
        {
            currentLevel = ageAbility.selected;
            ageAbility.Grew += OnGrow;
        }

        for (int i = 0; i < this.levels.Length; i++)
        {
            this.levels[i].Initialize();
            // Every mission is initialized, active or not, so generated tasks exist before any
            // switch.
            this.levels[i].gameObject.SetActive(i == currentLevel);
        }

        this.currentMission = levels[currentLevel];
        this.currentMission.Activate();
    }

    private void OnGrow(AgeAbility ageAbility)
    {
        Debug.Log("Возраст изменен! Смена миссии");
        this.SetMission(ageAbility.selected);
    }

    public void Restart()
    {
        if (this.missionMode)
        {
            Mission.Instance.Restart();
        }
    }

    public void Reset()
    {
        if (this.missionMode)
        {
            // The loop starts at 1 because NextTask below zeroes the current task, task 0, itself.
            // The mission then ends on task 1, or in NextTask's end-of-list branch when it has
            // only one task.
            for (int i = 1; i < Mission.Instance.tasks.Count; i++)
            {
                Mission.Instance.tasks[i].ResetProgress();
            }

            Mission.Instance.currentTask = 0;
            Mission.Instance.NextTask();
        }
    }

    public void NextMission()
    {
        // The next level follows currentLevel, which the selected age may have set over the saved
        // one. Wrapping past the last mission raises difficulty by one, capped at maxDifficulty
        // (3 stays 3).
        int level = this.currentLevel + 1;

        if (level >= this.levels.Length)
        {
            level = 0;
            PlayerPrefs.SetInt("difficulty", Mathf.Clamp(PlayerPrefs.GetInt("difficulty", 1) + 1, 0, this.maxDifficulty));
        }

        Debug.Log("next " + PlayerPrefs.GetInt("difficulty", 1));
        this.currentMission.gameObject.SetActive(false);
        this.levels[level].gameObject.SetActive(true);
        this.currentMission = this.levels[level];
        this.currentLevel = level;
        // Initialize comes before Activate, and it only does work the first time it runs for each
        // mission.
        this.currentMission.Initialize();
        this.currentMission.Activate();
        PlayerPrefs.SetInt("currentLevel", level);
    }

    public void SetMission(int index)
    {
        // An index past the end falls back to the first mission.
        if (index >= levels.Length)
        {
            index = 0;
        }

        this.currentMission.gameObject.SetActive(false);
        this.levels[index].gameObject.SetActive(true);
        this.currentMission = this.levels[index];
        this.currentLevel = index;
        // Only the saved task progress is cleared; Activate still restores the saved task index.
        this.currentMission.Restart();
        this.currentMission.Activate();
        PlayerPrefs.SetInt("currentLevel", index);
    }
}
