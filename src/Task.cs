/*
 * Tracks one goal of a given TaskType: the constructor picks a random target by type and builds
 * the display name. Activate scales that target by the saved difficulty setting, shows the current
 * count and fires onStart. Each SetProgress call adds counts of the matching type, refreshes the
 * UI, and once the target is reached grants a reward, fires onComplete, reports completion and
 * returns true.
 */
using UnityEngine;
using UnityEngine.Events;

[System.Serializable]
public class Task
{
    public string name;
    public TaskType type;
    public int difficulty;
    public int progress;

    [SerializeField]
    public UnityEvent onStart;
    [SerializeField]
    public UnityEvent onComplete;
    public int neededProgress = 1;
    /// <summary>
    /// Stays -1 until the first Activate with a target above 1 stores the unscaled target, so later
    /// activations multiply the original value rather than an already scaled one.
    /// </summary>
    int baseNeededProgress = -1;

    public Task(TaskType _type, int _difficulty)
    {
        difficulty  = _difficulty;
        type = _type;

        switch (type)
        {
            case TaskType.Eat:
                // The int overload excludes the upper bound, so difficulty 5 gives a target from 1
                // to 4.
                neededProgress = Random.Range(1, difficulty);
                name = "Eat " + neededProgress + " times";
                break;
            case TaskType.KillPeacefulAnimal:
                neededProgress = Random.Range(1, difficulty);
                name = "Defeat " + neededProgress + " peaceful animals";
                break;
            case TaskType.KillPredator:
                neededProgress = Random.Range(1, difficulty);
                name = "Defeat " + neededProgress + " predators";
                break;
            case TaskType.KillBoss:
                name = "Defeat Boss";
                neededProgress = 1;
                break;
        }
    }

    public void ResetProgress()
    {
        progress = 0;
    }

    public bool SetProgress(TaskType progressType, int count)
    {

        if (type == progressType)
        {
            progress += count;
        }

        // The display refreshes on every call, including calls whose type does not match.
        UIController.Instance.SetProgress(name, progress.ToString() + "/" + neededProgress.ToString());

        if (progress >= neededProgress)
        {
            GameRewardsController.Instance.GetReward("completeTask");
            if (onComplete != null)
            {
                onComplete.Invoke();
            }

            // The reported id is the enum value plus one.
            AnalyticsPack.Analytics.Instance.events.animal.SubmissionComplete( (int)type + 1 );

            return true;
        }

        return false;
    }

    public Task Activate()
    {
        if (neededProgress < 1)
        {
            neededProgress = 1;
        }
        else if (neededProgress > 1)
        {
            if (baseNeededProgress <= 0)
            {
                baseNeededProgress = neededProgress;
            }
            // A base of 3 with a saved difficulty of 2 gives 6; without a saved value the factor
            // is 1.
            neededProgress = PlayerPrefs.GetInt("difficulty", 1) * baseNeededProgress;
        }
        // Adding zero leaves the count unchanged but shows it in the UI.
        SetProgress(TaskType.None, 0);
        if (onStart != null)
        {
            onStart.Invoke();
        }

        if ( MissionManager.Instance.missionMode )
        {
            AnalyticsPack.Analytics.Instance.events.animal.SubmissionStart( (int)type + 1 );
        }

        return this;
    }
}
