/*
 * Checks a third-person player, its orbiting camera, camera shake, trigger zones, interactables
 * and cursor locking by building small scenes, pressing keys, moving the mouse and stepping
 * frames, then asserting positions, sounds, animator values and prompt state. Most player checks
 * start from OnFloor. Pace, Abilities and CameraAt each reduce a run of frames to one measure that
 * a test compares exactly. OnFloor and Fires share the static scenes counter so that each scene
 * they build gets its own name. Box is the collider factory behind floors, walls, zones and
 * interactables.
 */
using System;
using UnityEngine;
using Xunit;

public class PhysicsTests : EngineTest
{
    /// <summary>
    /// Whether the box gets a MeshRenderer is what the camera-wall checks use to tell visible
    /// blockers from invisible ones.
    /// </summary>
    static BoxCollider Box(string name, Vector3 at, Vector3 size, bool visible = true)
    {
        var box = Add<BoxCollider>(name);
        box.transform.position = at;
        box.size = size;
        if (visible) box.gameObject.AddComponent<MeshRenderer>();
        return box;
    }

    // A player standing (or held higher) over a floor whose top is at y 0, with a rig animator and its
    // camera under it, 4 m behind the pivot (0, 1.6, 0).
    static ThirdPersonController OnFloor(float height = 0f, Action<Camera> build = null)
    {
        // Assigned inside the Scene callback, so it is declared here and returned once Scene has
        // run.
        ThirdPersonController p = null;
        Scene(() =>
        {
            // A box 1 m thick centred at y -0.5 has its top at y 0, so a player at y 1 is at rest,
            // which is the height later assertions expect.
            Box("Floor", new Vector3(0, -0.5f, 0), new Vector3(100, 1, 100));
            p = Add<ThirdPersonController>("Player");
            p.tag = "Player";
            p.transform.position = new Vector3(0, 1 + height, 0);
            // Making the Animator a child of the player lets GetComponentInChildren<Animator> find
            // it.
            new GameObject("Rig").AddComponent<Animator>().transform.parent = p.transform;
            p.playerCamera = Add<Camera>("Camera");
            p.playerCamera.tag = "MainCamera";
            p.playerCamera.transform.parent = p.transform;
            p.playerCamera.transform.position = new Vector3(0, 1.6f + height, -4);
            // Runs inside the same scene callback after the camera is placed, so callers can add a
            // head, a boom, a shake or a zone to this scene.
            build?.Invoke(p.playerCamera);
        }, "Scene" + scenes++);
        return p;
    }

    static int scenes;
    static Vector3 Pos(Component c) => c.transform.position;
    /// <summary>
    /// Passes only when the two points are less than 1 mm apart.
    /// </summary>
    static void Near(Vector3 expected, Vector3 actual) => Assert.True(Vector3.Distance(expected, actual) < 0.001f);

    // The distance walked and the footsteps heard in a second, after a second to reach full pace.
    static (float, int) Pace(ThirdPersonController p)
    {
        // The played list is captured once, so the counts read later include sounds added after
        // this line.
        var steps = p.GetComponent<AudioSource>().played;
        Frames(60);
        float z = Pos(p).z;
        int n = steps.Count;
        Frames(60);
        // Rounding to 2 decimals lets callers compare the tuple exactly, for example (5f, 2).
        return ((float)Math.Round(Pos(p).z - z, 2), steps.Count - n);
    }

