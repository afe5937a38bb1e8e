/*
 * Tests of allies, pack spawning, children, growing up and skins. They move the player with GoTo,
 * which turns toward a target and walks there in stick commands, and gain allies with Recruit,
 * which retries the group button from close range. Starting state is written into a prefs file
 * with Prefs, and saved values are read back with Pref. Many tests call Run.Start a second time
 * with the same prefs path to check what the next start loads. UnityEngine.Random.InitState runs
 * before Run.Start where spawn positions matter.
 */
using System;
using System.Globalization;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The pack, the young and the player's looks, played through the typed lines.</summary>
public class PackTests
{
    /// <summary>
    /// Up to two decimals with an invariant point, so the built "wait" lines always parse; e.g.
    /// 0.3333 gives "0.33".
    /// </summary>
    static string F(float v) => v.ToString("0.##", CultureInfo.InvariantCulture);

    /// <summary>
    /// Writes one tab-separated line per key, with the type column "i", to a fresh temp file, which
    /// is the layout Pref reads back.
    /// </summary>
    static string Prefs(params (string key, int value)[] values)
    {
        var path = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N") + ".prefs");
        File.WriteAllLines(path, values.Select(v => "i\t" + v.key + "\t" + v.value));
        return path;
    }

    /// <summary>Turns the player toward a spot with the stick and walks until within stop metres.</summary>
    static void GoTo(Func<Vector3> at, float stop = 1.5f)
    {
        // At most ten rounds of turn-then-walk; if the target keeps moving the player can end up
        // short of it.
        for (int i = 0; i < 10; i++)
        {
            var p = Player.Instance.transform;
            // Only the horizontal offset counts toward the distance and the bearing.
            var d = at() - p.position; d.y = 0;
            if (d.magnitude < stop) return;
            // Atan2(x, z) gives the target's yaw in degrees with 0 along +z; adding 540, taking %
            // 360 and subtracting 180 wraps the difference into −180..180. For a target at 10° and
            // a current yaw of 350°: 10 − 350 + 540 = 200, % 360 = 200, − 180 = 20, a 20° turn to
            // the right.
            var turn = ((float)(Math.Atan2(d.x, d.z) * 180 / Math.PI) - p.eulerAngles.y + 540) % 360 - 180;
            // Turns smaller than 3° are skipped; the turn time assumes about 90° per second.
            if (Mathf.Abs(turn) > 3) Run.Do("stick " + Math.Sign(turn) + " 0", "wait " + F(Mathf.Abs(turn) / 90), "stick 0 0");
            // Walking time is (distance − stop + 0.3) / 4, capped at 1 s; 5.5 m with stop 1.5
            // gives 1.075, so 1 s.
            Run.Do("stick 0 1", "wait " + F(Mathf.Min(1, (d.magnitude - stop + 0.3f) / 4)), "stick 0 0");
        }
    }

    /// <summary>
    /// Exact name match; returns null if no animal has that name.
    /// </summary>
    static Animal Find(string name) => Run.Find<Animal>(name);

    /// <summary>Walks up to the animal and clicks the group button until it answers.</summary>
    static string Recruit(string name)
    {
        // Up to six tries: walk to where the animal is now, then click; a reply starting "no
        // button" means the button was not offered there.
        for (int i = 0; i < 6; i++)
        {
            GoTo(() => Find(name).transform.position);
            var s = Run.Do("click GetAllysButton", "wait 0.3");
            if (!s.StartsWith("no button")) return Run.Do("screen");
        }
        // Giving up returns an empty string, so the callers' Contains checks then fail.
        return "";
    }

    /// <summary>
    /// Takes the last line for the key, so a value written later wins; returns null when the key
    /// never appears.
    /// </summary>
    static string Pref(string prefs, string key) => File.ReadAllLines(prefs).Select(l => l.Split('\t')).LastOrDefault(p => p[1] == key)?[2];

    /// <summary>
    /// Starts with the given prefs (a new file when null), recruits the scene's Wolf and walks to
    /// the home spot at (−10, 0, 0).
    /// </summary>
    static string Home(string prefs = null)
    {
        prefs = Run.Start(prefs: prefs);
        Recruit("Wolf");
        GoTo(() => new Vector3(-10, 0, 0), 1);
        return prefs;
    }

