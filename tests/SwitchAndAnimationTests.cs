/*
 * Checks PressEventScript, SmashE, Rotate, SteppedAnimator, Mimicker and NPCWaypointGuide by
 * building small scenes, tapping keys and advancing time with Engine.Run or fixed-length frames,
 * then asserting which target objects are active, what sounds played and where transforms sit. T
 * and S build the delayed switch entries that the scripts take. Child builds hierarchies at given
 * local positions. Rig and Guide build the fixtures shared by the Mimicker and guide checks.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class SwitchAndAnimationTests : EngineTest
{
    static TriggerTarget T(GameObject go, float delay) => new TriggerTarget { targetObject = go, delay = delay };
    static SmashE.SmashTarget S(GameObject go, float delay) => new SmashE.SmashTarget { targetObject = go, delay = delay };

    /// <summary>
    /// The local position is set after parenting, and the active state is set last. A null parent
    /// leaves the object at the scene root, which Guide uses for its waypoint points.
    /// </summary>
    static GameObject Child(string name, Transform parent, Vector3 pos, bool active = true)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent);
        go.transform.localPosition = pos;
        go.SetActive(active);
        return go;
    }

    [Fact]
    public void PressEventPlaysSoundRaisesEventAndSwitchesTargetsAfterTheirDelays()
    {
        PressEventScript p = null;
        GameObject door = null, wall = null;
        var clip = new AudioClip("click");
        Scene(() =>
        {
            p = Add<PressEventScript>("Button");
            door = Inactive("Door");
            wall = new GameObject("Wall");
            p.soundToPlay = clip; p.volume = 0.5f; p.pitch = 1.5f;
            p.objectsToEnable.Add(T(door, 0.5f));
            // A null entry in the disable list must not stop the entries after it, so the wall is
            // still expected to switch off.
            p.objectsToDisable.Add(T(null, 0f));
            p.objectsToDisable.Add(T(wall, 0f));
        });
        int raised = 0;
        p.onInteract += () => raised++;
        Tap(KeyCode.E);
        // Each played entry is a (clip, volume, pitch) tuple.
        Assert.Equal((clip, 0.5f, 1.5f), Assert.Single(p.GetComponent<AudioSource>().played));
        Assert.Equal(1, raised);
        Assert.False(wall.activeSelf);
        // The door's 0.5 s delay has not elapsed at 0.45 s but has by 0.55 s.
        Engine.Run(0.45f);
        Assert.False(door.activeSelf);
        Engine.Run(0.1f);
        Assert.True(door.activeSelf);
    }

    [Fact]
    public void PressEventDelayPrecedenceIsAllThenTypeThenOwn()
    {
        PressEventScript typed = null, all = null;
        GameObject a = null, b = null, c = null, d = null;
        Scene(() =>
        {
            typed = Add<PressEventScript>("Typed");
            all = Add<PressEventScript>("All");
            a = Inactive("A"); b = new GameObject("B"); c = Inactive("C"); d = new GameObject("D");
            typed.overrideEnableDelays = true; typed.overrideDisableDelays = true; typed.globalDelayDisables = 2f;
            // The typed overrides replace the 1 s and 0 s own delays. "A" enables at once, and "B"
            // waits the 2 s global disable delay.
            typed.objectsToEnable.Add(T(a, 1f));
            typed.objectsToDisable.Add(T(b, 0f));
            all.interactionKey = KeyCode.Space;
            // overrideAllDelays wins over the enable and disable overrides, so "C" and "D" both
            // switch after 0.5 s.
            all.overrideAllDelays = true; all.globalDelayAll = 0.5f;
            all.overrideEnableDelays = true; all.overrideDisableDelays = true;
            all.objectsToEnable.Add(T(c, 0f));
            all.objectsToDisable.Add(T(d, 0f));
        });
        // Both scripts fire on the same frame, "Typed" on E and "All" on Space.
        Engine.Press(KeyCode.E); Engine.Press(KeyCode.Space);
        Frames(1);
        Assert.True(a.activeSelf);
        Assert.True(b.activeSelf);
        Assert.False(c.activeSelf);
        Assert.True(d.activeSelf);
        Engine.Run(0.6f);
        Assert.True(c.activeSelf);
        Assert.False(d.activeSelf);
        // At 0.6 s "B" is still waiting for its 2 s, and by 2.1 s it has switched.
        Assert.True(b.activeSelf);
        Engine.Run(1.5f);
        Assert.False(b.activeSelf);
    }

    [Fact]
    public void PressEventIgnoresPressesWhilePausedAndAfterTheFirstWithInteractOnce()
    {
        PressEventScript p = null;
        GameObject lamp = null;
        Scene(() =>
        {
            Add<PauseManager>("Pause");
            p = Add<PressEventScript>("Button");
            lamp = Inactive("Lamp");
            p.interactOnce = true;
            p.soundToPlay = new AudioClip("click");
            p.objectsToEnable.Add(T(lamp, 0f));
        });
        Frames(1);
        Tap(KeyCode.Escape);
        // The press made during the pause enables nothing.
        Tap(KeyCode.E);
        Assert.False(lamp.activeSelf);
        Tap(KeyCode.Escape);
        Tap(KeyCode.E);
        Assert.True(lamp.activeSelf);
        lamp.SetActive(false);
        // With interactOnce set, a later press neither re-enables the lamp nor plays a second
        // sound.
        Tap(KeyCode.E);
        Assert.False(lamp.activeSelf);
        Assert.Single(p.GetComponent<AudioSource>().played);
    }

    [Fact]
    public void SmashEntersPressingOnTapsAndIdleAfterTheWindow()
    {
        SmashE s = null;
        GameObject on = null, off = null;
        Scene(() =>
        {
            s = Add<SmashE>("Smash");
            on = Inactive("On"); off = new GameObject("Off");
            s.pressingEnable.Add(S(on, 0f));
            s.pressingDisable.Add(S(off, 0.1f));
            s.notPressingEnable.Add(S(off, 0f));
            s.notPressingDisable.Add(S(on, 0f));
        });
        int pressing = 0, idle = 0;
        s.onEnterPressingState += () => pressing++;
        s.onEnterNotPressingState += () => idle++;
        Frames(1);
        Assert.False(s.IsInPressingState);
        // Five taps 0.2 s apart enter the pressing state once. By then the 0.1 s delay on
        // disabling "Off" has also run.
        for (int i = 0; i < 5; i++) { Tap(KeyCode.E); Engine.Run(0.2f); }
        Assert.True(s.IsInPressingState);
        Assert.True(on.activeSelf);
        Assert.False(off.activeSelf);
        Assert.Equal((1, 0), (pressing, idle));
        // Another 0.1 s with no tap drops the script to idle, which switches "On" off and "Off"
        // on.
        Engine.Run(0.1f);
        Assert.False(s.IsInPressingState);
        Assert.False(on.activeSelf);
        Assert.True(off.activeSelf);
        Assert.Equal((1, 1), (pressing, idle));
    }

    [Fact]
    public void SmashStaysPressingUpToTheWindowEdgeAndOverrideAllUsesGlobalDelay()
    {
        SmashE s = null;
        GameObject on = null;
        Scene(() =>
        {
            s = Add<SmashE>("Smash");
            on = Inactive("On");
            s.overrideAllDelays = true; s.globalDelayAll = 0.25f;
            s.pressingEnable.Add(S(on, 0f));
        });
        // Frames of 0.125 s. The global 0.25 s replaces the enable entry's own 0 s, so "On"
        // appears only after the second frame.
        Tap(KeyCode.E, 0.125f);
        Engine.Frame(0.125f);
        Assert.False(on.activeSelf);
        Engine.Frame(0.125f);
        Assert.True(on.activeSelf);
        Assert.True(s.IsInPressingState);
        Engine.Frame(0.125f);
        // The state survives the frame that reaches 0.25 s and ends on the next one.
        Assert.False(s.IsInPressingState);
    }

    [Fact]
    public void RotateTurnsSpeedDegreesEachPhysicsStepAroundTickedAxes()
    {
        Rotate spin = null, yaw = null;
        Scene(() =>
        {
            spin = Add<Rotate>("Spin");
            yaw = Add<Rotate>("Yaw");
            yaw.Forward = false; yaw.Up = true; yaw.Speed = 0.5f;
            yaw.transform.rotation = Quaternion.Euler(90f, 0f, 0f);
        });
        // One second is 50 physics steps here. That turns the 0.5 speed into 25 degrees, and the
        // default spin into 1.25 degrees on z, or 0.025 per step.
        Engine.Run(1f);
        Assert.Equal(1.25f, spin.transform.eulerAngles.z, 3);
        // The turn is composed on the right, so it is about the object's own up axis after the
        // 90-degree tilt.
        Assert.True(Quaternion.Euler(90f, 0f, 0f) * Quaternion.AngleAxis(25f, Vector3.up) == yaw.transform.rotation);
    }

    [Fact]
    public void SteppedAnimatorShowsANewPoseOnlyAtEachStep()
    {
        SteppedAnimator anim = null;
        Transform bone = null;
        Scene(() =>
        {
            anim = Add<SteppedAnimator>("Rig");
            bone = Child("Bone", anim.transform, Vector3.zero).transform;
            anim.targetFramerate = 8f;
        });
        var shown = new List<float>();
        // Each frame moves the bone to i and then records what is shown. At 8 steps per second and
        // 3/32 s frames, some frames still show an earlier pose. From frame 7, with the framerate
        // at 0, every frame shows its own value.
        for (int i = 1; i <= 8; i++)
        {
            if (i == 7) anim.targetFramerate = 0f;
            bone.localPosition = new Vector3(i, 0f, 0f);
            Engine.Frame(3f / 32f);
            shown.Add(bone.localPosition.x);
        }
        Assert.Equal(new float[] { 1, 1, 3, 4, 5, 5, 7, 8 }, shown);
    }

    // Character/Armature/Hips/Spine, and poses A (Hips, Spine) and B (Hips only) under a hidden container.
    static (Mimicker, Transform hips, Transform spine, GameObject a, GameObject b) Rig()
    {
        Mimicker m = null;
        Transform hips = null, spine = null;
        GameObject a = null, b = null;
        Scene(() =>
        {
            m = Add<Mimicker>("Character");
            Transform arm = Child("Armature", m.transform, Vector3.zero).transform;
            // The rest pose places Hips at (0, 1, 0) and Spine 1 m above it. Later assertions
            // expect these values back.
            hips = Child("Hips", arm, Vector3.up).transform;
            spine = Child("Spine", hips, Vector3.up).transform;
            m.characterRoot = arm;
            Transform box = Inactive("Poses").transform;
            a = Child("Armature", box, Vector3.zero, false);
            // Pose A moves Hips to (1, 2, 0), turns it 90 degrees, doubles its scale and places
            // Spine at (0, 1, 1). Pose B sets only Hips, at (0, 3, 0).
            Transform ah = Child("Hips", a.transform, new Vector3(1f, 2f, 0f)).transform;
            ah.localRotation = Quaternion.Euler(0f, 90f, 0f);
            ah.localScale = new Vector3(2f, 2f, 2f);
            Child("Spine", ah, new Vector3(0f, 1f, 1f));
            b = Child("Armature", box, Vector3.zero, false);
            Child("Hips", b.transform, new Vector3(0f, 3f, 0f));
            m.poses.Add(a.transform);
            m.poses.Add(b.transform);
        });
        return (m, hips, spine, a, b);
    }

    [Fact]
    public void MimickerEasesBonesToTheActivePoseAndBackWithOneSoundPerChange()
    {
        var (m, hips, spine, a, b) = Rig();
        var source = m.gameObject.AddComponent<AudioSource>();
        m.playTransitionSound = true;
        m.audioSource = source;
        m.transitionSounds.Add(new AudioClip("whoosh"));
        m.transitionSounds.Add(new AudioClip("swish"));
        Frames(1);
        a.SetActive(true);
        Frames(1);
        // One frame after A turns on, Hips is only part of the way to x 1, so the bones ease
        // rather than jump.
        Assert.True(hips.localPosition.x > 0f && hips.localPosition.x < 1f);
        Engine.Run(3f);
        Assert.True(hips.localPosition == new Vector3(1f, 2f, 0f));
        Assert.True(hips.localRotation == Quaternion.Euler(0f, 90f, 0f));
        Assert.True(hips.localScale == new Vector3(2f, 2f, 2f));
        Assert.True(spine.localPosition == new Vector3(0f, 1f, 1f));
        hips.parent.localPosition = Vector3.forward;
        b.SetActive(true);
        Engine.Run(3f);
        // The armature's own offset survives pose B. Spine is not in B and returns to its rest
        // position.
        Assert.True(hips.localPosition == new Vector3(0f, 3f, 0f) && hips.parent.localPosition == Vector3.forward);
        Assert.True(spine.localPosition == Vector3.up);
        b.SetActive(false);
        Engine.Run(3f);
        // With no pose active, the bones ease back to their rest values.
        Assert.True(hips.localPosition == Vector3.up && hips.localScale == Vector3.one);
        Assert.True(hips.localRotation == Quaternion.identity);
        // Three pose changes play three sounds. Each sound is drawn from the list, with volume and
        // pitch inside the configured ranges.
        Assert.Equal(3, source.played.Count);
        foreach (var (clip, volume, pitch) in source.played)
        {
            Assert.Contains(clip, m.transitionSounds);
            Assert.InRange(volume, m.minVolume, m.maxVolume);
            Assert.InRange(pitch, m.minPitch, m.maxPitch);
        }
    }

    [Fact]
    public void MimickerKeepsTheNewestPoseWhenTwoAreOn()
    {
        var (m, hips, _, a, b) = Rig();
        b.SetActive(true);
        Frames(1);
        a.SetActive(true);
        Frames(1);
        // Turning a second pose on switches the one already on off, and the newest pose is the one
        // the bones reach.
        Assert.False(b.activeSelf);
        b.SetActive(true);
        Frames(1);
        Assert.False(a.activeSelf);
        Assert.True(b.activeSelf);
        Engine.Run(3f);
        Assert.True(hips.localPosition == new Vector3(0f, 3f, 0f));
    }

    [Fact]
    public void MimickerSteppedWritesBonesOnlyAtEachStep()
    {
        var (m, hips, _, a, _) = Rig();
        m.useSteppedAnimation = true;
        m.stepsPerSecond = 8f;
        a.SetActive(true);
        var shown = new List<float>();
        for (int i = 0; i < 4; i++)
        {
            // Frames of 1/16 s at 8 steps per second. The first frame shows no change, and after
            // that the bones change only every second frame.
            Engine.Frame(1f / 16f);
            shown.Add(hips.localPosition.x);
        }
        Assert.Equal(0f, shown[0]);
        Assert.True(shown[1] > 0f);
        Assert.Equal(shown[1], shown[2]);
        Assert.True(shown[3] > shown[2]);
    }

    static (NPCWaypointGuide, GameObject player, GameObject idle, GameObject walk) Guide(Vector3 at, params Vector3[] points)
    {
        NPCWaypointGuide g = null;
        GameObject player = null, idle = null, walk = null;
        Scene(() =>
        {
            // The player stays at the origin unless a check moves it.
            player = new GameObject("Hero") { tag = "Player" };
            g = Add<NPCWaypointGuide>("Guide");
            g.transform.position = at;
            idle = Child("Idle", g.transform, Vector3.zero);
            walk = Child("Walk", g.transform, Vector3.zero);
            g.idleModel = idle; g.walkModel = walk;
            // Each waypoint starts with empty switch arrays, so the checks fill in only what they
            // need.
            g.waypoints = new NPCWaypoint[points.Length];
            for (int i = 0; i < points.Length; i++)
                g.waypoints[i] = new NPCWaypoint
                {
                    point = Child("P" + i, null, points[i]).transform,
                    objectsToActivate = new GameObject[0], objectsToDeactivate = new GameObject[0]
                };
        });
        return (g, player, idle, walk);
    }

    [Fact]
    public void GuideWalksItsWaypointsSwitchingObjectsOnceAndStandsAtTheEnd()
    {
        // The points are 3 m ahead and then 3 m to the right. At 0.5 s the guide is at z 1.5, so
        // it walks 3 m per second.
        var (g, _, idle, walk) = Guide(Vector3.zero, new Vector3(0f, 0f, 3f), new Vector3(3f, 0f, 3f));
        GameObject gate = Inactive("Gate"), wall = new GameObject("Wall");
        // The null entry must be tolerated alongside the gate.
        g.waypoints[0].objectsToActivate = new[] { gate, null };
        g.waypoints[0].objectsToDeactivate = new[] { wall };
        Engine.Run(0.5f);
        Assert.True(walk.activeSelf && !idle.activeSelf);
        Assert.Equal(1.5f, g.transform.position.z, 1);
        Assert.False(gate.activeSelf);
        Engine.Run(0.6f);
        Assert.True(gate.activeSelf);
        Assert.False(wall.activeSelf);
        // The gate is switched off again by hand and stays off, so the first waypoint's objects
        // are switched only once.
        gate.SetActive(false);
        Engine.Run(1.5f);
        Assert.False(gate.activeSelf);
        Assert.True(idle.activeSelf && !walk.activeSelf);
        // At the end the guide shows the idle model within 0.2 m of the last point, facing +x.
        Assert.True(Vector3.Distance(g.transform.position, new Vector3(3f, 0f, 3f)) < 0.2f);
        Assert.True(g.transform.forward.x > 0.99f);
    }

    [Fact]
    public void GuideWaitsFacingAFarPlayerAndResumesOnlyWhenCloseAndAfterTheMinimumWait()
    {
        var (g, player, idle, walk) = Guide(new Vector3(0f, 0f, 9f), new Vector3(0f, 0f, 30f));
        // With the player 9 m away, the guide soon stands idle facing it along -z.
        Engine.Run(0.35f);
        Assert.True(idle.activeSelf && !walk.activeSelf);
        Assert.True(g.transform.rotation == Quaternion.LookRotation(Vector3.back));
        // 5 m away but before the minimum wait has run, it stays idle.
        player.transform.position = new Vector3(0f, 0f, 4f);
        Engine.Run(0.1f);
        Assert.True(idle.activeSelf);
        player.transform.position = new Vector3(0f, 0f, 2f);
        // After the wait but 7 m away, it stays idle and has not moved from z 9.
        Engine.Run(0.4f);
        Assert.True(idle.activeSelf);
        Assert.Equal(9f, g.transform.position.z);
        // The player is 5 m away horizontally and 5 m higher, and the guide resumes walking, so
        // the height difference does not keep it waiting.
        player.transform.position = new Vector3(0f, 5f, 4f);
        Frames(1);
        Assert.True(walk.activeSelf && !idle.activeSelf);
        Assert.True(g.transform.position.z > 9f);
    }
}