    [Fact]
    public void PlayerWalksSprintsCoastsTurnsAndStopsAtAWall()
    {
        var p = OnFloor();
        Box("Wall", new Vector3(0, 1, 40), new Vector3(100, 10, 1));
        p.footstepSounds = new[] { new AudioClip("step") };
        p.walkStepInterval = 0.49f;
        p.sprintStepInterval = 0.24f;
        Animator anim = p.GetComponentInChildren<Animator>();
        // A few frames let the player settle on the floor before any input.
        Frames(5);
        Engine.Press(KeyCode.W);
        // At 0.49 s per step one second holds 2 steps (1 / 0.49 ≈ 2.04), and at 0.24 s the sprint
        // below holds 4 (≈ 4.17).
        Assert.Equal((5f, 2), Pace(p));
        Assert.Equal(1f, anim.GetFloat("Speed"), 0.01f);
        // While walking, the camera trails 4.25 m behind the player at pivot height, which is 0.25
        // m farther back than its 4 m at rest.
        Near(new Vector3(0, 1.6f, Pos(p).z - 4.25f), Pos(p.playerCamera));
        Engine.Press(KeyCode.LeftShift);
        Assert.Equal((10f, 4), Pace(p));
        Assert.Equal(2f, anim.GetFloat("Speed"));
        Assert.Equal(72f, p.playerCamera.fieldOfView, 0.01f);

        Engine.Release(KeyCode.W);
        Engine.Release(KeyCode.LeftShift);
        float z = Pos(p).z;
        Frames(60);
        // With the keys released, the player coasts 0.4 to 0.5 m in a second and then stays still
        // for 10 frames.
        Assert.InRange(Pos(p).z - z, 0.4f, 0.5f);
        z = Pos(p).z;
        Frames(10);
        Assert.Equal(z, Pos(p).z);

        float x = Pos(p).x;
        Engine.Press(KeyCode.D);
        Frames(60);
        Engine.Release(KeyCode.D);
        // Holding D for 60 frames leaves the player facing +x (yaw 90) and more than 3 m along x.
        Assert.Equal(90f, p.transform.eulerAngles.y, 0.5f);
        Assert.True(Pos(p).x > x + 3);

        Engine.Press(KeyCode.W);
        Frames(300);
        // The wall's near face is at z 39.5, and 300 frames is enough to reach it, so the player
        // is expected to stop with its position at z 39.
        Assert.Equal(39f, Pos(p).z, 0.001f);
    }

    [Fact]
    public void PlayerJumpsToJumpHeightAndLands()
    {
        var p = OnFloor();
        p.landSound = new AudioClip("land");
        Animator anim = p.GetComponentInChildren<Animator>();
        Frames(5);
        var sounds = p.GetComponent<AudioSource>().played;
        // Triggers and sounds recorded while the player settled are cleared, so only those from
        // the jump are counted.
        anim.triggers.Clear();
        sounds.Clear();
        Engine.Press(KeyCode.Space);
        Engine.Frame();
        Assert.Equal(new[] { "Jump" }, anim.triggers);
        float top = 0;
        // Records the highest y over 90 frames, which covers the whole jump.
        for (int i = 0; i < 90; i++, Engine.Frame()) top = Math.Max(top, Pos(p).y);
        Assert.Equal(1f + p.jumpHeight, top, 0.1f);
        // After landing, the player is back at rest height and exactly one Land trigger and one
        // land sound were recorded.
        Assert.Equal(1f, Pos(p).y, 0.001f);
        Assert.Equal(new[] { "Land" }, anim.triggers);
        Assert.Equal("land", Assert.Single(sounds).clip.name);
    }

    // Whether Space, pressed the given number of frames after the floor vanishes, still jumps.
    static bool JumpsAfterFloorGoes(int frames)
    {
        var p = OnFloor();
        Frames(5);
        // Deactivating the floor starts the player falling, so frames is how long it has been
        // airborne.
        GameObject.Find("Floor").SetActive(false);
        Frames(frames);
        float y = Pos(p).y;
        Tap(KeyCode.Space);
        Frames(5);
        // The jump counts only if it overcomes the fall and lifts the player above the y recorded
        // before Space.
        return Pos(p).y > y;
    }

    // Whether Space, pressed while falling from 3 m as the player passes the given height, jumps on landing.
    static bool JumpsWhenPressedAt(float height)
    {
        // A height of 3 starts the player at y 4, 3 m above its resting y of 1.
        var p = OnFloor(3);
        while (Pos(p).y > 1 + height) Engine.Frame();
        Tap(KeyCode.Space);
        while (Pos(p).y > 1.001f) Engine.Frame();
        Frames(10);
        // Ten frames after touching down, a player above y 1.2 has jumped on landing.
        return Pos(p).y > 1.2f;
    }