    [Fact]
    public void ARecruitedWolfFollowsCountsForTheTaskAndLoadsNextStartPastTheLimitOthersAreRefused()
    {
        UnityEngine.Random.InitState(4);
        // Task 1 of the adult mission is "Get an ally".
        var prefs = Prefs(("MissionsMode", 1), ("Mission_AdultMission_currentTask", 1));
        Run.Start(prefs: prefs);
        Assert.Contains("Mission: Get an ally", Run.Do("screen"));
        var s = Recruit("Wolf");
        Assert.Contains("Info: You've got a new animal in your group!", s);
        Assert.True(Find("Wolf").GetAbility<AllyAbility>().isAlly);
        Assert.Contains("Mission: Make a child", s);
        // The new ally is saved right away: one ally, named Wolf.
        Assert.Equal(("1", "Wolf"), (Pref(prefs, "alliesCount"), Pref(prefs, "ally_0_name")));

        // The saved Wolf loads as a clone near the player, so recruiting the scene's Wolf goes
        // past the limit.
        Run.Start(prefs: prefs);
        var loaded = Find("Wolf(Clone)");
        Assert.Equal(Animal.Side.Ally, loaded.side);
        Assert.InRange(Vector3.Distance(loaded.transform.position, Player.Instance.transform.position), 3, 7);
        s = Recruit("Wolf");
        Assert.Contains("Info: Upgrade your group ability in shop to get more animals!", s);
        Assert.False(Find("Wolf").GetAbility<AllyAbility>().isAlly);
    }

    [Fact]
    public void AnAllyFightsAnAggressorNearItsLeaderAndIsPutBackNearTheLeaderWhenLeftBehind()
    {
        UnityEngine.Random.InitState(4);
        Run.Start();
        Recruit("Wolf");
        var wolf = Find("Wolf");
        var hits = 0;
        // Counts only the hyena's hits from the wolf.
        Find("Hyena(Clone)").GetAbility<Health>().Damaged += (src, h, m) => { if (m == "attacked by Wolf") hits++; };
        var bites = new List<string>();
        Player.Instance.GetAbility<Health>().Damaged += (src, h, m) => bites.Add(m);
        wolf.GetAbility<Health>().Damaged += (src, h, m) => bites.Add("wolf " + m);
        // Stops 4 m from the hyena so the fight starts close to the player.
        GoTo(() => Find("Hyena(Clone)").transform.position, 4);
        // Waits up to ten seconds, stopping early once two hits have landed.
        for (int i = 0; i < 10 && hits < 2; i++) Run.Do("wait 1");
        Assert.True(hits > 1);
        // The ally never bites its leader; the hyena bites the player (and the ally, when it is in reach).
        Assert.DoesNotContain("attacked by Wolf", bites);
        Assert.Contains("attacked by Hyena(Clone)", bites);
        Assert.Contains("wolf attacked by Hyena(Clone)", bites);

        var start = Player.Instance.transform.position;
        // Turns toward yaw 270 (toward −x), wrapped the same way as in GoTo.
        var turn = (270 - Player.Instance.transform.eulerAngles.y + 540) % 360 - 180;
        Run.Do("stick " + Math.Sign(turn) + " 0", "wait " + F(Mathf.Abs(turn) / 90), "stick 0 1");
        var gap = 0f;
        // Eight seconds of walking, sampling the largest wolf-to-player gap every half second.
        for (int i = 0; i < 16; i++) { Run.Do("wait 0.5"); gap = Mathf.Max(gap, Vector3.Distance(wolf.transform.position, Player.Instance.transform.position)); }
        Run.Do("stick 0 0");
        // The player got more than 25 m away while the wolf never trailed more than 11.5 m behind.
        Assert.True(Vector3.Distance(start, Player.Instance.transform.position) > 25);
        Assert.InRange(gap, 0, 11.5f);
    }

