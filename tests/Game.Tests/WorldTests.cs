/*
 * xUnit tests that start the game through Run and check its start-up, item respawns, map marks,
 * sound settings, layout, door, performance grade, looks and ragdolls. Run.Start returns saved
 * prefs, and passing them back to Run.Start checks what survives a restart. Run.Do plays text
 * commands and can return the screen as text, and Run.Output collects the log the tests search.
 * State such as singleton Instance fields, SoundManager volumes and EngineHost.FrameTime is
 * static, so tests set or restore it before they depend on it.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>The world's start-up, its items, map, settings, layout, door, performance grade, looks and ragdolls.</summary>
public class WorldTests
{
    /// <summary>
    /// Matches exact names, so "(Clone)" names count only copies made by Instantiate;
    /// FindObjectsOfType skips inactive objects.
    /// </summary>
    static int Count(string name) => Object.FindObjectsOfType<Transform>().Count(t => t.name == name);

    static Transform[] Children(string name)
    {
        var t = Run.Find<Transform>(name);
        // Direct children only, in sibling order; the method group GetChild is called with each
        // index from 0 to childCount - 1.
        return Enumerable.Range(0, t.childCount).Select(t.GetChild).ToArray();
    }

    /// <summary>Runs the game at 20 frames a second (fewer frames for the same game time).</summary>
    static void At20Fps(Action play)
    {
        // 0.05 s per frame is 20 fps and 0.02 s is 50 fps; the finally block restores 0.02 even
        // when an assertion throws, so later tests run at the normal rate.
        try { EngineHost.FrameTime = 0.05f; play(); }
        finally { EngineHost.FrameTime = 0.02f; }
    }

    [Fact]
    public void BootSpawnsThePrefabsSkipsTheEmptySlotLoadsTheAdditiveSceneAndKeepsPersistentOnesOnce()
    {
        Run.Start();
        Assert.Equal(1, SceneManager.GetActiveScene().buildIndex);
        Assert.Contains("[ads] banner hide", Run.Output.ToString());
        Assert.Contains("файл баланса balance", Run.Output.ToString());
        Assert.Equal(1, Count("Sky(Clone)"));
        // Either clouds or fog is spawned, never both and never neither.
        Assert.Equal(1, Count("Clouds(Clone)") + Count("Fog(Clone)"));
        Assert.Equal(1, Count("Stones"));
        Assert.Null(Object.FindObjectOfType<WorldInit>());

        // Another WorldInit in the same run does not spawn the persistent prefab again.
        var go = new GameObject("WorldInit2");
        // AddComponent on an inactive object delays Awake until activation, so the fields set
        // below are in place when SetActive(true) runs the component.
        go.SetActive(false);
        var w = go.AddComponent<WorldInit>();
        w.prefabs = new GameObject[0]; w.additiveScene = "";
        // The last object spawned at boot is offered again as persistent, and the count below must
        // stay at one.
        w.dontDestroyOnLoadPrefabs = new[] { WorldInit.instantiatedObjects.Last() };
        go.SetActive(true);
        Assert.Equal(1, Count("MusicPlayer(Clone)"));
    }

    [Fact]
    public void AKeptItemComesBackOnTheOtherPointAndSurplusPicksAreSkipped() => At20Fps(() =>
    {
        Run.Start();
        Assert.Contains(Children("Food"), t => t.eulerAngles.y != 0);
        var first = Children("Carcasses").Single();
        var was = first.position;
        Object.Destroy(first.gameObject);
        // 1.6 s at 20 fps is 32 frames, enough for the destroyed carcass to be replaced.
        Run.Do("wait 1.6");
        var now = Children("Carcasses").Single();
        Assert.NotEqual(was, now.position);

        // Three picks with one free point: one item, the empty picks are skipped.
        var item = GamePrefabs.Instance.items.Single(i => i.name == "Carcasses");
        item.spawnCount = 3;
        item.Spawn();
        // Both lists are sorted, so only the set of z values matters: the new carcass sits on the
        // freed old point and no third one appears.
        Assert.Equal(new[] { was.z, now.position.z }.OrderBy(z => z), Children("Carcasses").Select(t => t.position.z).OrderBy(z => z));
    });

    [Fact]
    public void TheMapShowsTheLegendAndMarksAndAMarkGoesWithItsAnimal()
    {
        Run.Start();
        var screen = Run.Do("click MapButton", "screen");
        foreach (var type in Enum.GetNames(typeof(LegendPointType))) Assert.Contains("Text:  - " + type, screen);
        // A local function, so each call reads the marks as they are at that moment.
        Vector3[] Marks() => Children("MapMarks").Where(t => t.name.StartsWith("MapMarkTemplate")).Select(t => t.position.XZ(0)).ToArray();
        // Player, ally candidate, home and boss.
        Assert.Equal(4, Marks().Length);
        // The first three marks in child order are the player, the ally candidate and home.
        Assert.Equal(new[] { Vector3.zero, new Vector3(-3, 0, -3), new Vector3(-10, 0, 0) }, Marks().Take(3));

        // With 1000 damage the wolf's mark must be gone after a second.
        Run.Find<Bot>("Wolf").GetAbility<Health>().ApplyDamage(null, "test", 1000, true);
        Run.Do("wait 1");
        Assert.DoesNotContain(new Vector3(-3, 0, -3), Marks());
        // A mark for nothing is not made.
        MapLegendController.Instance.CreateMapMark(LegendPointType.Animal, null);
        Assert.Equal(3, Marks().Length);
    }

    [Fact]
    public void SettingsSetSaveMuteAndRestoreTheVolumes()
    {
        var prefs = Run.Start();
        Run.Do("click SettingsButton", "slide SoundSlider 0.4", "slide MusicSlider 0.7", "click MuteMusicButton");
        // Muting music zeroes its volume while the slider stays at 0.7, and unmuting brings 0.7
        // back.
        Assert.Equal((0.4f, 0f), (SoundManager.globalSoundsVolume, SoundManager.globalMusicVolume));
        var screen = Run.Do("screen");
        Assert.Contains("image MusicOff", screen);
        Assert.DoesNotContain("image MusicOn", screen);
        Run.Do("click MuteMusicButton", "click MuteSoundsButton");
        Assert.Equal((0f, 0.7f), (SoundManager.globalSoundsVolume, SoundManager.globalMusicVolume));

        // Both volumes are set to 1 first, so the check after the restart proves the values come
        // from prefs and not from leftover statics.
        SoundManager.globalSoundsVolume = SoundManager.globalMusicVolume = 1;
        Run.Start(prefs: prefs);
        Assert.Equal((0f, 0.7f), (SoundManager.globalSoundsVolume, SoundManager.globalMusicVolume));
        Assert.Contains("image SoundsOff", Run.Do("click SettingsButton", "screen"));
    }

    [Fact]
    public void AnyLayoutFallsBackToClassicAndASecondChangerRemovesItself()
    {
        Run.Start();
        var changer = InterfaceChanger.Instance;
        Assert.Equal(InterfaceTypes.Classic, changer.interfaceType);
        Assert.True(Run.Find<Transform>("Hud").gameObject.activeInHierarchy);
        Assert.Same(Run.Find<StatBar>("HealthBar"), Player.Instance.GetAbility<Health>().statBar);
        var second = new GameObject("SecondChanger");
        second.AddComponent<InterfaceChanger>();
        // Destroy takes effect at frame end, so one short wait lets the second changer remove
        // itself; Unity's == reports a destroyed object as null.
        Run.Do("wait 0.1");
        Assert.True(second == null);
        Assert.Same(changer, InterfaceChanger.Instance);
    }

    [Fact]
    public void ThePrivacyButtonOpensThePolicyAddress()
    {
        Run.Start();
        Run.Do("click SettingsButton", "click PrivacyPolicyButton");
        // The log records the URL the button asks to open.
        Assert.Contains("OpenURL: https://example.com/privacy", Run.Output.ToString());
    }

    [Fact]
    public void TheDoorOpensForTheWalkerAndClosesAfterItsOpenTime() => At20Fps(() =>
    {
        // A fixed seed makes the follower movement the same on every run.
        UnityEngine.Random.InitState(3);
        Run.Start();
        var door = Run.Find<MyDoor>("Door").transform;
        Run.Do("stick 0 1", "wait 1.25", "stick -1 0", "wait 1", "stick 0 1", "wait 2.5");
        // The last argument is the decimal precision, so the door must be open at 90° to one
        // decimal place.
        Assert.Equal(90, door.eulerAngles.y, 1);
        // Far past it, so the followers that trail the player have left it too.
        Run.Do("wait 2.5", "stick 0 0");
        Assert.Equal(90, door.eulerAngles.y, 1);
        // The door closes only after the walkers have left and its open time has run out.
        Run.Do("wait 2");
        Assert.Equal(0, door.eulerAngles.y, 1);
    });

    [Fact]
    public void SlowFramesRaiseAndSaveThePerformanceGrade() => At20Fps(() =>
    {
        var prefs = Run.Start();
        Run.Do("wait 2");
        // After 2 s the grade is still 0; the grade rises only after a full 10-second measuring
        // window of slow frames.
        Assert.Equal(0, PerfomanceChecker.PerfomanceGrade);
        Run.Do("wait 10");
        Assert.Equal(1, PerfomanceChecker.PerfomanceGrade);
        Assert.Equal(0.03f, Time.fixedDeltaTime);
        Assert.Contains("frames per 10 seconds", Run.Output.ToString());
        // Back at 50 fps before the restart, so grade 1 and the 0.03 step must come from prefs and
        // not from new slow frames.
        EngineHost.FrameTime = 0.02f;
        Run.Start(prefs: prefs);
        Assert.Equal((1, 0.03f), (PerfomanceChecker.PerfomanceGrade, Time.fixedDeltaTime));
    });

    [Fact]
    public void TheLooksAreRandomAndTheWaterSwitchesShaderAndDepthByName()
    {
        Run.Start();
        var tree = Run.Find<RandomTexture>("Tree");
        Assert.Contains(tree.GetComponent<Renderer>().sharedMaterial, tree.materials);
        // Exactly one bush variant stays active.
        Assert.Single(Children("Bushes"), t => t.gameObject.activeSelf);
        var water = Run.Find<WaterMaterialControl>("Water");
        var material = water.GetComponent<Renderer>().sharedMaterial;
        var depth = Camera.main.GetComponent<CameraDepthMode>();
        Assert.Contains(water, depth.requesters);
        water.SetRenderType("Simple");
        water.SetCullingType("OneSided");
        Assert.Equal("CalmWater/Calm Water Simple [Single Sided]", material.shader.name);
        // The simple shader does not need depth, so the water drops its depth request.
        Assert.DoesNotContain(water, depth.requesters);
        water.SetRenderType("Heavy");
        Assert.Contains(water, depth.requesters);
        // An unknown name throws and leaves the Heavy shader in place.
        Assert.ThrowsAny<ArgumentException>(() => water.SetRenderType("Ultra"));
        Assert.Equal("CalmWater/Calm Water Heavy [Single Sided]", material.shader.name);
        water.gameObject.SetActive(false);
        // Disabling the water withdraws its depth request.
        Assert.DoesNotContain(water, depth.requesters);
    }

    static GameObject Rig(string name, Vector3 at, bool bodies)
    {
        var root = new GameObject(name);
        var hips = new GameObject("Hips");
        hips.transform.SetParent(root.transform, false);
        hips.transform.localPosition = new Vector3(0, 1, 0);
        // SetParent with worldPositionStays false keeps Hips at local (0, 1, 0), so Hips ends up
        // one unit above the root position.
        if (bodies) { root.AddComponent<Rigidbody>(); hips.AddComponent<Rigidbody>(); }
        root.transform.position = at;
        return root;
    }

    [Fact]
    public void ARagdollTakesThePoseIsThrownOrStaysFrozenUntilTurnedOn()
    {
        EngineHost.Reset();
        // The prefab sits at y = 500, so Hips at (5, 1, 5) after loading shows the copy took the
        // model's pose and not the prefab's.
        var prefab = Rig("Ragdoll", new Vector3(0, 500, 0), true);
        RagdollLoader Model(Vector3 at)
        {
            var m = Rig("Model", at, false).AddComponent<RagdollLoader>();
            m.transform.rotation = Quaternion.Euler(0, 90, 0);
            m.ragdoll = prefab;
            return m;
        }
        var model = Model(new Vector3(5, 0, 5));
        var hips = model.Load();
        Assert.False(model.gameObject.activeSelf);
        Assert.Equal(new Vector3(5, 1, 5), hips.position);
        Assert.Equal(90, model.newModel.transform.eulerAngles.y, 1);

        var punched = Model(new Vector3(10, 0, 0));
        punched.PunchLoad(new Vector3(10, 1, -1), 5);
        // Model Hips at (10, 1, 0) minus hit point (10, 1, -1) gives direction (0, 0, 1), and
        // force 5 gives the Hips body a velocity of (0, 0, 5).
        Assert.Equal(new Vector3(0, 0, 5), punched.newModel.transform.GetChild(0).GetComponent<Rigidbody>().velocity);
        var blown = Model(new Vector3(20, 0, 0));
        blown.ExplosionLoad(new Vector3(20, 0, -2), 100);
        // The blast comes from negative z, so every body is thrown toward positive z.
        Assert.All(blown.newModel.GetComponentsInChildren<Rigidbody>(), rb => Assert.True(rb.velocity.z > 0));
        // A ragdoll without hips in the copied part is loaded but not punched.
        var bare = new GameObject("Bare").AddComponent<RagdollLoader>();
        bare.ragdoll = prefab;
        bare.PunchLoad(Vector3.zero, 5);
        Assert.All(bare.newModel.GetComponentsInChildren<Rigidbody>(), rb => Assert.Equal(Vector3.zero, rb.velocity));

        var helper = new RagdollHelper(model.newModel);
        Run.Do("wait 0.5");
        // The helper leaves the copy frozen, so Hips holds its place until TurnOn lets gravity
        // act.
        Assert.Equal(new Vector3(5, 1, 5), hips.position);
        helper.TurnOn();
        Run.Do("wait 0.5");
        Assert.True(hips.position.y < 0.5f);
    }
}