    [Fact]
    public void JumpKeepsCoyoteTimeAndBuffersAnEarlyPress()
    {
        // Six frames after the floor goes is within the grace period and fifteen is past it. A
        // press 0.3 m above the floor is buffered, and one 2 m above is not.
        Assert.True(JumpsAfterFloorGoes(6));
        Assert.False(JumpsAfterFloorGoes(15));
        Assert.True(JumpsWhenPressedAt(0.3f));
        Assert.False(JumpsWhenPressedAt(2f));
    }

    // Sprint speed held for a second, whether Space jumps and whether the mouse turns the camera.
    static string Abilities(Action<ThirdPersonController> setup)
    {
        var p = OnFloor();
        setup(p);
        Frames(5);
        Engine.Press(KeyCode.W);
        Engine.Press(KeyCode.LeftShift);
        // Only the distance is kept. The player has sprinted for 2 s by the time it is measured.
        float speed = Pace(p).Item1;
        Tap(KeyCode.Space);
        // Read right after the tap, so the jump has to lift the player at once.
        bool jumped = Pos(p).y > 1.01f;
        Engine.MoveMouse(30, 0);
        Engine.Frame();
        // For example "10 True True" means sprint pace, a jump and a camera turned by more than 1
        // degree.
        return $"{speed:0} {jumped} {p.playerCamera.transform.eulerAngles.y > 1}";
    }

    [Fact]
    public void BlockerObjectsAndSwitchesStopWhatTheyName()
    {
        // The freeze object stops everything. The movement blocker also stops the jump but not the
        // camera. Without sprint the pace is 5 m, and the jump blocker leaves the pace at 10.
        Assert.Equal("0 False False", Abilities(p => p.totalFreezeObject = new GameObject()));
        Assert.Equal("0 False True", Abilities(p => p.disableMovementObject = new GameObject()));
        Assert.Equal("5 True True", Abilities(p => p.disableSprintObject = new GameObject()));
        Assert.Equal("10 False True", Abilities(p => p.disableJumpObject = new GameObject()));
        Assert.Equal("5 False True", Abilities(p => { p.canSprint = false; p.canJump = false; }));
    }

    [Fact]
    public void MouseOrbitsTheCameraAroundThePivot()
    {
        Transform head = null;
        var p = OnFloor(0, cam =>
        {
            head = new GameObject("Head").transform;
            // The head is a child of the player and is 2 m to the side of and 0.4 m above the
            // camera's pivot height.
            head.parent = cam.transform.parent;
            head.position = new Vector3(2, 2, 0);
        });
        p.cameraPivotTarget = head;
        Engine.Frame();
        Transform cam = p.playerCamera.transform;
        // After one frame the controller has detached the camera from the player.
        Assert.Null(cam.parent);
        Engine.MoveMouse(30, 0);
        Engine.Frame();
        // A mouse move of 30 is expected to yaw the camera by 50 degrees.
        Assert.Equal(50f, cam.eulerAngles.y, 0.01f);
        // The camera started at (0, 1.6, -4), which is (-2, -0.4, -4) from the head at (2, 2, 0).
        // The expected position is that offset rotated 50 degrees about y around the head.
        Near(head.position + Quaternion.Euler(0, 50, 0) * new Vector3(-2, -0.4f, -4), cam.position);
        Engine.MoveMouse(0, -120);
        Engine.Frame();
        // A large downward move leaves the pitch at 89.5 degrees.
        Assert.Equal(89.5f, cam.eulerAngles.x, 0.01f);
    }

    // The camera's distance from the pivot with a wall set up across the 4 m between them.
    static void CameraAt(float distance, Action<ThirdPersonController> setup)
    {
        var p = OnFloor();
        setup(p);
        Frames(2);
        // (0, 1.6, 0) is the pivot that OnFloor puts 4 m in front of the camera.
        Assert.Equal(distance, Vector3.Distance(Pos(p.playerCamera), new Vector3(0, 1.6f, 0)), 0.001f);
    }

    /// <summary>
    /// A 10 × 10 m slab 0.2 m thick at pivot height, crossing the line from the pivot to the camera
    /// at the given z.
    /// </summary>
    static BoxCollider Wall(float z, bool visible = true) => Box("Wall", new Vector3(0, 1.6f, z), new Vector3(10, 10, 0.2f), visible);