    [Fact]
    public void InAngryModeAFullBarPlacesASpawnerThatHatchesAnAllyWithTheBoughtLevels()
    {
        // 1000 coins pay for the two ally upgrades bought below.
        Run.Start(angry: true, prefs: Prefs(("Money", 1000)));
        // At the start the spawn bar is not full, so its button is missing.
        Assert.Contains("no button SpawnAlliesButton on the screen", Run.Do("click SpawnAlliesButton"));
        // After buying both upgrades, 10.5 s fill the spawn bar.
        Run.Do("click ShopButton", "click MoreShopTab", "click BuyAllyHealthAbility", "click BuyAllyAttackAbility", "click CloseShopButton", "wait 10.5");
        Assert.Contains("SpawnAlliesBar fill 1.00", Run.Do("screen"));
        Run.Do("click SpawnAlliesButton", "wait 3");
        // Right after the spawn click the bar has started over, and the printed fill begins "0.".
        Assert.Contains("SpawnAlliesBar fill 0.", Run.Do("screen"));
        // Three more seconds let the spawner hatch the ally.
        var s = Run.Do("wait 3", "screen");
        Assert.Contains("animal Wolf(Clone) (Ally)", s);
        Assert.Contains("text  Allies: 1", s);
        var ally = Find("Wolf(Clone)");
        // The bought levels show up in the hatched ally as 120 maximum health and 6 damage.
        Assert.Equal((120f, 6f), (ally.GetAbility<Health>().maxValue, ally.GetAbility<AttackAbility>().damage));
        Assert.Equal(1, Player.Instance.GetAbility<SizeOfPackAbility>().spawned);
    }

    [Fact]
    public void AFullPackSpawnsNoMoreAllies()
    {
        Run.Start(angry: true);
        var pack = Player.Instance.GetAbility<SizeOfPackAbility>();
        // Runs MaxAllies + 1 fill-and-click rounds, one more than the pack can hold; a click with
        // no button only prints a reply.
        for (int i = 0; i <= pack.MaxAllies; i++) Run.Do("wait 10.5", "click SpawnAlliesButton");
        Assert.Contains("no button SpawnAlliesButton", Run.Do("wait 12", "click SpawnAlliesButton"));
        // Exactly MaxAllies wolves exist, so the extra round spawned none.
        Assert.Equal(pack.MaxAllies, UnityEngine.Object.FindObjectsOfType<Animal>().Count(a => a.name == "Wolf(Clone)"));
    }

    [Fact]
    public void ADeadSpawnedAllyFreesExactlyOnePlaceInThePack()
    {
        Run.Start(angry: true);
        Run.Do("wait 10.5", "click SpawnAlliesButton", "wait 6");
        var pack = Player.Instance.GetAbility<SizeOfPackAbility>();
        Assert.Equal(1, pack.spawned);
        // A single 1000-damage hit kills the spawned ally at once.
        Find("Wolf(Clone)").GetAbility<Health>().ApplyDamage(null, "attacked", 1000, true);
        Run.Do("wait 0.5");
        // The count drops by exactly one, back to zero.
        Assert.Equal(0, pack.spawned);
    }

    [Fact]
    public void AtHomeWithAnAllyTheRitualFadesAndACubIsBornPaidCountedAndSaved()
    {
        UnityEngine.Random.InitState(1);
        // Task 2 of the adult mission is "Make a child".
        var prefs = Prefs(("MissionsMode", 1), ("Mission_AdultMission_currentTask", 2));
        Run.Start(prefs: prefs);
        GoTo(() => new Vector3(-10, 0, 0), 1);
        // At home but without an ally, the ritual is not offered.
        Assert.Contains("no button MakeChildButton", Run.Do("wait 0.3", "click MakeChildButton"));
        // Starts again with the same prefs, now recruiting the Wolf before walking home.
        Home(prefs);
        Run.Do("click MakeChildButton", "wait 3.5");
        // 3.5 s into the ritual the screen is more than half faded.
        Assert.True(UIController.Instance.fadeImage.color.a > 0.5f);
        var s = Run.Do("wait 4", "screen");
        Assert.Contains("animal WolfCub(Clone) (Ally)", s);
        // The Wolf that made the child is gone from the world.
        Assert.DoesNotContain("animal Wolf (", s);
        Assert.Contains("Mission: Defeat Boss", s);
        Assert.Contains("Game reward: makeChild (50)", Run.Output.ToString());
        Assert.Single(Player.Instance.GetAbility<ParentAbility>().childs);
        // The save now holds one child and no allies.
        Assert.Equal(("1", "0"), (Pref(prefs, "childsCount"), Pref(prefs, "alliesCount")));
    }

