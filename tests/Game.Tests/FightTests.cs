/*
 * Plays fights, bot behaviour and the cars through the Run driver. Each test boots a fresh game
 * with Run.Start, often through StartWith, which first writes a temporary prefs file and then
 * reseeds Random. Run.Do feeds typed lines such as click, stick and wait and returns the text they
 * print. Tests read health, money and buttons from that text, the log from Run.Output, or values
 * straight from abilities. B and Hp look up a bot and its Health by object name, so a destroyed
 * bot gives null. WaitLong runs long stretches with coarse frames and then restores the 0.02 s
 * frame.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Fighting, the other animals and the cars, played from the start.</summary>
public class FightTests
{
    /// <summary>
    /// Unity names an instantiated copy with a (Clone) suffix, so spawned animals are looked up as
    /// "Deer(Clone)" while placed objects such as "Wolf" keep their plain name.
    /// </summary>
    static Bot B(string name) => Run.Find<Bot>(name);
    static Health Hp(string name) => B(name).GetAbility<Health>();
    const string Deer = "Deer(Clone)";

    /// <summary>A fresh game whose prefs file already holds these lines ("type key value").</summary>
    static void StartWith(params string[] prefs)
    {
        // A fresh GUID per call keeps each run's prefs file apart. Each line is tab-separated
        // type, key and value, as in type i, key Money, value 1000.
        var path = Path.Combine(Path.GetTempPath(), "game-test-" + System.Guid.NewGuid().ToString("N") + ".prefs");
        File.WriteAllLines(path, prefs);
        Run.Start(prefs: path);
        // The seed is set after Run.Start, so anything the boot draws from Random does not shift
        // what the test then sees.
        Random.InitState(4);
    }

    [Fact]
    public void AttackBitesThePreyInReachAndAKillPaysAndCountsOnce()
    {
        StartWith("i\tMissionsMode\t1");
        // With MissionsMode 1 the screen shows a Mission: line, and the first one is captured here
        // before any kill.
        var mission = Run.Do("screen").Split('\n').First(l => l.StartsWith("text  Mission:"));
        Run.Do("click AttackButton", "wait 0.5");
        // One bite takes 10 of the deer's 100 health.
        Assert.Equal(90, Hp(Deer).Value);
        Hp(Deer).Value = 10; // worn down
        // From 10 health the next 10-damage bite leaves 0, which is the kill that pays
        // killPeacefulAnimal 10.
        Run.Do("click AttackButton", "wait 0.5");
        var screen = Run.Do("screen");
        Assert.Contains("health 0/100", screen.Split('\n').First(l => l.StartsWith("animal Deer")));
        // The money line is saved after the kill so the later bite on the body can be shown to
        // leave it unchanged.
        var money = screen.Split('\n').First(l => l.StartsWith("text  Money:"));
        Assert.Contains("Game reward: killPeacefulAnimal (10)", Run.Output.ToString());
        Assert.DoesNotContain(mission, screen); // the kill task is done
        // Biting the body again: the dead take no damage and pay nothing more.
        Run.Do("click AttackButton", "wait 0.5");
        Assert.Contains(money, Run.Do("screen"));
        // Assert.Single over the log lines proves the reward was logged once across both bites.
        Assert.Single(Run.Output.ToString().Split('\n'), l => l.Contains("killPeacefulAnimal"));
    }

    [Fact]
    public void SuperAttackIsOfferedOnlyWithEnoughEnduranceKillsAndCoolsDown()
    {
        Run.Start(angry: true); // where kills are counted on the screen
        Random.InitState(7);
        var endurance = Player.Instance.GetAbility<Endurance>();
        endurance.Value = 20; // below its cost of 25
        // Below the cost the button is not on screen at all, so the click reports it missing. The
        // 0.02 s wait runs a frame first so the screen follows the new endurance.
        Assert.Contains("no button SuperAttackButton", Run.Do("wait 0.02", "click SuperAttackButton"));
        endurance.Value = endurance.maxValue;
        Run.Do("wait 0.02", "click SuperAttackButton", "wait 0.5");
        // From full health the super attack kills the deer outright.
        Assert.Equal(0, Hp(Deer).Value);
        var screen = Run.Do("screen");
        Assert.Contains("text  Money: 10", screen);
        Assert.Contains("text  Kills: 1", screen);
        // After use the button stays listed but off while it cools down, and a click on it is
        // refused.
        Assert.Contains("SuperAttackButton [button, off]", screen);
        Assert.Contains("SuperAttackButton is not interactable", Run.Do("click SuperAttackButton"));
    }

    [Fact]
    public void PoisonSpendsVenomAndHurtsForItsDurationOnly()
    {
        StartWith();
        Run.Do("click PoisonAttackButton", "wait 2");
        // A fill of 0.85 means 15% of the venom bar was spent on one attack.
        Assert.Contains("image VenomBar fill 0.85", Run.Do("screen"));
        // After 2 s at 5 a second the deer is near 100 - 10 = 90.
        Assert.InRange(Hp(Deer).Value, 89, 91);
        // Twelve seconds pass in all, but the poison lasts 10 at level 0. Damage therefore stops
        // at 50 instead of reaching 40.
        Run.Do("wait 10");
        Assert.InRange(Hp(Deer).Value, 49.5f, 50.5f); // 5 a second for 10 seconds
        Player.Instance.GetAbility<Venom>().Value = 10; // below one attack's cost
        Assert.Contains("no button PoisonAttackButton", Run.Do("wait 0.02", "click PoisonAttackButton"));
    }

    [Fact]
    public void PoisonDurationIsItsLevelsNotGrowingEachTimeTheShopOpens()
    {
        StartWith("i\tMoney\t1000");
        // The 1000 money from prefs buys one level of the poison attack.
        Run.Do("click ShopButton", "click MoreShopTab", "click BuyPoisonAttack");
        // Reopening the shop three times must not add the level bonus again.
        for (int i = 0; i < 3; i++) Run.Do("click CloseShopButton", "click ShopButton", "click MoreShopTab");
        Assert.Equal(12, Player.Instance.GetAbility<PoisonAttack>().poisonDuration); // 10 + 2 for level 1
    }

    [Fact]
    public void AttackOrLongJumpBreaksTheRockInReach()
    {
        StartWith();
        Run.Do("click AttackButton", "wait 0.5"); // the rock is out of reach
        Assert.NotNull(Run.Find<Breakeable>("Rock"));
        // The player walks toward +x, then forward, stops within reach of the rock and bites; the
        // rock's Breakeable goes with it.
        Run.Do("stick 1 0", "wait 0.5", "stick 0 1", "wait 0.6", "stick 0 0", "click AttackButton", "wait 0.5");
        Assert.Null(Run.Find<Breakeable>("Rock"));
        // Second route from a fresh game: a long jump that ends at the rock also breaks it.
        StartWith();
        Run.Do("stick 1 0", "wait 0.5", "stick 0 0", "click LongJumpButton", "wait 1");
        Assert.Null(Run.Find<Breakeable>("Rock"));
    }

    [Fact]
    public void HurtPeacefulAnimalFleesToPointsOfItsArea()
    {
        StartWith();
        var pathFind = B(Deer).GetAbility<PathFindAbility>();
        // Within 0.3 s of one bite, the hurt deer's path target is one of the target points of
        // area 0.
        Run.Do("click AttackButton", "wait 0.3");
        Assert.Contains(pathFind.target, BotManager.Instance.botAreas[0].targetPoints);
        Run.Do("wait 3");
        Assert.True(Vector3.Distance(B(Deer).transform.position, new Vector3(0, 0, 2)) > 1);
    }

    [Fact]
    public void BotGivenATargetWalksItsPathThereAndSaysSo()
    {
        StartWith();
        var deer = B(Deer);
        deer.GetAbility<PeacefulAbility>().AddDeactivator(deer); // no wandering of its own
        var pathFind = deer.GetAbility<PathFindAbility>();
        int reached = 0;
        // The counter shows whether onTargetReached fires once or again on each frame spent at the
        // goal.
        pathFind.onTargetReached += () => reached++;
        var goal = BotManager.Instance.botAreas[0].targetPoints[0]; // (5, 0, 2)
        pathFind.SetTarget(deer, goal);
        Run.Do("wait 1");
        // After 1 s the path has been computed, and its last point matches the goal when compared
        // on XZ.
        Assert.Equal(goal.position.XZ(), pathFind.path.vectorPath.Last().XZ());
        Run.Do("wait 6");
        Assert.Equal(1, reached);
        Assert.True(Vector3.Distance(deer.transform.position, goal.position) < 0.5f);
        // Tags open and close by name; an unknown one is refused.
        var seeker = pathFind.GetComponent<Pathfinding.Seeker>();
        pathFind.SetTagAvailability("water", false);
        // The water tag is mask bit 2: closing it clears that bit and opening it sets the bit
        // again.
        Assert.Equal(0, seeker.traversableTags & 2);
        pathFind.SetTagAvailability("water", true);
        Assert.Equal(2, seeker.traversableTags & 2);
        pathFind.SetTagAvailability("lava", false);
        Assert.Contains("lava", Run.Output.ToString());
        // An unknown tag name is logged and the mask stays -1, with every tag open.
        Assert.Equal(-1, seeker.traversableTags);
    }

    [Fact]
    public void AggressiveBotChasesBitesAndGivesUpWhenThePlayerRunsFar()
    {
        StartWith();
        int bites = 0;
        // Only bites from the hyena's AttackAbility are counted, found by the AttackAbility's
        // parent being the hyena clone.
        Player.Instance.GetAbility<Health>().Damaged += (s, h, m) => { if (s is AttackAbility a && a.transform.parent.name == "Hyena(Clone)") bites++; };
        // Walking toward +x and then forward for 3 s brings the player to the hyena, which must
        // have chased and bitten by the end of the 8 s.
        Run.Do("stick 1 0", "wait 0.2", "stick 0 1", "wait 3", "stick 0 0", "wait 8");
        var hyena = B("Hyena(Clone)").GetAbility<AgressiveAbility>();
        Assert.True(hyena.activated);
        Assert.True(bites > 0);
        // Running away for 12 s and then standing for 2.5 s must be enough for it to give up the
        // chase.
        Run.Do("stick 1 0", "wait 2", "stick 0 1", "wait 10", "stick 0 0", "wait 2.5");
        Assert.False(hyena.activated);
    }

    [Fact]
    public void NeutralBotHitByThePlayerInItsReachTurnsOnHim()
    {
        StartWith();
        var boar = B("Boar(Clone)").transform;
        Player.Instance.transform.position = boar.position + boar.forward * 1.2f; // face to face
        Player.Instance.transform.rotation = Quaternion.LookRotation(-boar.forward);
        int bites = 0;
        Player.Instance.GetAbility<Health>().Damaged += (s, h, m) => { if (s is AttackAbility a && a.transform.parent.name == "Boar(Clone)") bites++; };
        // Unhurt it leaves him alone; one bite with him already in its reach turns it on him.
        Run.Do("wait 1");
        // While unhurt, the boar stays neutral even with the player in its reach.
        Assert.Equal(0, bites);
        Run.Do("click AttackButton", "wait 8");
        // The player's bite took 10 of its 100, and over the 8 s it bit back.
        Assert.Equal(90, Hp("Boar(Clone)").Value);
        Assert.True(bites > 0 && Player.Instance.GetAbility<Health>().Value < 100);
    }

    [Fact]
    public void BossAwayFromItsSpawnWalksBack()
    {
        StartWith();
        var bear = B("Bear(Clone)");
        bear.transform.position = new Vector3(40, 0, 40); // strayed 40 m from its spawn (0, 0, 40)
        Run.Do("wait 2.5");
        // Within 2.5 s the bear has noticed how far it is and targets its BossStartPos.
        Assert.Equal("BossStartPos", bear.GetAbility<PathFindAbility>().target.name);
        Run.Do("wait 4");
        // Four seconds later it has walked back toward its spawn at x 0.
        Assert.True(bear.transform.position.x < 35);
    }

    [Fact]
    public void PreyKilledByThePlayerBecomesFoodHeCanEat()
    {
        StartWith();
        // A super attack kills the deer at once, and a prey killed by the player gains a Food
        // component.
        Run.Do("click SuperAttackButton", "wait 0.5");
        Assert.NotNull(B(Deer).GetComponent<Food>());
        // Eating for 8 s removes the whole body and logs the eatSpecialFood reward.
        Run.Do("click EatButton", "wait 8");
        Assert.Null(B(Deer));
        Assert.Contains("Game reward: eatSpecialFood", Run.Output.ToString());
    }

    static void WaitLong(float seconds)
    {
        EngineHost.FrameTime = 0.5f; // coarse frames: nothing moves meanwhile
        // The finally restores the 0.02 s frame even if a wait throws, so later frames stay fine.
        try { Run.Do("wait " + seconds); } finally { EngineHost.FrameTime = 0.02f; }
    }

    [Fact]
    public void CarRunsDownAnAnimalHeadOnStopsAndGoesAMinuteLater()
    {
        StartWith();
        var car = B("Car0");
        B(Deer).transform.position = new Vector3(-40, 0, -60); // grazing on the road ahead of the car
        // Passing the car as deactivator stops the deer's own wandering, so it stays on the road.
        B(Deer).GetAbility<PeacefulAbility>().AddDeactivator(car);
        Run.Do("wait 4");
        // The hit takes 50 of the deer's 100, and the car's CarMove is switched off, so it stands
        // still.
        Assert.Equal(50, Hp(Deer).Value);
        Assert.False(car.GetAbility<CarMove>().enabled);
        // After about a minute of coarse frames the car has left and is gone.
        WaitLong(60);
        Assert.Null(B("Car0"));
        // A destroyed car explodes and is gone once the explosion is over.
        B("Car1").GetAbility<Health>().ApplyDamage(Player.Instance.GetAbility<SuperAttackAbility>(), "super attack", 100, true);
        Assert.Contains("Explosion at", Run.Do("wait 0.1", "show Car1"));
        Run.Do("wait 5");
        Assert.Null(B("Car1"));
    }

    [Fact]
    public void CarWaitsAtAPointWhileTheNextOneIsTaken()
    {
        StartWith();
        var car = B("Car0").transform;
        var next = Run.Find<WayPoint>("WayPoint2");
        // Marking WayPoint2 as held by Car1 makes Car0 wait at the point before it.
        next.currentCar = B("Car1").gameObject;
        Run.Do("wait 12");
        var at = car.position; // stopped just past WayPoint1 (0, 0, -60)
        Assert.InRange(at.x, 0, 4);
        Run.Do("wait 1");
        // It is still within 1 cm a second later, so the car has stopped rather than crawling.
        Assert.True(Vector3.Distance(at, car.position) < 0.01f);
        next.currentCar = null;
        Run.Do("wait 3");
        // Once the point is freed, the car drives on past x 5.
        Assert.True(car.position.x > 5);
    }

    [Fact]
    public void BotsGetMapMarksThatGoWithThem()
    {
        StartWith();
        var marks = GameManager.Instance.mapMarksContainer;
        var wolf = B("Wolf");
        // The wolf's and bear's marks are parented under the GameManager's map mark container.
        Assert.Equal(marks, wolf.mapMark.transform.parent);
        Assert.Equal(marks, B("Bear(Clone)").mapMark.transform.parent);
        Assert.Null(B(Deer).mapMark); // a plain bot has none
        var mark = wolf.mapMark;
        wolf.GetAbility<Health>().ApplyDamage(Player.Instance.GetAbility<AttackAbility>(), "bitten", 1000, true);
        // Within 121 s of coarse frames after the wolf dies, its mark is gone too.
        WaitLong(121);
        Assert.True(mark == null);
    }
}
