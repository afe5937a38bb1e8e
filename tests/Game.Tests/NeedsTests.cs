/*
 * Tests of the player's needs and actions that drive a live game the way a player would. Each test
 * calls Run.Start for a fresh game, sets stat values directly through P<T>, then feeds typed lines
 * to Run.Do: button clicks, stick moves and waits in game seconds. It then checks stat values, the
 * text returned by the "screen" line and what the game printed to Run.Output. P<T> and the other
 * helpers read the current Player.Instance and scene, so they only work after Run.Start. A second
 * Run.Start in the same test replaces both the game and Run.Output.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityStandardAssets.ImageEffects;
using Xunit;

/// <summary>The player's needs and actions, played through the typed commands.</summary>
public class NeedsTests
{
    /// <summary>
    /// Looks the ability up on whichever player the latest Run.Start created, so values written
    /// through it act on the running game.
    /// </summary>
    static T P<T>() where T : Ability => Player.Instance.GetAbility<T>();
    /// <summary>
    /// Picks the Food nearest the player by straight-line distance; First throws if the scene has
    /// no Food at all.
    /// </summary>
    static Food Meat() => Object.FindObjectsOfType<Food>().OrderBy(f => Vector3.Distance(f.transform.position, Player.Instance.transform.position)).First();
    /// <summary>
    /// Counts the live copies of the blood effect, so the number drops again as splashes end.
    /// </summary>
    static int Bloods() => Object.FindObjectsOfType<ParticleSystem>().Count(p => p.name == "Blood(Clone)");
    /// <summary>
    /// Passes true so inactive cameras are searched too, because heat vision switches this camera
    /// off and on.
    /// </summary>
    static GameObject Vision() => Camera.main.GetComponentsInChildren<Camera>(true).First(c => c.name == "Vision camera").gameObject;
    /// <summary>
    /// Formats the stat's fraction of its maximum the way the screen prints bar fills, e.g. 45 of
    /// 100 gives "0.45"; the invariant culture keeps the decimal point whatever the machine's
    /// locale.
    /// </summary>
    static string Fill(StatAbility s) => (s.Value / s.maxValue).ToString("0.00", System.Globalization.CultureInfo.InvariantCulture);
    /// <summary>
    /// A fixed route from the start spot: turn for 1 s, walk forward for 6 s, then release the
    /// stick and let the player settle, ending in water.
    /// </summary>
    static readonly string[] ToWater = { "stick 1 0", "wait 1", "stick 0 1", "wait 6", "stick 0 0", "wait 0.5" };
    /// <summary>
    /// The route from the start spot to home: turn the other way for 1 s, then walk for 1.5 s.
    /// </summary>
    static readonly string[] ToHome = { "stick -1 0", "wait 1", "stick 0 1", "wait 1.5", "stick 0 0", "wait 0.5" };

    [Fact]
    public void EatingFoodRaisesHealthAndSatietyPaysAndTheFoodIsGone()
    {
        Run.Start();
        // Both stats start at half so the +40 and +20 gains can be measured without reaching the
        // cap.
        P<Satiety>().Value = 50; P<Health>().Value = 50;
        var meat = Meat();
        Run.Do("click EatButton", "wait 1.5");
        // The substring matches any fill text beginning "0.4", so eating is a little under halfway
        // 1.5 s in; the next 2.5 s wait finishes it.
        Assert.Contains("ProgressFill fill 0.4", Run.Do("screen"));
        Run.Do("wait 2.5");
        // Uses == rather than Assert.Null because Unity's overloaded equality reports a destroyed
        // object as null while the C# reference is still set.
        Assert.True(meat == null);
        Assert.InRange(P<Satiety>().Value, 85, 90);  // +40
        Assert.InRange(P<Health>().Value, 69, 76);   // +20, and regeneration while fed
        Assert.Contains("Game reward: eatFood (1)", Run.Output.ToString());
        // The eatFood reward of 1 is the only money earned so far.
        Assert.Contains("Money: 1", Run.Do("screen"));
        // With the food gone the eat button is no longer on screen.
        Assert.Contains("no button EatButton", Run.Do("click EatButton"));
    }

    [Fact]
    public void SpecialFoodPaysMoreAndAngryModePaysNothing()
    {
        Run.Start();
        // Marks the food nearest the player, which is the one the eat button acts on, before it is
        // eaten.
        Meat().isSpecial = true;
        Run.Do("click EatButton", "wait 4");
        Assert.Contains("Game reward: eatSpecialFood (5)", Run.Output.ToString());
        // Run.Start replaces Run.Output, so the DoesNotContain below only sees what the angry-mode
        // game printed.
        Run.Start(angry: true);
        Run.Do("click EatButton", "wait 4");
        Assert.Contains("animal.action 8", Run.Output.ToString());
        Assert.DoesNotContain("Game reward", Run.Output.ToString());
    }

    [Fact]
    public void InWaterTheDrinkButtonAddsTwenty()
    {
        Run.Start();
        // On land at the start the drink button does not show.
        Assert.Contains("no button DrinkButton", Run.Do("click DrinkButton"));
        Run.Do(ToWater);
        // Set after arriving so the thirst drain during the walk does not affect the check.
        P<WaterStat>().Value = 50;
        Run.Do("click DrinkButton", "wait 0.5");
        // 50 + 20 = 70; the lower bound leaves room for the drain during the half-second wait.
        Assert.InRange(P<WaterStat>().Value, 69, 70);
        Assert.Contains("WaterStatBar fill " + Fill(P<WaterStat>()), Run.Do("screen"));
    }

    [Fact]
    public void RestAtHomeFadesStopsTimeThenFillsHealthAndSleepiness()
    {
        Run.Start();
        // Away from home the sleep button does not show.
        Assert.Contains("no button SleepButton", Run.Do("click SleepButton"));
        Run.Do(ToHome);
        P<Health>().Value = 40; P<Sleepinness>().Value = 30;
        // Two seconds after the click the fade is complete and time is stopped.
        Run.Do("click SleepButton", "wait 2");
        Assert.Equal(0, Time.timeScale);
        Assert.Equal(1, UIController.Instance.fadeImage.color.a, 2);
        // With timeScale at 0 Unity's Time.time stops advancing, so the value must be the same 3 s
        // later.
        float t = Time.time;
        Assert.False(P<MoveAbility>().active);
        Run.Do("wait 3");
        Assert.Equal(t, Time.time);
        // By about 8 s after the click the rest is over: time runs again and both stats are full.
        Run.Do("wait 3");
        Assert.Equal(1, Time.timeScale);
        Assert.Equal(100, P<Health>().Value, 0);
        Assert.InRange(P<Sleepinness>().Value, 99, 100);
        Assert.True(P<MoveAbility>().active);
        // Woken, each hurt splashes blood once, as before the sleep.
        int hits = 0;
        // Subscribed only after waking, so hits during the sleep are not counted.
        P<Health>().Damaged += (s, h, m) => hits++;
        // Zero satiety makes starving damage land every tick.
        P<Satiety>().Value = 0;
        Run.Do("wait 1");
        Assert.True(hits > 0);
        // Blood lasts five seconds, so after one second every splash is still alive and one splash
        // per hit gives equal counts.
        Assert.Equal(hits, Bloods());
    }

    [Fact]
    public void RunDownSleepinessForcesSleepThatRestoresHalf()
    {
        Run.Start();
        // 0.4 drains to zero within the next 0.1 s, which forces the sleep.
        P<Health>().Value = 60; P<Sleepinness>().Value = 0.4f;
        Run.Do("wait 0.1");
        Assert.Contains("animal.action sleepiness", Run.Output.ToString());
        Assert.False(P<MoveAbility>().active);
        // The forced sleep restores health fully but sleepiness only to about 50.
        Run.Do("wait 8");
        Assert.Equal(100, P<Health>().Value, 0);
        Assert.InRange(P<Sleepinness>().Value, 49, 51);
    }

    [Fact]
    public void HungerAndThirstDrainAndHurtAtZero()
    {
        Random.InitState(1);  // the hyena keeps away
        Run.Start();
        Run.Do("wait 20");
        // The 22 s are Run.Start's own 2 s of play plus the 20 s waited here.
        Assert.InRange(P<Satiety>().Value, 88.5f, 89.5f);  // -0.5 per second, 22 s since the start
        Assert.InRange(P<WaterStat>().Value, 88f, 90f);  // in 0.3 s ticks
        var s = Run.Do("screen");
        Assert.Contains("SatietyBar fill " + Fill(P<Satiety>()), s);
        Assert.Contains("WaterStatBar fill " + Fill(P<WaterStat>()), s);
        var hurt = new List<string>();
        // Collects the message of each hit so the two kinds of damage can be told apart.
        P<Health>().Damaged += (src, h, msg) => hurt.Add(msg);
        // Health is set last, after the needs are emptied, so each test run starts damage from
        // exactly 50.
        P<Satiety>().Value = 0; P<WaterStat>().Value = 0; P<Health>().Value = 50;
        Run.Do("wait 2");
        Assert.Contains("starving", hurt);
        Assert.Contains("thirst", hurt);
        // Two seconds at 1.3 per second gives 50 − 2.6 = 47.4; the range allows for tick timing.
        Assert.InRange(P<Health>().Value, 47, 48.2f);  // 1/s + 0.3/s, no regeneration while starving
        Assert.Contains("HealthBar fill " + Fill(P<Health>()), Run.Do("screen"));
    }

    [Fact]
    public void RegenerationHealsWhileFedAndEnduranceRefills()
    {
        Run.Start();
        P<Health>().Value = 50; P<Endurance>().Value = 20;
        Run.Do("wait 3");
        // Three seconds hold either one or two 2-second ticks depending on where the tick timer
        // stands.
        Assert.Contains(P<Health>().Value, new[] { 52f, 54f });  // level 0: 1 per second, 2 every 2 s
        // 20 + 10 × 3 = 50.
        Assert.Equal(50, P<Endurance>().Value, 0);        // 10 per second standing
    }

    [Fact]
    public void DeathShowsTheLosePanelAndEverySecondLossShowsTheLoseAd()
    {
        // The prefs path is kept so the second start below brings the saved loss count with it.
        var prefs = Run.Start();
        // One health with starving damage kills the player within the 2 s wait.
        P<Health>().Value = 1; P<Satiety>().Value = 0;
        Run.Do("wait 2");
        Assert.Contains("animal.action death", Run.Output.ToString());
        var s = Run.Do("screen");
        Assert.Contains("RewardButton [button]", s);
        Assert.DoesNotContain("image AttackButton", s);
        Assert.All(Player.Instance.abilities, a => Assert.False(a.active));
        // The first loss shows no ad; the second start below checks that the next loss does.
        Assert.DoesNotContain("[ads] show lose", Run.Output.ToString());
        // ApplyDamage returns false when it does nothing.
        Assert.False(P<Health>().ApplyDamage(null, "bite", 5, true));  // the dead take no more damage
        // The newest hold placed with the ads manager lasts 10 s and was placed within the last
        // 1.1 real seconds.
        var held = AdsManager.Instance.holds.Last();
        Assert.Equal(10, held.seconds);
        Assert.InRange(Time.realtimeSinceStartup - held.time, 0, 1.1f);

        // Same prefs file, so this start continues from the first loss.
        Run.Start(prefs: prefs);
        Player.Instance.GetAbility<Health>().ApplyDamage(null, "bite", 500, true);
        Assert.Contains("[ads] show lose", Run.Output.ToString());
    }

    [Fact]
    public void InMissionsModeTheLosePanelHidesItsRewardAndNoAdShows()
    {
        var prefs = Run.Start();
        // Written after the start but before the death, so the lose handling reads these values.
        PlayerPrefs.SetInt("MissionsMode", 1); PlayerPrefs.SetInt("countWinLose", 1);
        P<Health>().ApplyDamage(null, "bite", 500, true);
        Run.Do("wait 0.1");
        Assert.DoesNotContain("RewardButton", Run.Do("screen"));
        Assert.DoesNotContain("[ads] show lose", Run.Output.ToString());
        // The loss counter is reset to 0 here instead of leading to an ad.
        Assert.Equal(0, PlayerPrefs.GetInt("countWinLose"));
    }

    [Fact]
    public void GrabCarriesFoodInTheMouthAndDropsItOnTheGround()
    {
        Run.Start();
        var meat = Meat();
        // The grab takes the food nearest the player, the same one Meat returns.
        Run.Do("click GrabButton", "wait 0.1");
        Assert.Equal(meat, P<GrabAbility>().foodInMouth);
        var s = Run.Do("screen");
        // While food is held in the mouth neither eating nor attacking is offered.
        Assert.DoesNotContain("image EatButton", s);
        Assert.DoesNotContain("image AttackButton", s);
        // Walks forward for a second, stops, then the second grab click drops the food.
        Run.Do("stick 0 1", "wait 1", "stick 0 0", "wait 0.5", "click GrabButton", "wait 0.5");
        Assert.Null(P<GrabAbility>().foodInMouth);
        // Precision 1 compares after rounding to one decimal, so the food lies on the ground and
        // not at mouth height.
        Assert.Equal(0, meat.transform.position.y, 1);
        Assert.InRange(meat.transform.position.z, 4, 6);
        // Standing beside the dropped food, the eat button is back.
        Assert.Contains("EatButton [button]", Run.Do("screen"));
        // Three more seconds of walking leave the food behind, so there is nothing left to grab.
        Run.Do("stick 0 1", "wait 3", "stick 0 0");
        Assert.Contains("no button GrabButton", Run.Do("click GrabButton"));
    }

    [Fact]
    public void WithUseBagTheFoodBecomesABagThatIsCarried()
    {
        Run.Start();
        // Set before the grab so the grab turns the food into a bag.
        P<GrabAbility>().useBag = true;
        var meat = Meat();
        Run.Do("click GrabButton", "wait 2");
        // Uses Unity's == so the destroyed food counts as null; what is held is a new bag object.
        Assert.True(meat == null);
        var held = P<GrabAbility>().foodInMouth;
        Assert.Equal("FoodBag(Clone)", held.name);
        Assert.True(held.isBag);
        Assert.DoesNotContain("EatButton", Run.Do("screen"));
        // Carrying a bag does not stop the player from moving.
        Assert.True(P<MoveAbility>().active);
    }

    [Fact]
    public void HowlRefillsEndurancePausesMovingAndCoolsDownByLevel()
    {
        Run.Start();
        P<Endurance>().Value = 20;
        // The howl is clicked while the player is walking forward.
        Run.Do("stick 0 1", "wait 1", "click HowlButton");
        // Endurance jumps to full at once, without waiting.
        Assert.Equal(100, P<Endurance>().Value);
        Assert.Contains("animal.ability Howl", Run.Output.ToString());
        Assert.True(Player.Instance.animators[0].GetBool("howl"));  // the trigger is set
        Run.Do("wait 0.8");
        var at = Player.Instance.transform.position;
        Run.Do("wait 0.15");
        // Between 0.8 s and 0.95 s after the howl the player stays put along z even though the
        // stick is still held.
        Assert.Equal(at.z, Player.Instance.transform.position.z, 3);
        Run.Do("wait 1");
        // One second later the player walks again and covers more than a metre.
        Assert.True(Player.Instance.transform.position.z > at.z + 1);
        // The cooldown keeps the button visible but not clickable.
        Assert.Contains("HowlButton is not interactable", Run.Do("click HowlButton"));

        Run.Start();
        P<HowlAbility>().level = 6;  // (60 - 30) / 60 of the 60 s cooldown
        Run.Do("click HowlButton", "wait 15");
        // 15 s into a 30 s cooldown leaves half the bar.
        Assert.Contains("HowlButtonCooldown fill 0.50", Run.Do("screen"));
    }

    [Fact]
    public void HeatVisionGraysTheScreenMarksBotsAndUndoesItAllWhenEmpty()
    {
        Run.Start();
        var heat = P<HeatVisionAbility>();
        var gray = Camera.main.GetComponent<Grayscale>();
        var deerRenderer = Object.FindObjectsOfType<Bot>().First(b => b.name == "Deer(Clone)").GetComponentInChildren<Renderer>();
        var skin = deerRenderer.sharedMaterial;
        // The volume is saved first so halving and restoring can both be checked against it.
        float volume = SoundManager.globalVolume;
        // Turning heat vision off while it is not on must leave the volume alone.
        Run.Do("click HeatVisionOffButton");
        Assert.Equal(volume, SoundManager.globalVolume);
        Run.Do("click HeatVisionButton", "wait 2");
        Assert.True(gray.enabled);
        Assert.True(Vision().activeSelf);
        Assert.Equal(heat.heatVisionMaterialNear, deerRenderer.sharedMaterial);
        Assert.Equal(volume / 2, SoundManager.globalVolume);
        Assert.Contains("HeatVisionCharge fill 0.60", Run.Do("screen"));  // 3 of 5 seconds left
        // 5.5 s after the start the 5 s charge is spent, and every effect has been undone.
        Run.Do("wait 3.5");
        Assert.False(gray.enabled);
        Assert.False(Vision().activeSelf);
        Assert.Equal(skin, deerRenderer.sharedMaterial);
        Assert.Equal(volume, SoundManager.globalVolume);
        Run.Do("wait 4");
        Assert.Equal(1.125f, heat.Duration, 1);  // 0.25 per second for 4.5 s
        // 1.125 of 5 is 0.225, so the bar text begins "0.2".
        Assert.Contains("HeatVisionCharge fill 0.2", Run.Do("screen"));
    }

    [Fact]
    public void AHitSplashesBloodOnceForFiveSecondsAndAngryBarsFollowHealth()
    {
        Run.Start();
        Assert.Null(Object.FindObjectsOfType<Bot>().First(b => b.name == "Deer(Clone)").GetComponentInChildren<Canvas>());  // bars only in angry mode
        // One hit on the deer makes exactly one splash.
        Run.Do("click AttackButton", "wait 0.5");
        Assert.Equal(1, Bloods());
        Run.Do("wait 5");
        Assert.Equal(0, Bloods());

        Run.Start(angry: true);
        var deer = Object.FindObjectsOfType<Bot>().First(b => b.name == "Deer(Clone)");
        var fill = deer.GetComponentInChildren<Canvas>().GetComponentInChildren<Image>();
        Assert.Equal(1, fill.fillAmount, 2);
        Run.Do("click AttackButton", "wait 2");
        // Takes the deer's line on the screen; one attack brought it from 100 to 90.
        Assert.Contains(" health 90/100", Run.Do("screen").Split('\n').First(l => l.StartsWith("animal Deer")));
        // The world-space bar follows the health: 90 / 100 = 0.9.
        Assert.Equal(0.9f, fill.fillAmount, 2);
    }
}