    [Fact]
    public void VisibleWallsPullTheCameraInAndOthersLetItPass()
    {
        // A wall at z -2 has its pivot-side face 1.9 m away, and the camera is expected at 1.7 m.
        // A wall at z -0.5 still leaves it at 0.8 m.
        CameraAt(1.7f, p => Wall(-2));
        CameraAt(0.8f, p => Wall(-0.5f));
        // No renderer, a disabled renderer, layer 2 (Unity's Ignore Raycast layer) or being
        // parented under the player each leave the camera at 4 m.
        CameraAt(4f, p => Wall(-2, false));
        CameraAt(4f, p => Wall(-2).GetComponent<Renderer>().enabled = false);
        CameraAt(4f, p => Wall(-2).gameObject.layer = 2);
        CameraAt(4f, p => Wall(-2).transform.parent = p.transform);
        // With ignoreInvisibleObjects off, a wall without a renderer blocks the camera like a
        // visible one.
        CameraAt(1.7f, p => { p.ignoreInvisibleObjects = false; Wall(-2, false); });
    }

    [Fact]
    public void SetPlayerControlActiveDeactivatesAndResetsThePlayer()
    {
        var p = OnFloor();
        Animator anim = p.GetComponentInChildren<Animator>();
        Engine.Press(KeyCode.W);
        Frames(30);
        Engine.Release(KeyCode.W);
        p.SetPlayerControlActive(false);
        Assert.False(p.gameObject.activeSelf);
        // Speed reads 0 even though the player was walking just before.
        Assert.Equal(0f, anim.GetFloat("Speed"));
        p.SetPlayerControlActive(true);
        Assert.True(p.gameObject.activeSelf);
        // Reactivating rebinds the animator exactly once. With W released, the player then holds
        // its position for the next frame.
        Assert.Equal(1, anim.rebindCount);
        Vector3 at = Pos(p);
        Engine.Frame();
        Assert.Equal(at, Pos(p));
    }

    static CameraShake Shake(float duration, float decrease = 1f, bool playOnEnable = true)
    {
        CameraShake shake = null;
        Scene(() =>
        {
            shake = Add<CameraShake>("Shake");
            Add<PauseManager>("Pause");
            Add<Camera>("Camera").tag = "MainCamera";
            // The camera starts at (1, 2, 3), which Offset subtracts.
            GameObject.Find("Camera").transform.position = new Vector3(1, 2, 3);
            shake.shakeDuration = duration;
            shake.decreaseFactor = decrease;
            // All fields are set inside the scene callback, before any frame runs.
            shake.playOnEnable = playOnEnable;
        });
        return shake;
    }

    static Vector3 Offset() => Camera.main.transform.position - new Vector3(1, 2, 3);

    [Fact]
    public void EnabledShakeJigglesTheCameraAndPutsItBack()
    {
        var shake = Shake(1f, 2f);
        float most = 0;
        // Other movement of the camera, here a rise each frame, is kept under the shake.
        Vector3 moved = Vector3.zero;
        // Each frame the camera is also raised 0.01 m. moved keeps the total, so the shake offset
        // is measured apart from that rise.
        for (int i = 0; i < 28; i++, Engine.Frame())
        {
            Assert.InRange((Offset() - moved).magnitude, 0, 0.7f);
            // Movement along z is held to 15% of the 0.7 bound, which is 0.105.
            Assert.InRange(Math.Abs(Offset().z), 0, 0.7f * 0.15f);
            most = Math.Max(most, (Offset() - moved).magnitude);
            moved += Vector3.up * 0.01f;
            Camera.main.transform.position += Vector3.up * 0.01f;
        }
        Assert.True(shake.enabled);
        // The shake is still on after 28 frames and has moved the camera by more than 0.1 m.
        Assert.True(most > 0.1f);
        Frames(4);
        // Four frames later it has ended by itself.
        Assert.False(shake.enabled);
        // Once the shake ends, the camera sits exactly at the accumulated rise, with no shake
        // offset left.
        Near(moved, Offset());
        Camera.main.transform.position += Vector3.up;
        shake.enabled = true;
        // Enabling a finished shake turns it straight off, and the 1 m move just made is kept.
        Assert.False(shake.enabled);
        Near(moved + Vector3.up, Offset());
    }

