using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>The player's ways of moving, played through typed lines: walk, sprint, jumps, fly, swim, move types, camera.</summary>
public class MovingTests
{
    static Player P => Player.Instance;
    static T A<T>() where T : Ability => P.GetAbility<T>();
    static Animator Anim => P.animators[0];

    [Fact]
    public void Stick_walks_and_turns_and_a_released_stick_stops()
    {
        Run.Start();
        // Only the start move is on, and switching to it at start reports nothing.
        Assert.True(A<MoveAbility>().active);
        Assert.False(A<FlyAbility>().active || A<SwimAbility>().active || A<SwimAkaSurfAbility>().active || A<WallMoveAbility>().active);
        Assert.Equal(0, Anim.GetInteger("moveType"));
        Assert.DoesNotContain("animal.action 10", Run.Output.ToString());

        Run.Do("stick 0.5 1", "wait 1");
        Assert.InRange(P.transform.eulerAngles.y, 40, 50);
        Assert.True(P.transform.position.z > 3 && P.transform.position.x > 0.5f);
        Assert.True(Anim.GetFloat("moveForward") > 0.5f);
        Assert.Equal(0.5f / Mathf.Sqrt(1.25f), Anim.GetFloat("rotate"), 2);  // the stick cut to length 1
        var screen = Run.Do("stick 0 0", "wait 0.5", "screen");
        Assert.Equal(0, Anim.GetFloat("moveForward"));
        var at = P.transform.position;
        Run.Do("wait 0.5");
        Assert.True(Vector3.Distance(at, P.transform.position) < 0.01f);
        Assert.Contains("player at", screen);

        // Backing up goes at 0.3 of the walk (4 m/s) and an over-pushed stick at no more than the walk.
        at = P.transform.position;
        Run.Do("stick 0 -1", "wait 1", "stick 0 0");
        Assert.InRange(Vector3.Distance(at, P.transform.position), 1.1f, 1.25f);
        at = P.transform.position;
        Run.Do("stick 3 3", "wait 0.5", "stick 0 0");
        Assert.InRange(Vector3.Distance(at, P.transform.position), 1, 2.05f);
    }

    [Fact]
    public void Sprint_speeds_every_move_drains_endurance_and_stops_itself()
    {
        Run.Start();
        var endurance = A<Endurance>();
        Run.Do("click SprintButton", "stick 0 1", "wait 1");
        Assert.All(P.GetAbilities<BaseMoveAbility>(), m => Assert.Equal(1.5f, m.speedMultiplier));
        Assert.InRange(endurance.Value, 94, 96);
        Run.Do("click SprintOffButton", "wait 0.1");
        Assert.All(P.GetAbilities<BaseMoveAbility>(), m => Assert.Equal(1, m.speedMultiplier));

        Run.Do("click SprintButton", "wait 20");
        Assert.False(A<SprintAbility>().active);
        Assert.True(endurance.Value <= 5);
        Assert.Equal(1, A<MoveAbility>().speedMultiplier);
        Assert.Contains("SprintButton is not interactable", Run.Do("click SprintButton"));
        // Rested, it sprints again.
        Run.Do("stick 0 0", "wait 10", "click SprintButton", "stick 0 1", "wait 0.5");
        var z = P.transform.position.z;
        Run.Do("wait 1");
        Assert.InRange(P.transform.position.z - z, 5.8f, 6.1f);
    }

    [Fact]
    public void Jump_costs_endurance_triggers_and_throws_up()
    {
        Run.Start();
        Run.Do("click JumpButton", "wait 0.02");
        Assert.True(Anim.GetBool("jump"));
        Assert.InRange(A<Endurance>().Value, 89, 91);
        Assert.InRange(P.rb.velocity.y, 4.5f, 5);
        Run.Do("wait 0.3");
        Assert.True(P.transform.position.y > 0.5f);
        Run.Do("wait 1");
        Assert.Equal(0, P.transform.position.y, 1);
        // In flight the jump is switched off and its button leaves the screen.
        Run.Do("click FlyButton", "wait 0.1");
        Assert.Contains("no button JumpButton", Run.Do("click JumpButton"));
    }

