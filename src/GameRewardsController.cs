/*
 * Pays in-game money for player actions and advances mission tasks. On Start it merges reward
 * amounts from the "GameRewards" sheet into the inspector list by name, then subscribes to the
 * player's attack, super attack, child-making and eating abilities. Each handler picks a reward
 * name and passes it to GetReward, which looks up the amount and adds it through GameManager.
 * Player.Instance has to exist by Start; abilities the player lacks are skipped.
 */
using UnityEngine;
using GameCore;
using System;
using System.Collections.Generic;

public class GameRewardsController : MonoBehaviour
{
    private static GameRewardsController instance;
    [Header("Награды за действия. Подгружаются из облака.")]
    public List<Reward> rewards;

    public static GameRewardsController Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType<GameRewardsController>();
            }

            return instance;
        }
    }

    private void Start()
    {
        LoadGameRewards();
        SetListeners();
    }

    [Serializable]
    public class Reward
    {
        public string name;
        public int value;

        public Reward(string _name, int _value)
        {
            name = _name;
            value = _value;
        }
    }

    /// <summary>
    /// A sheet entry overwrites the value of the first reward with the same name, or is appended
    /// when none matches; a null read leaves the inspector values as they are.
    /// </summary>
    public void LoadGameRewards()
    {
        BaseCloudData[] gameRewards = GoogleSheetReader.ReadSheet<BaseCloudData>(GameManager.balanceSheetId, "GameRewards");

        if (gameRewards != null)
        {
            foreach (BaseCloudData data in gameRewards)
            {
                Reward reward = rewards.Find(o => o.name.Equals(data.name));

                if (reward != null)
                {
                    reward.value = data.value;
                }
                else
                    rewards.Add(new Reward(data.name, data.value));
            }
        }
    }

    /// <summary>
    /// An unknown name logs an error and pays nothing.
    /// </summary>
    public void GetReward(string rewardName)
    {
        Reward reward = rewards.Find(o => o.name.Equals(rewardName));

        if (reward != null)
        {
            Debug.Log("Game reward: " + rewardName + " (" + reward.value + ")");

            GameManager.Instance.AddMoney(reward.value);
        }
        else
        {
            Debug.LogError("Game reward " + rewardName + " not found!");
        }
    }

    private void SetListeners()
    {
        AttackAbility attack = Player.Instance.GetAbility<AttackAbility>();
        if (attack != null)
        {
            attack.Kill += OnKill;
        }

        SuperAttackAbility superAttack = Player.Instance.GetAbility<SuperAttackAbility>();
        if (superAttack != null)
        {
            superAttack.Kill += OnKill;
        }

        MakeChildAbility makeChild = Player.Instance.GetAbility<MakeChildAbility>();
        if (makeChild != null)
        {
            makeChild.Done += OnMakeChild;
        }

        EatAbility eat = Player.Instance.GetAbility<EatAbility>();
        if (eat != null)
        {
            eat.AteFood += OnAteFood;
        }
    }

    private void OnMakeChild()
    {
        GetReward("makeChild");
    }

    private void OnAteFood(Food food)
    {
        // In angry-animal mode, eating pays nothing and makes no mission progress.
        if (!GameManager.Instance.IsAngryAnimal)
        {
            if (food.isSpecial)
            {
                GetReward("eatSpecialFood");
            }
            else
            {
                GetReward("eatFood");
            }

            // Mission.Progress returns false and changes nothing outside mission mode.
            Mission.Progress(TaskType.Eat, 1);
        }
    }

    private void OnKill(Animal attackedAnimal)
    {
        // Animals on the None and Food sides end handling before any counting or reward.
        if (attackedAnimal.side == Animal.Side.None || attackedAnimal.side == Animal.Side.Food)
        {
            return;
        }

        if (attackedAnimal == null)
        {
            Debug.Log("Killed animal is null!");
            return;
        }

        MonoSingleton<AnalyticsPack.Analytics>.Instance.events.animal.Action(13);

        if (GameManager.Instance.IsAngryAnimal)
        {
            RecordsCounter.Instance.killedAnimals += 1;
        }

        // NeutralAbility wins over AgressiveAbility, so an animal with both counts as peaceful;
        // only aggressive, non-neutral animals reach the boss or predator branch.
        bool isAgressive = attackedAnimal.GetAbility<AgressiveAbility>() != null;
        bool isNeutral = attackedAnimal.GetAbility<NeutralAbility>() != null;

        if (!isAgressive || isNeutral)
        {
            GetReward("killPeacefulAnimal");
            Mission.Progress(TaskType.KillPeacefulAnimal, 1);

            if (GameManager.Instance.IsAngryAnimal)
            {
                // Record weights in angry-animal mode are 1 per peaceful kill, 1.5 per aggressive
                // kill and 10 per boss.
                RecordsCounter.Instance.killedReward += 1f;
            }
        }
        else
        {
            if (attackedAnimal.GetAbility<BossAbility>() != null)
            {
                GetReward("killBoss");
                Mission.Progress(TaskType.KillPredator, 1);
                // A boss kill advances both the predator task and the boss task.
                Mission.Progress(TaskType.KillBoss, 1);

                if (GameManager.Instance.IsAngryAnimal)
                {
                    RecordsCounter.Instance.killedReward += 10;
                }
            }
            else
            {
                GetReward("killAgressiveAnimal");
                Mission.Progress(TaskType.KillPredator, 1);
                if (GameManager.Instance.IsAngryAnimal)
                {
                    RecordsCounter.Instance.killedReward += 1.5f;
                }
            }
        }
    }
}