    [Fact]
    public void ShakeWaitsForPlayShakeWhenOffOrPlayedAndNeverRunsWhilePaused()
    {
        // With playOnEnable false the shake stays off and does not move the camera until PlayShake
        // is called.
        var shake = Shake(0.1f, 1f, false);
        Frames(3);
        Assert.False(shake.enabled);
        Assert.Equal(Vector3.zero, Offset());
        shake.PlayShake();
        Engine.Frame();
        Assert.NotEqual(Vector3.zero, Offset());
        Frames(10);
        // After its 0.1 s has run out, enabling the shake directly ends it within a frame and
        // returns the camera to its start.
        shake.enabled = true;
        Engine.Frame();
        Assert.False(shake.enabled);
        Near(Vector3.zero, Offset());

        // While paused, PlayShake does not move the camera. The offset appears on unpausing.
        Tap(KeyCode.Escape);
        shake.PlayShake();
        Frames(3);
        Near(Vector3.zero, Offset());
        Tap(KeyCode.Escape);
        Assert.NotEqual(Vector3.zero, Offset());
    }

    [Fact]
    public void ShakeOfThePlayersCameraFollowsTheControllersPose()
    {
        // A direct child of the player, which the controller unparents, then one under a boom, which stays parented.
        foreach (bool boom in new[] { false, true })
        {
            CameraShake shake = null;
            // The shake is added inside the build callback, so it lives in the player's scene.
            var p = OnFloor(0, cam =>
            {
                if (boom)
                {
                    Transform arm = new GameObject("Camera Boom").transform;
                    arm.parent = cam.transform.parent;
                    arm.localPosition = Vector3.zero;
                    cam.transform.parent = arm;
                }
                shake = cam.gameObject.AddComponent<CameraShake>();
                // A shake amount of 0.1 is why each frame's offset must stay within 0.11.
                shake.shakeAmount = 0.1f;
                shake.playOnEnable = false;
            });
            Engine.Press(KeyCode.W);
            // After a second of walking the controller holds the camera 4.25 m behind the player.
            Frames(60);
            shake.PlayShake();
            float most = 0;
            for (int i = 0; i < 30; i++)
            {
                Engine.Frame();
                // The distance from where the controller places the camera while walking.
                float off = Vector3.Distance(Pos(shake), new Vector3(0, 1.6f, Pos(p).z - 4.25f));
                Assert.InRange(off, 0, 0.11f);
                most = Math.Max(most, off);
            }
            Assert.True(most > 0.02f);
            Frames(40);
            Assert.False(shake.enabled);
            Near(new Vector3(0, 1.6f, Pos(p).z - 4.25f), Pos(shake));
            // Only the camera under the boom keeps a parent. The direct child has been detached.
            Assert.Equal(boom, shake.transform.parent != null);
        }
    }

    static TriggerScript Zone(Vector3 at, Vector3 size)
    {
        // The zone is an invisible trigger box with a TriggerScript on it.
        var box = Box("Zone", at, size, false);
        box.isTrigger = true;
        return box.gameObject.AddComponent<TriggerScript>();
    }

    [Fact]
    public void PlayerWalkingIntoTriggerZoneFiresItOnce()
    {
        TriggerScript zone = null;
        GameObject on = null, off = null;
        var p = OnFloor(0, cam =>
        {
            // The zone is centred at z 5 and is 2 m deep, so its near face is at z 4.
            zone = Zone(new Vector3(0, 1, 5), new Vector3(4, 2, 2));
            zone.soundToPlay = new AudioClip("chime");
            on = Inactive("On");
            off = new GameObject("Off");
            zone.objectsToEnable.Add(new TriggerTarget { targetObject = on, delay = 2f });
            zone.objectsToDisable.Add(new TriggerTarget { targetObject = off, delay = 0.2f });
            // overrideEnableDelays with a global enable delay of 0.5 replaces the 2 s delay on
            // "On". The disable entry keeps its own 0.2 s.
            zone.overrideEnableDelays = true;
            zone.globalDelayEnables = 0.5f;
        });
        int fired = 0;
        zone.onTrigger += () => fired++;
        Engine.Press(KeyCode.W);
        // Runs up to 120 frames and stops on the first fire.
        for (int i = 0; i < 120 && fired == 0; i++) Engine.Frame();
        // The zone fires with the player still short of the near face at z 4.
        Assert.InRange(Pos(p).z, 3.5f, 3.9f);
        Assert.Equal("chime", Assert.Single(zone.GetComponent<AudioSource>().played).clip.name);
        // At 0.3 s "Off" has switched after its 0.2 s, but "On" is still waiting for its 0.5 s.
        Engine.Run(0.3f);
        Assert.False(off.activeSelf);
        Assert.False(on.activeSelf);
        Engine.Run(0.25f);
        Assert.True(on.activeSelf);
        Engine.Run(2f);
        // Walking on for 2 s more does not fire the zone again.
        Assert.Equal(1, fired);
    }