    [Fact]
    public void Long_jump_glides_drains_by_fatigue_lands_and_needs_endurance()
    {
        Run.Start();
        Run.Do("stick 1 0", "wait 1", "stick 0 0", "wait 0.1", "click LongJumpButton", "wait 0.02");
        // Level 0: pitch 30 degrees at speed 8, along the facing (+x).
        Assert.Equal(8 * Mathf.Cos(30 * Mathf.Deg2Rad), P.rb.velocity.x, 1);
        Assert.True(A<LongJumpAbility>().active && !A<MoveAbility>().active);
        Run.Do("wait 0.3");
        Assert.InRange(A<Endurance>().Value, 80, 95);
        Run.Do("wait 1");
        Assert.False(A<LongJumpAbility>().active);
        Assert.True(A<MoveAbility>().active);
        Assert.InRange(P.transform.position.x, 4.5f, 7);

        // Ten jumps empty the endurance: the long jump is refused.
        for (int i = 0; i < 10; i++) Run.Do("click JumpButton");
        Run.Do("click LongJumpButton", "wait 0.02");
        Assert.False(A<LongJumpAbility>().active);
        // A little endurance: it runs out in the air and the jump ends there.
        Run.Do("wait 0.5", "click LongJumpButton", "wait 0.02");
        Assert.True(A<LongJumpAbility>().active);
        Run.Do("wait 0.2");
        Assert.False(A<LongJumpAbility>().active);
        Assert.True(P.transform.position.y > 0.2f);
    }

    [Fact]
    public void Fly_steers_with_the_stick_and_lands_back_to_walking()
    {
        Run.Start();
        Run.Do("click FlyButton", "wait 0.1");
        Assert.True(A<FlyAbility>().active && !A<MoveAbility>().active);
        Assert.False(P.useGravity);
        Assert.Contains("animal.action 9", Run.Output.ToString());
        Run.Do("stick 0 1", "wait 0.5");
        Assert.True(P.transform.position.y > 3 && P.transform.position.z > 2);
        Assert.Contains("no button LandButton", Run.Do("click LandButton"));
        // Diving down it stops at the ground (top 0) and lands from there.
        Run.Do("stick 0 -1", "wait 3");
        Assert.InRange(P.transform.position.y, 0, 0.5f);
        Run.Do("stick 0 0", "wait 0.1");
        Assert.Empty(Run.Do("click LandButton"));
        Assert.True(A<MoveAbility>().active && !A<FlyAbility>().active);
        Assert.True(P.useGravity);
        Assert.Contains("animal.action 10", Run.Output.ToString());
        Run.Do("wait 1");
        Assert.Equal(0, P.transform.position.y, 1);
    }

    [Fact]
    public void The_lake_swims_on_top_the_dive_holds_under_it_the_bank_stops_it_and_the_shore_walks()
    {
        Run.Start();
        Assert.Contains("no button DiveButton", Run.Do("click DiveButton"));
        var changed = new List<BaseMoveAbility>();
        A<ChangeMoveTypeAbility>().MoveTypeChanged += changed.Add;
        Run.Do("stick 1 0", "wait 1", "stick 0 1", "wait 6");
        var x = P.transform.position.x;
        Run.Do("wait 1", "stick 0 0", "wait 0.5");
        Assert.True(A<SwimAkaSurfAbility>().active && !P.useGravity);
        Assert.InRange(P.transform.position.x - x, 1.9f, 2.6f);  // on top at its moveSpeed 2, then easing off
        Assert.Equal(-1, Anim.GetInteger("moveType"));
        // The swim controls show only once diving.
        Assert.Contains("no button SwimForwardButton", Run.Do("click SwimForwardButton"));
        Run.Do("click DiveButton", "click SwimForwardButton", "stick 0 -1", "wait 1.5");
        Assert.True(A<SwimAbility>().active);
        Assert.Contains("animal.action 11", Run.Output.ToString());
        Assert.True(P.transform.position.y < -1);
        x = P.transform.position.x;
        Run.Do("stick 0 0", "wait 1");
        Assert.True(A<SwimAbility>().active);
        Assert.InRange(P.transform.position.x - x, 1.5f, 2.5f);  // the forward hold, at its moveSpeed 2
        // The bank's side under water stops the diver at x 40 (body radius 0.4), still in the lake.
        Run.Do("wait 6");
        Assert.True(A<SwimAbility>().active && P.transform.position.y < -1);
        Assert.InRange(P.transform.position.x, 39.5f, 39.61f);
        // Up the bank: out of the water it walks on the shore.
        Run.Do("click SwimStopButton", "stick 0 1", "wait 2", "stick 0 0", "wait 1");
        Assert.True(A<MoveAbility>().active && P.useGravity && P.transform.position.x > 40);
        Assert.Equal(0, P.transform.position.y, 1);
        // Back into the water it swims on top as before the dive (one activation: offset 0.1 + 0.1).
        Run.Do("stick -1 0", "wait 2", "stick 0 1", "wait 2", "stick 0 0", "wait 1");
        Assert.True(A<SwimAkaSurfAbility>().active);
        Assert.Equal(0.2f, A<SwimAkaSurfAbility>().waterYOffset, 3);
        Assert.InRange(P.transform.position.y, -0.5f, 0.3f);  // not above the top (0.1) + offset
        Assert.Equal(new BaseMoveAbility[] { A<SwimAkaSurfAbility>(), A<SwimAbility>(), A<MoveAbility>(), A<SwimAkaSurfAbility>() }, changed.GetRange(0, 4));
    }