    [Fact]
    public void AnAllyThatCannotBreedStaysInTheSavedGroupAfterTheRitual()
    {
        // Two saved allies; the first cannot breed and the second can.
        var prefs = Prefs(("alliesCount", 2), ("ally_0_canMakeChild", 0), ("ally_1_canMakeChild", 1));
        // The names are string entries, written with the type column "s".
        File.AppendAllLines(prefs, new[] { "s\tally_0_name\tWolf", "s\tally_1_name\tWolf" });
        Run.Start(prefs: prefs);
        GoTo(() => new Vector3(-10, 0, 0), 1);
        Run.Do("click MakeChildButton", "wait 7.5");
        // One ally is left, saved at index 0 with the first ally's canMakeChild of 0.
        Assert.Equal(("1", "0"), (Pref(prefs, "alliesCount"), Pref(prefs, "ally_0_canMakeChild")));
        Run.Start(prefs: prefs);
        // The next start brings back only that one ally.
        Assert.Single(UnityEngine.Object.FindObjectsOfType<Animal>(), a => a.name == "Wolf(Clone)");
    }

    [Fact]
    public void FedThreeTimesTheCubGrowsUpIsSavedAndJoinsTheGroupOnTheNextStart()
    {
        UnityEngine.Random.InitState(1);
        var prefs = Home();
        // Seven and a half seconds cover the whole ritual.
        Run.Do("click MakeChildButton", "wait 7.5");
        var cub = Find("WolfCub(Clone)");
        var satiety = cub.GetAbility<Satiety>();
        GoTo(() => cub.transform.position);
        // With an empty mouth there is nothing to feed the cub.
        Assert.Contains("no button FeedChildButton", Run.Do("click FeedChildButton"));
        for (int k = 0; k < 3; k++)
        {
            // Only food still active in the scene counts; food already eaten is skipped.
            GoTo(() => UnityEngine.Object.FindObjectsOfType<Food>().Where(f => f.gameObject.activeInHierarchy)
                .OrderBy(f => Vector3.Distance(f.transform.position, Player.Instance.transform.position)).First().transform.position, 1.2f);
            Run.Do("wait 0.5", "click GrabButton");
            // The meat is carried to the cub from out of its reach.
            GoTo(() => cub.transform.position + Vector3.right * 6, 1);
            GoTo(() => cub.transform.position);
            var before = satiety.Value;
            // A feeding that works prints nothing.
            Assert.Equal("", Run.Do("wait 0.3", "click FeedChildButton"));
            Assert.True(satiety.Value > before);
            // The mouth is empty now: no second feeding counts.
            Assert.Contains("no button FeedChildButton", Run.Do("wait 0.1", "click FeedChildButton"));
        }
        // After three feedings the cub has moved to age 1 at full scale.
        Assert.Equal((1, 1f), (cub.GetAbility<AgeAbility>().selected, cub.transform.localScale.x));
        // The grown cub leaves the saved children and is counted as grown.
        Assert.Equal(("0", "1"), (Pref(prefs, "childsCount"), Pref(prefs, "grownChildsCount")));

        Run.Start(prefs: prefs);
        var grown = Find("WolfCub(Clone)").transform.position;
        // On the next start it is placed within 2 m of (−10, 2) on the ground plane.
        Assert.InRange(Vector3.Distance(new Vector3(grown.x, 0, grown.z), new Vector3(-10, 0, 2)), 0, 2);
        // It comes back grown, can be recruited then, and the start after that brings it once (as an ally).
        Assert.Equal((1, 1f), (Find("WolfCub(Clone)").GetAbility<AgeAbility>().selected, Find("WolfCub(Clone)").transform.localScale.x));
        Assert.Contains("You've got a new animal in your group!", Recruit("WolfCub(Clone)"));
        Run.Start(prefs: prefs);
        // It appears once, not both as a grown child and as an ally.
        Assert.Single(UnityEngine.Object.FindObjectsOfType<Animal>(), a => a.name == "WolfCub(Clone)");
    }

    [Fact]
    public void SavedYoungChildrenLoadNearTheParentAsAllies()
    {
        // Only the count is saved; two cubs load for it.
        Run.Start(prefs: Prefs(("childsCount", 2)));
        var cubs = UnityEngine.Object.FindObjectsOfType<Animal>().Where(a => a.name == "WolfCub(Clone)").ToList();
        Assert.Equal(2, cubs.Count);
        Assert.All(cubs, c => Assert.Equal(Animal.Side.Ally, c.side));
        Assert.All(cubs, c => Assert.InRange(Vector3.Distance(c.transform.position, Player.Instance.transform.position), 0, 3));
        // They follow the parent.
        Run.Do("stick 0 1", "wait 4", "stick 0 0", "wait 6");
        Assert.All(cubs, c => Assert.InRange(Vector3.Distance(c.transform.position, Player.Instance.transform.position), 0, 3));
    }

