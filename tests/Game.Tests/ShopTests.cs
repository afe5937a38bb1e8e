/*
 * Tests of the shop, money earned from actions, the balance file, missions, records and analytics
 * values. Each test writes its starting prefs with Prefs and starts the game on them. Weaken, Kill
 * and Eat move an animal or a food item in front of the player and act on it, then return the
 * "screen" text, whose lines read "text  Name: value". Money checks follow running totals: eating
 * pays 1, a deer 10, a hyena 15, a bear 100. A second Run.Start on the same prefs checks what is
 * saved.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>The shop, coins for actions, balance data, missions, records and analytics params.</summary>
public class ShopTests
{
    /// <summary>A prefs file the player brings to the start (the test's own set-up).</summary>
    static string Prefs(params (string key, int value)[] values)
    {
        // Same tab-separated "i" lines that the game loads as saved ints.
        var path = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N") + ".prefs");
        File.WriteAllLines(path, values.Select(v => "i\t" + v.key + "\t" + v.value));
        return path;
    }

    /// <summary>Puts the named animal, worn down to 1 health, in front of the player.</summary>
    static void Weaken(string name)
    {
        var a = Run.Find<Animal>(name);
        var p = Player.Instance.transform;
        // Two metres ahead of the player puts the animal within attack reach.
        a.transform.position = p.position + p.forward * 2;
        // One health means a single attack kills it.
        a.GetAbility<Health>().Value = 1;
    }

    /// <summary>Puts a food item in front of the player and eats it.</summary>
    static string Eat()
    {
        var p = Player.Instance.transform;
        // Moves whichever Food the search returns first, not the nearest, to 1.5 m ahead; eating
        // takes about four seconds.
        UnityEngine.Object.FindObjectsOfType<Food>()[0].transform.position = p.position + p.forward * 1.5f;
        return Run.Do("wait 0.1", "click EatButton", "wait 4", "screen");
    }

    static string Kill(string name)
    {
        Weaken(name);
        // Half a second lets the kill and its reward land before the screen is read.
        return Run.Do("click AttackButton", "wait 0.5", "screen");
    }

    [Fact]
    public void BuyingAnUpgradeSpendsTheCoinsRaisesTheLevelAndTheNextStartLoadsIt()
    {
        var prefs = Prefs(("Money", 1000));
        Run.Start(prefs: prefs);
        // A health level costs 100 here, 1000 − 100 = 900, and the next level is priced at 150.
        var s = Run.Do("click ShopButton", "click BuyHealth", "wait 0.1", "screen");
        Assert.Contains("text  Money: 900", s);
        Assert.Contains("text  HealthPrice: 150", s);
        Assert.Contains("image HealthLevel fill 0.10", s);
        var health = Player.Instance.GetAbility<Health>();
        // Maximum health rises by 10 and current health is raised with it.
        Assert.Equal((1, 110f, 110f), (health.level, health.maxValue, health.Value));
        Assert.Contains("[ads] show upgrade", Run.Output.ToString());
        Assert.Contains("main.buy_upgrade 1 1 0.1", Run.Output.ToString());

        // Same prefs: the bought level loads on the next start.
        Run.Start(prefs: prefs);
        Assert.Equal(110f, Player.Instance.GetAbility<Health>().maxValue);
        Assert.Contains("image HealthLevel fill 0.10", Run.Do("click ShopButton", "screen"));
    }

    [Fact]
    public void TooFewCoinsAnUnboughtSkinOrTheCapBuyNothingAndAnUnboughtBoosterStaysOff()
    {
        // 100 coins and the attack ability saved at level 5.
        Run.Start(prefs: Prefs(("Money", 100), ("Ability_AttackAbility_skin0_level", 5)));
        // Health is tried while the unbought skin 1 is chosen and the jump ability after switching
        // back to skin 0; neither buy goes through.
        var s = Run.Do("click ShopButton", "click SkinsTab", "click SkinButton1", "click StatsShopTab", "click BuyHealth",
            "click SkinsTab", "click SkinButton0", "click AbilitiesShopTab", "click BuyJumpAbility", "screen");
        Assert.Contains("text  Money: 100", s);
        Assert.Equal(0, Player.Instance.GetAbility<Health>().level);
        Assert.Equal(0, Player.Instance.GetAbility<JumpAbility>().level);
        // Level 5 shows a full bar, and the buy button and price are hidden.
        Assert.Contains("image AttackAbilityLevel fill 1.00", s);
        Assert.DoesNotContain("BuyAttackAbility", s);
        Assert.DoesNotContain("AttackAbilityPrice", s);
        Assert.DoesNotContain("[ads] show upgrade", Run.Output.ToString());
        var ghost = Player.Instance.GetAbility<SummonGhostAbility>();
        Assert.False(ghost.active);
        // The unbought booster is held off by a deactivator named Boosters.
        Assert.Contains(ghost.deactivators, d => d.name == "Boosters");
        // A child without the booster gets no ghost ally.
        Assert.DoesNotContain("(Clone) (Ally)", Run.Do("click CloseShopButton", "click GrowButton", "click GrowButton", "wait 0.5", "screen"));
    }

    [Fact]
    public void ASkinThatOwnsTheBoosterTurnsItOnWhenSwitchedTo()
    {
        // The booster is saved as bought for skin 1 only.
        Run.Start(prefs: Prefs(("Ability_SummonGhostAbility_skin1_bought", 1)));
        Run.Do("click ShopButton", "click SkinsTab", "click SkinButton1", "click CloseShopButton");
        Assert.Contains("(Clone) (Ally)", Run.Do("click GrowButton", "click GrowButton", "wait 0.5", "screen"));
    }

    [Fact]
    public void EatingAndKillsPayTheirBalanceRewardsAndTheMoneyIsKeptButAnUnknownRewardPaysNothing()
    {
        var prefs = Run.Start();
        // The line break after "1" rules out larger sums that start with 1.
        Assert.Contains("text  Money: 1" + Environment.NewLine, Run.Do("click EatButton", "wait 4", "screen"));
        // 1 + 10 = 11 for the deer, then 26 after the hyena and 126 after the bear.
        var s = Kill("Deer(Clone)");
        Assert.Contains("text  Money: 11", s);
        Assert.Contains("text  Mission: Defeat 1 peaceful animal", s);
        Assert.Contains("text  Money: 26", Kill("Hyena(Clone)"));
        Assert.Contains("text  Money: 126", Kill("Bear(Clone)"));
        GameRewardsController.Instance.GetReward("flyHigh");
        Assert.Contains("Game reward flyHigh not found!", Run.Output.ToString());
        // The earned money loads again on the next start.
        Run.Start(prefs: prefs);
        Assert.Contains("text  Money: 126", Run.Do("screen"));
    }

    [Fact]
    public void TheShippedBalanceSetsValuesAndABookWithoutASheetKeepsTheScenes()
    {
        // A fresh working directory so the balance file below is read from here and not from
        // elsewhere.
        var cwd = Directory.GetCurrentDirectory();
        var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"))).FullName;
        Directory.SetCurrentDirectory(dir);
        // The finally restores the working directory even when an assert fails, so later tests
        // read files from the usual place.
        try
        {
            Run.Start();
            Assert.Equal(10f, Player.Instance.GetAbility<Endurance>().baseRegeneration);
            Assert.Equal(1, GameRewardsController.Instance.rewards.Find(r => r.name == "eatFood").value);
            // The world started on its own reads the local book: here one with a single price row and no other sheet.
            File.WriteAllText(Path.Combine(dir, "Balance", "balance.json"), "{ \"StatsShop\": [ { \"name\": \"Vitality\", \"level1\": 7 } ] }");
            // Loads scene 1 directly instead of going through Run.Start.
            SceneManager.LoadScene(1);
            EngineHost.RunSeconds(1);
            // This book has no rewards sheet, so the scene's own eatFood value of 5 stays.
            Assert.Equal(5, GameRewardsController.Instance.rewards.Find(r => r.name == "eatFood").value);
            var s = Run.Do("click ShopButton", "screen");
            Assert.Contains("text  HealthName: Vitality", s);
            Assert.Contains("text  HealthPrice: 7", s);
            // Endurance has no row in the book, so its price is 100 and the game logs the missing
            // price.
            Assert.Contains("text  EndurancePrice: 100", s);
            Assert.Contains("Не хватает цен в облаке! Магазин StatsShop абилка Endurance", Run.Output.ToString());
            Assert.Contains("text  AttackAbilityPrice: 100", Run.Do("click AbilitiesShopTab", "screen"));
        }
        finally { Directory.SetCurrentDirectory(cwd); }
    }

    [Fact]
    public void InMissionsModeAKillFinishesTheTaskPaysAndTheNextTaskIsShownAndKept()
    {
        var prefs = Prefs(("MissionsMode", 1));
        Run.Start(prefs: prefs);
        Assert.Contains("text  Mission: Defeat 1 peaceful animal", Run.Do("screen"));
        // Money 35 = 10 for the deer + 25 for finishing the task.
        var s = Kill("Deer(Clone)");
        Assert.Contains("text  Mission: Get an ally", s);
        Assert.Contains("text  MissionProgress: 0/1", s);
        Assert.Contains("text  Money: 35", s);
        Run.Start(prefs: prefs);
        // The next task is saved and shown again on the next start.
        Assert.Contains("text  Mission: Get an ally", Run.Do("screen"));
    }

    [Fact]
    public void TheLastTaskOfAWinnableMissionWinsItsReward()
    {
        // Task 3 of the adult mission is the boss fight.
        Run.Start(prefs: Prefs(("MissionsMode", 1), ("Mission_AdultMission_currentTask", 3)));
        Assert.Contains("text  Mission: Defeat Boss", Run.Do("screen"));
        var s = Kill("Bear(Clone)");
        Assert.Contains("text  LevelReward: 200", s);
        // 325 = 100 for the bear + 200 level reward + 25 for the task.
        Assert.Contains("text  Money: 325", s);
    }

    [Fact]
    public void GrowingUpSwitchesTheMissionTheChildOneLoopsTheOldOneLeadsOnAndTheLastWrapsOneLevelHarder()
    {
        UnityEngine.Random.InitState(1);
        Run.Start(prefs: Prefs(("MissionsMode", 1)));
        // Two grow clicks switch to the child mission.
        Run.Do("click GrowButton", "click GrowButton");
        var child = MissionManager.Instance.currentMission;
        Assert.Contains("text  Mission: Eat 2 times", Run.Do("screen"));
        // Each Eat call is one meal toward the goal of 2.
        Assert.Contains("text  MissionProgress: 1/2", Eat());
        Assert.Contains("text  Mission: Grow up", Eat());
        Run.Do("click GrowButton");
        // Growing up again sets the child mission back to its first task.
        Assert.Equal(0, child.currentTask);
        Assert.Contains("text  Mission: Defeat 1 peaceful animal", Run.Do("screen"));
        Run.Do("click GrowButton");
        var task = Mission.Instance.tasks[0];
        Assert.Contains("text  Mission: " + task.name, Run.Do("screen"));
        // Does whatever the first task of the current mission asks, then checks that the last
        // mission is now running.
        var s = task.type == TaskType.Eat ? Eat() : Kill(task.type == TaskType.KillPredator ? "Hyena(Clone)" : "Deer(Clone)");
        Assert.Equal("FinalMission", Mission.Instance.name);
        Assert.Contains("text  MissionProgress: 0/1", s);
        Assert.Contains("next 1", Run.Output.ToString());
        // Past the last mission: the first one again, the difficulty saved one up and its goal of 2 scaled to 4.
        s = Eat();
        Assert.Contains("next 2", Run.Output.ToString());
        // The difficulty is read back from the prefs the game saved.
        Assert.Equal(2, PlayerPrefs.GetInt("difficulty"));
        Assert.Contains("text  Mission: Eat 2 times", s);
        Assert.Contains("text  MissionProgress: 0/4", s);
    }

    [Fact]
    public void AGeneratedTaskTakesItsGoalFromTheDifficulty()
    {
        UnityEngine.Random.InitState(1);
        Run.Start(prefs: Prefs(("MissionsMode", 1), ("difficulty", 100)));
        Run.Do("click GrowButton");
        // sqrt(100) = 10 draws a goal of 1 to 9, named in the task; a goal above 1 is then scaled by the difficulty.
        var task = Mission.Instance.tasks[0];
        // The goal is the second word of the task name, e.g. "Eat 3 times" gives 3.
        int goal = int.Parse(task.name.Split(' ')[1]);
        Assert.InRange(goal, 2, 9);
        // With difficulty 100, a goal of 3 becomes 300.
        Assert.Contains("text  MissionProgress: 0/" + goal * 100, Run.Do("screen"));
    }

    [Fact]
    public void ThePlayersAbilitiesFillTheAnalyticsParams()
    {
        // Saved levels 3, 4, 2 and 1 appear below as 0.3, 0.4, 0.2 and 0.1.
        Run.Start(prefs: Prefs(("Ability_Health_skin0_level", 3), ("Ability_Satiety_skin0_level", 4),
            ("Ability_Sleepinness_skin0_level", 2), ("Ability_Endurance_skin0_level", 1)));
        Run.Do("click HowlButton");
        // The howl prints exactly one action line, and that line carries the parameters.
        var line = Run.Output.ToString().Split('\n').Single(l => l.Contains("animal.ability Howl"));
        Assert.Contains("| age=2 skin=1 health=0.3 health_current=1 hunger=0.4 ", line);
        Assert.Contains(" sleep=0.2 ", line);
        Assert.Contains(" endurance=0.1 ", line);
    }

    [Fact]
    public void AngryAnimalModeCountsTheDistanceKillsAndAllies()
    {
        Run.Start(angry: true);
        var wolf = Run.Find<Animal>("Wolf");
        // 1.5 m in front of the start puts the wolf in reach without walking.
        wolf.transform.position = new Vector3(0, 0, 1.5f);
        Assert.Contains("text  Allies: 1", Run.Do("wait 0.1", "click GetAllysButton", "wait 0.1", "screen"));
        Assert.Contains("text  Kills: 1", Kill("Deer(Clone)"));
        var s = Run.Do("stick 0 1", "wait 2", "stick 0 0", "screen");
        // The meter count is the whole-number part of the distance walked along z.
        Assert.Contains("text  Meters: " + (int)Player.Instance.transform.position.z, s);
        Assert.True(Player.Instance.transform.position.z > 5);
    }
}