    // How often the zone fires for a mover with the tag that enters, stays 5 physics steps, leaves and
    // comes back for 5 more.
    static int Fires(bool once, string tag)
    {
        TriggerScript zone = null;
        CharacterController mover = null;
        Scene(() =>
        {
            // A 2 m cube centred at z 5, so it spans z 4 to 6.
            zone = Zone(new Vector3(0, 0, 5), Vector3.one * 2);
            zone.triggerOnce = once;
            mover = Add<CharacterController>("Mover");
            mover.tag = tag;
        }, "Scene" + scenes++);
        int fired = 0;
        zone.onTrigger += () => fired++;
        // The mover's z goes 5, 10 and back to 5, running five 0.02 s steps at each position.
        foreach (float z in new[] { 5f, 5f, -5f })
        {
            mover.Move(new Vector3(0, 0, z));
            Frames(5, 0.02f);
        }
        return fired;
    }

    [Fact]
    public void TriggerFiresOnceOrOnEachEntryAndOnlyForThePlayer()
    {
        // triggerOnce gives 1 fire, repeated entry gives 2, and an untagged mover gives 0.
        Assert.Equal(1, Fires(true, "Player"));
        Assert.Equal(2, Fires(false, "Player"));
        Assert.Equal(0, Fires(false, "Untagged"));
    }

    // A player at the origin, the main camera there looking along +z, and a hidden fading prompt.
    static Transform Viewer()
    {
        new GameObject("Player").tag = "Player";
        // The prompt starts hidden with alpha 0.
        Add<CanvasGroup>("InteractUI").alpha = 0;
        var cam = Add<Camera>("Camera");
        cam.tag = "MainCamera";
        return cam.transform;
    }

    static InteractorScript Interactable(Vector3 at, float size = 1f)
    {
        // The box has no renderer, so the only visible change is the prompt.
        var box = Box("Thing", at, Vector3.one * size, false);
        return box.gameObject.AddComponent<InteractorScript>();
    }

    [Fact]
    public void NearAndAimedInteractableShowsThePromptAndInteractsOnE()
    {
        InteractorScript thing = null;
        GameObject on = null, off = null;
        Scene(() =>
        {
            Viewer();
            Add<PauseManager>("Pause");
            // The box is 3 m straight ahead of the camera.
            thing = Interactable(new Vector3(0, 0, 3));
            thing.soundToPlay = new AudioClip("click");
            thing.interactOnce = true;
            on = Inactive("On");
            off = new GameObject("Off");
            thing.objectsToEnable.Add(new TriggerTarget { targetObject = on, delay = 0.5f });
            thing.objectsToDisable.Add(new TriggerTarget { targetObject = off });
        });
        var prompt = GameObject.Find("InteractUI").GetComponent<CanvasGroup>();
        Transform player = GameObject.Find("Player").transform;
        int used = 0;
        thing.onInteract += () => used++;
        Frames(2);
        // After 2 frames the alpha is 8/60, so the prompt fades in instead of appearing at once.
        Assert.Equal(8f / 60, prompt.alpha, 0.001f);
        Assert.True(prompt.blocksRaycasts);
        Frames(10);
        Assert.Equal(1f, prompt.alpha);

        // Moving only the player back 2 m hides the prompt and stops it blocking raycasts, so
        // nearness is measured from the player.
        player.position = new Vector3(0, 0, -2);
        Frames(10);
        Assert.Equal(0f, prompt.alpha);
        Assert.False(prompt.blocksRaycasts);
        player.position = Vector3.zero;
        Frames(10);
        Assert.Equal(1f, prompt.alpha);

        // E pressed while paused does nothing.
        Tap(KeyCode.Escape);
        Tap(KeyCode.E);
        Tap(KeyCode.Escape);
        Assert.Equal(0, used);
        Tap(KeyCode.E);
        // With interactOnce set, the second press is ignored.
        Tap(KeyCode.E);
        Assert.Equal(1, used);
        Assert.Equal("click", Assert.Single(thing.GetComponent<AudioSource>().played).clip.name);
        // "Off" has no delay and switches during the press. "On" waits 0.5 s, and the spent
        // interactor leaves the prompt hidden.
        Assert.False(off.activeSelf);
        Assert.False(on.activeSelf);
        Frames(30);
        Assert.True(on.activeSelf);
        Assert.Equal(0f, prompt.alpha);
    }