    [Fact]
    public void WhenTheLastChildStarvesThePlayerIsTold()
    {
        var prefs = Home();
        Run.Do("click MakeChildButton", "wait 7.5");
        var cub = Find("WolfCub(Clone)");
        // Zero satiety makes the cub take starving damage, and 0.5 health kills it within the 2.5
        // s wait.
        cub.GetAbility<Satiety>().Value = 0;
        cub.GetAbility<Health>().Value = 0.5f;
        Assert.Contains("Info: All your kids starved!", Run.Do("wait 2.5", "screen"));
        // The starved child is removed from the save.
        Assert.Equal("0", Pref(prefs, "childsCount"));
    }

    [Fact]
    public void GrowingAppliesEachAgeSummonsTheBoughtGhostForTheChildAndMovesTheMissions()
    {
        UnityEngine.Random.InitState(2);
        // Task 1 of the child mission and the ghost booster bought for skin 0.
        Run.Start(prefs: Prefs(("MissionsMode", 1), ("Mission_ChildMission_currentTask", 1), ("Ability_SummonGhostAbility_skin0_bought", 1)));
        var p = Player.Instance;
        // Each grow click moves to the next age: first scale 1.2 with a 1.5 damage multiplier.
        Run.Do("click GrowButton", "wait 0.2");
        Assert.Equal((1.2f, 1.5f), (p.transform.localScale.x, p.GetAbility<AttackAbility>().damageMultiplier));
        // The next age has scale 0.5, disables making children, changes the mission and summons
        // the ghost ally.
        var s = Run.Do("click GrowButton", "wait 0.5", "screen");
        Assert.Equal(0.5f, p.transform.localScale.x);
        Assert.False(p.GetAbility<MakeChildAbility>().deactivators.Count == 0);
        Assert.Contains("Mission: Grow up", s);
        Assert.Contains("(Clone) (Ally)", s);
        // The third click brings scale 1; the ghost is gone and the mission completes a task.
        s = Run.Do("click GrowButton", "wait 0.5", "screen");
        Assert.Equal(1f, p.transform.localScale.x);
        Assert.DoesNotContain("(Clone) (Ally)", s);
        Assert.Contains("Mission: Defeat 1 peaceful animal", s);
        Assert.Contains("Game reward: completeTask", Run.Output.ToString());
    }

    [Fact]
    public void ChosenSkinsDressThePlayerAndNextStartTheMannequinBotsWearARandomModelAndAStaleIndexWraps()
    {
        var prefs = Run.Start();
        var wolf = Find("Wolf");
        var model = wolf.GetAbility<CustomizeModelAbility>();
        // Exactly one skin model is switched on, and it is the selected one.
        Assert.Equal(new[] { model.selected }, model.skins.Select((k, i) => (k, i)).Where(x => x.k.animators[0].gameObject.activeSelf).Select(x => x.i));
        Assert.Equal(model.skins[model.selected].animators, wolf.animators);

        // GrowButton is clicked after leaving the shop so an action line is printed with the new
        // skin.
        Run.Do("click ShopButton", "wait 0.1", "click SkinsTab", "wait 0.1", "click SkinButton1", "wait 0.1", "click CloseShopButton", "click GrowButton");
        var customize = Player.Instance.GetAbility<CustomizeMaterialAbility>();
        Assert.Equal(customize.skins[1].materials, customize.renderers[0].sharedMaterials);
        // Index 1 is reported as skin=2.
        Assert.Contains("skin=2", Run.Output.ToString().Split('\n').Last(l => l.Contains("animal.action 12")));

        UnityEngine.Random.InitState(3);
        Run.Start(prefs: prefs);
        // The shop mannequin's customize component, read after a seeded start with the same prefs.
        var man = (CustomizeMaterialAbility)Run.Find<Mannequin>("Mannequin").mainCustomize;
        Assert.Equal(0, man.selected);
        Run.Do("click ShopButton", "wait 0.1", "click SkinsTab", "wait 0.1");
        // Opening the skins tab dresses the mannequin in skin 1's materials while its selected
        // index is still 0.
        Assert.Equal(man.skins[1].materials, man.renderers[0].sharedMaterials);

        // A saved skin index of 7 loads as selection 0 with skin 0's materials.
        Run.Start(prefs: Prefs(("SelectedSkin", 7)));
        customize = Player.Instance.GetAbility<CustomizeMaterialAbility>();
        Assert.Equal((0, customize.skins[0].materials), (customize.selected, customize.renderers[0].sharedMaterials));
    }
}