    [Fact]
    public void A_bot_copies_the_move_type_of_its_target()
    {
        Run.Start();
        // A wolf whose kind can also fly and switch moves, chasing the player.
        var template = Run.Find<Bot>("Wolf");
        var cmt = new GameObject("ChangeMoveTypeAbility", typeof(ChangeMoveTypeAbility)).GetComponent<ChangeMoveTypeAbility>();
        cmt.transform.SetParent(template.transform, false);
        cmt.type = PassiveAbility.RefreshType.TimedDelay; cmt.refreshTime = 0.5f;
        cmt.startMove = template.GetComponentInChildren<MoveAbility>(true);
        var fly = new GameObject("FlyAbility", typeof(FlyAbility)).GetComponent<FlyAbility>();
        fly.transform.SetParent(template.transform, false);
        fly.abilitiesToDeactivate = new List<Ability>(); fly.moveSounds = new AudioClip[0];
        var wolf = Object.Instantiate(template, new Vector3(-5, 0, -5), Quaternion.identity);
        Run.Do("wait 0.5");
        wolf.GetAbility<PeacefulAbility>().AddDeactivator(wolf);  // it chases nothing else
        wolf.GetAbility<PathFindAbility>().SetTarget(null, P.transform);
        Run.Do("wait 1");
        Assert.True(wolf.GetAbility<MoveAbility>().active);
        Run.Do("click FlyButton", "wait 1");
        Assert.True(wolf.GetAbility<FlyAbility>().active && !wolf.GetAbility<MoveAbility>().active);
        // With no target it copies nobody.
        wolf.GetAbility<PathFindAbility>().SetTarget(null, null);
        Run.Do("wait 1", "click WalkButton", "wait 1");
        Assert.True(wolf.GetAbility<FlyAbility>().active && P.GetAbility<MoveAbility>().active);
    }

    [Fact]
    public void Camera_follows_turns_with_the_camera_stick_within_40_and_eases_back()
    {
        Run.Start();
        var rigX = Run.Find<Transform>("CamRigX");
        var rigY = Run.Find<Transform>("CamRigY");
        // Damped: while walking the camera trails its target, then catches up.
        Run.Do("stick 0 1", "wait 0.5");
        var target = Run.Find<Transform>("CameraTarget");
        Assert.Contains("object Main Camera at " + Camera.main.transform.position, Run.Do("show Main Camera"));
        Assert.True(Camera.main.transform.position.z < target.position.z - 0.1f);
        Run.Do("stick 0 0", "wait 2");
        Assert.True(Vector3.Distance(Camera.main.transform.position, target.position) < 0.05f);
        Run.Do("look 2 1", "wait 1");
        Assert.Equal(260, rigX.localEulerAngles.y, 0);
        Assert.Equal(40, rigY.localEulerAngles.x, 0);
        Run.Do("look 0 0", "stick 0 1", "wait 1");
        Assert.True(Mathf.Abs(rigX.localRotation.y) < 0.01f && Mathf.Abs(rigY.localRotation.x) < 0.01f);
    }
}