    [Fact]
    public void SharedPromptStaysWhileAnyClaimsAndAimNeedsTheThreshold()
    {
        InteractorScript left = null, side = null;
        GameObject plain = null;
        Transform cam = null;
        Scene(() =>
        {
            cam = Viewer();
            left = Interactable(new Vector3(-0.5f, 0, 2));
            Interactable(new Vector3(0.5f, 0, 2));
            // A tiny box 1 m to the camera's right that uses its own prompt object, plain.
            side = Interactable(new Vector3(1, 0, 0), 0.02f);
            plain = Inactive("Plain");
            side.useSpecificInteractUI = true;
            side.specificInteractUI = plain;
            side.interactionAimAngle = 0.7f;
            var spent = Interactable(new Vector3(-2, 0, 0));
            spent.interactOnce = true;
            spent.useSpecificInteractUI = true;
            spent.specificInteractUI = plain;
        });
        var prompt = GameObject.Find("InteractUI").GetComponent<CanvasGroup>();
        Frames(10);
        Assert.Equal(1f, prompt.alpha);
        // Disabling one of the two front interactables leaves the prompt up, because the other
        // still claims it.
        left.enabled = false;
        Frames(10);
        Assert.Equal(1f, prompt.alpha);
        // At yaw 135 the camera looks along (0.707, 0, -0.707), 45 degrees from the box at (1, 0,
        // 0). That gives a dot of about 0.707, which passes a threshold of 0.7 but not 0.72.
        cam.rotation = Quaternion.Euler(0, 135, 0);
        Frames(10);
        Assert.Equal(0f, prompt.alpha);
        Assert.True(plain.activeSelf);
        side.interactionAimAngle = 0.72f;
        Engine.Frame();
        Assert.False(plain.activeSelf);

        // A spent interactor leaves the plain prompt it shared to the one aimed at now.
        cam.rotation = Quaternion.Euler(0, 270, 0);
        // At yaw 270 the camera faces the spent interactor at (-2, 0, 0), and E uses it up.
        Tap(KeyCode.E);
        cam.rotation = Quaternion.Euler(0, 135, 0);
        side.interactionAimAngle = 0.7f;
        Frames(2);
        Assert.True(plain.activeSelf);
    }

    [Fact]
    public void CursorLockToggleAppliesTheFieldAndSetLocked()
    {
        CursorLockToggle toggle = null;
        Scene(() => toggle = Add<CursorLockToggle>("Cursor"));
        Engine.Frame();
        // After one frame the cursor is locked and hidden.
        Assert.Equal((CursorLockMode.Locked, false), (Cursor.lockState, Cursor.visible));
        // Engine.Set assigns the named field directly.
        Engine.Set(toggle, "hideCursorWhenLocked", false);
        toggle.SetLocked(false);
        Assert.Equal((CursorLockMode.None, true), (Cursor.lockState, Cursor.visible));
        Engine.Set(toggle, "lockCursor", true);
        // Setting lockCursor does nothing until the next frame. It then locks the cursor but
        // leaves it visible, because hideCursorWhenLocked is now false.
        Assert.Equal(CursorLockMode.None, Cursor.lockState);
        Engine.Frame();
        Assert.Equal((CursorLockMode.Locked, true), (Cursor.lockState, Cursor.visible));
    }
}
