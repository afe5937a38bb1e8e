/*
 * Holds one mission's ordered list of tasks and routes progress reports to the current task.
 * MissionManager calls Initialize, which may append one generated task, and then Activate, which
 * restores the saved task index and progress from PlayerPrefs keys built from the object's name. A
 * completed task saves state and calls NextTask, which moves on, wins, hands over to the next
 * mission or loops back.
 */
using UnityEngine;
using GameCore;
using System.Collections.Generic;

public class Mission : MonoBehaviour
{
    public bool generate;

    public bool launchNext;

    public bool canWin;

    public TaskType[] availableTasksToGenerate;

    public List<Task> tasks;

    public int currentTask;

    public int winReward;

    private static Mission instance;

    [System.NonSerialized]
    private bool initialized;

    public static Mission Instance
    {
        get
        {
            return MissionManager.Instance.currentMission;
        }
    }

    /// <summary>
    /// Static entry point for game code; returns false and changes nothing when no manager exists
    /// or mission mode is off.
    /// </summary>
    public static bool Progress(TaskType progressType, int count)
    {
        if (MissionManager.Instance == null || !MissionManager.Instance.missionMode)
            return false;

        return Instance.TaskProgress(progressType, count);
    }

    public void Initialize()
    {
        if (!this.initialized)
        {
            if (this.generate)
            {
                Generate();
            }

            this.initialized = true;
        }
    }

    public void Activate()
    {
        // The keys depend on the GameObject name, so two missions with the same name share saved
        // state.
        int taskIndex = PlayerPrefs.GetInt("Mission_" + name + "_currentTask");
        int progress = PlayerPrefs.GetInt("Mission_" + name + "_taskProgress");
        this.currentTask = taskIndex;
        this.tasks[taskIndex].progress = progress;
        this.tasks[taskIndex].Activate();
    }

    public void Restart()
    {
        PlayerPrefs.SetInt("Mission_" + name + "_taskProgress", 0);
    }

    private void Generate()
    {
        // Defaults to 1. The generated task gets (int)Sqrt(difficulty), so difficulties 1 to 3
        // give 1 and difficulty 4 gives 2.
        int difficulty = PlayerPrefs.GetInt("difficulty", 1);
        TaskType prevType = TaskType.None;
        TaskType nextType = TaskType.None;

        // Draws again until a type other than None comes up.
        while (nextType == TaskType.None || nextType == prevType)
        {
            nextType = this.availableTasksToGenerate.RandomItem();
        }

        tasks.Add(new Task(nextType, (int)Mathf.Sqrt(difficulty)));
    }

    public void NextTask()
    {
        this.tasks[this.currentTask].progress = 0;
        this.currentTask++;
        if (this.currentTask >= this.tasks.Count)
        {
            if (this.canWin)
            {
                GameManager.Instance.levelReward.text = this.winReward.ToString();
                GameManager.Instance.AddMoney(this.winReward);
                GameManager.Instance.Win();
            }
            else
                if (this.launchNext)
            {
                // This branch leaves currentTask at tasks.Count, so the activation check below
                // skips this mission; NextMission has already activated the next one.
                PlayerPrefs.SetInt("Mission_" + name + "_currentTask", 0);
                PlayerPrefs.SetInt("Mission_" + name + "_taskProgress", 0);
                MissionManager.Instance.NextMission();
            }
            else
            {
                this.currentTask = 0;
                PlayerPrefs.SetInt("Mission_" + name + "_taskProgress", 0);
                PlayerPrefs.SetInt("Mission_" + name + "_currentTask", currentTask);
            }
        }
        else
        {
            PlayerPrefs.SetInt("Mission_" + name + "_currentTask", currentTask);
        }

        if (this.currentTask >= 0 && this.currentTask < this.tasks.Count)
        {
            this.tasks[currentTask].Activate();
        }
    }

    private bool TaskProgress(TaskType progressType, int count)
    {
        if (currentTask < tasks.Count)
        {
            bool isComplete = tasks[currentTask].SetProgress(progressType, count);
            // Stores 0 on completion, since the next task starts fresh.
            PlayerPrefs.SetInt("Mission_" + name + "_taskProgress", isComplete ? 0 : tasks[currentTask].progress);
            if (isComplete)
            {
                NextTask();
            }

            return isComplete;
        }

        return false;
    }
}
