/*
 * Exercises DialogueManager by building a scene in code, driving it with simulated key taps and
 * frames, and asserting on the tagged UI it fills. Build creates the box, its tagged text, name
 * and end-marker children and the manager, and loads the lines that L makes. Every test calls
 * Build inside Scene and runs one frame before touching any trigger, so the box starts hidden.
 * Read finishes a line with two Space presses. The tests cover how lines begin, chain and queue,
 * how they freeze the player, how they type with sound, and how they halt while the game is
 * paused.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Line = DialogueManager.DialogueLine;
using Event = DialogueManager.DialogueEvent;

public class DialogueTests : EngineTest
{
    /// <summary>
    /// Set by Build and read by the tests: the box root, and the end marker that appears once a
    /// line's text is complete.
    /// </summary>
    GameObject box, end;
    /// <summary>
    /// The tagged text the line is typed into, and the tagged speaker label.
    /// </summary>
    Text text, label;
    DialogueManager dm;

    /// <summary>
    /// Shorthand for a line. By default it waits for its own trigger (standalone) and has an empty
    /// speaker, which the typing test shows is displayed as "???".
    /// </summary>
    static Line L(string text, GameObject trigger = null, bool standalone = true, string speaker = "") =>
        new Line { lineText = text, triggerObject = trigger, isStandalone = standalone, speakerName = speaker };

    // The dialogue box as a scene holds it: a tagged box with tagged text, name and end marker, and the manager.
    DialogueManager Build(params Line[] lines)
    {
        // The box is made first because Part parents every tagged piece under it, so hiding the
        // box hides them all.
        box = new GameObject("Box") { tag = "DialogueUI" };
        text = Part<Text>("DialogueText");
        label = Part<Text>("DialogueName");
        end = Part<Transform>("DialogueEnd").gameObject;
        // The manager sits on its own object, not on the box, and its lines are in place before
        // any frame runs.
        dm = Add<DialogueManager>("Dialogue");
        dm.dialogueLines.AddRange(lines);
        return dm;
    }

    T Part<T>(string tag) where T : Component
    {
        // Each piece gets a tag equal to its object name, and that tag is how the manager's UI
        // lookup is exercised.
        T c = new GameObject(tag) { tag = tag }.AddComponent<T>();
        c.transform.parent = box.transform;
        return c;
    }

    // Skips the typing of the showing line, checks its text, then advances.
    void Read(string line)
    {
        Tap(KeyCode.Space);
        Assert.Equal(line, text.text);
        // The second Space advances. The extra frame lets the next chained or queued line start,
        // or the box close, before the caller asserts.
        Tap(KeyCode.Space);
        Engine.Frame();
    }

    [Fact]
    public void LinesStartByInteractTriggerScriptZoneAndActivation()
    {
        GameObject npc = null, wake = null;
        CharacterController player = null;
        // The player starts at the origin with the Npc two units along z, close enough for the E
        // press to start its line. The Gate has a trigger collider with TriggerScript, while the
        // Zone is a plain collider with no script; they sit ten and twenty units along x.
        Scene(() =>
        {
            Add<Camera>("Camera").tag = "MainCamera";
            player = Add<CharacterController>("Player");
            player.tag = "Player";
            npc = new GameObject("Npc", typeof(BoxCollider), typeof(InteractorScript));
            npc.transform.position = new Vector3(0, 0, 2);
            var gate = new GameObject("Gate", typeof(BoxCollider), typeof(TriggerScript));
            gate.GetComponent<BoxCollider>().isTrigger = true;
            gate.transform.position = new Vector3(10, 0, 0);
            var zone = new GameObject("Zone", typeof(BoxCollider));
            zone.transform.position = new Vector3(20, 0, 0);
            wake = Inactive("Wake");
            Build(L("Talk", npc), L("Gate", gate), L("Zone", zone), L("Wake", wake));
        });
        Engine.Frame();
        Assert.False(box.activeSelf);
        Tap(KeyCode.E);
        Read("Talk");
        // Gate is standalone, so after Talk the box closes and waits for the player to reach the
        // gate.
        Assert.False(box.activeSelf);
        player.Move(new Vector3(10, 0, 0));
        // Two frames let the moved controller's contact with the gate register before Read presses
        // Space.
        Frames(2);
        Read("Gate");
        player.Move(new Vector3(10, 0, 0));
        Frames(2);
        // The zone's collider is not a trigger, yet walking into it still starts its line.
        Read("Zone");
        // No frame is run in between: the frame of Read's first tap starts the Wake line, and the
        // same press shows it whole.
        wake.SetActive(true);
        Read("Wake");
        Assert.False(box.activeSelf);
    }

    [Fact]
    public void StartFindsTaggedUiInactiveOrMisspeltWarnsForMissingAndHidesBox()
    {
        GameObject a = null;
        Text t = null;
        Scene(() =>
        {
            // The box tag is spelt "DialugeUI" and the text object is inactive, yet the test
            // expects both to be found. No DialogueName object exists at all.
            box = new GameObject("Box") { tag = "DialugeUI" };
            t = Add<Text>("Text");
            t.tag = "DialogueText";
            t.gameObject.SetActive(false);
            a = Inactive("A");
            Add<DialogueManager>("Dialogue").dialogueLines.Add(L("Hi", a));
        });
        Engine.Frame();
        Assert.False(box.activeSelf);
        // Exactly one warning is logged, and it names the missing DialogueName tag.
        Assert.Contains("'DialogueName'", Assert.Single(Engine.Log, l => l.StartsWith("Warning:")));
        a.SetActive(true);
        // The tap's single frame starts the line from the activation and shows its full text,
        // which proves the inactive text object was found and filled.
        Tap(KeyCode.Space);
        Assert.True(box.activeSelf);
        Assert.Equal("Hi", t.text);
    }

    [Fact]
    public void OnePressSkipsOrAdvancesEventsFireAutoScrollGoesOnItsOwn()
    {
        GameObject a = null, shown = null, hidden = null;
        Scene(() =>
        {
            a = Inactive("A");
            shown = Inactive("Shown");
            hidden = new GameObject("Hidden");
            // Hello's start event switches Shown on half a second later. Its end event switches
            // Hidden off (activate is false) when the line is advanced.
            Line first = L("Hello", a);
            first.onStartEvents.Add(new Event { targetObject = shown, delay = 0.5f });
            first.onEndEvents.Add(new Event { targetObject = hidden, activate = false });
            Line auto = L("Bye", null, false);
            auto.autoScroll = true;
            // Bye chains after Hello and scrolls by itself. Once typed, it stays up for
            // linePauseAfterTyping (1 s) before the box closes.
            Build(first, auto).linePauseAfterTyping = 1f;
        });
        Engine.Frame();
        a.SetActive(true);
        Engine.Frame();
        Assert.True(box.activeSelf);
        // Right after the line starts, it is still typing and the end marker is hidden.
        Assert.NotEqual("Hello", text.text);
        Assert.False(end.activeSelf);
        // One Space press only completes the text; it does not also advance.
        Tap(KeyCode.Space);
        Engine.Frame();
        Assert.Equal("Hello", text.text);
        Assert.True(end.activeSelf);
        Assert.False(shown.activeSelf);
        Engine.Run(0.5f);
        Assert.True(shown.activeSelf);
        Assert.True(hidden.activeSelf);
        Assert.True(end.activeSelf);
        // Return advances just like Space, firing Hello's end event and starting Bye.
        Tap(KeyCode.Return);
        Engine.Frame();
        Assert.False(hidden.activeSelf);
        Assert.False(end.activeSelf);
        // On the auto-scroll line this press does not complete the text. The line finishes typing
        // by itself within half a second, then the box closes after the one-second pause.
        Tap(KeyCode.Space);
        Assert.NotEqual("Bye", text.text);
        Engine.Run(0.5f);
        Assert.Equal("Bye", text.text);
        Assert.True(box.activeSelf);
        Engine.Run(1f);
        Assert.False(box.activeSelf);
    }

    [Fact]
    public void ChainedLinesFollowInOneSequenceAndTheirOwnTriggerNeverReplaysThem()
    {
        GameObject a = null, c = null;
        Scene(() =>
        {
            a = Inactive("A");
            c = Inactive("C");
            // Two and Three are not standalone, so they play straight after One in the same
            // sequence. Four waits on D, which is never activated.
            Build(L("One", a), L("Two", c, false), L("Three", null, false), L("Four", Inactive("D")));
        });
        Engine.Frame();
        a.SetActive(true);
        Read("One");
        Read("Two");
        Read("Three");
        Assert.False(box.activeSelf);
        // Reactivating Two's own trigger later must not replay it, because it already played in
        // the chain.
        c.SetActive(true);
        Frames(3);
        Assert.False(box.activeSelf);
    }

    [Fact]
    public void EachLinePlaysOnceAndLinesTriggeredMeanwhileWaitTheirTurn()
    {
        GameObject a = null, b = null;
        Scene(() =>
        {
            a = Inactive("A");
            b = Inactive("B");
            Build(L("First", a), L("Second", b));
        });
        Engine.Frame();
        // B fires while First is pending, and A is toggled off and on again. The toggle must not
        // queue First twice, and Second must wait its turn.
        a.SetActive(true);
        Engine.Frame();
        b.SetActive(true);
        a.SetActive(false);
        a.SetActive(true);
        Frames(2);
        // Second follows First without the box closing in between.
        Read("First");
        Assert.True(box.activeSelf);
        Read("Second");
        Assert.False(box.activeSelf);
        // Retriggering both after they have played shows nothing, because each line plays once.
        a.SetActive(false);
        a.SetActive(true);
        b.SetActive(false);
        b.SetActive(true);
        Frames(3);
        Assert.False(box.activeSelf);
    }

    [Fact]
    public void FreezingLinesHoldThePlayerUntilANonFreezingLineOrTheEnd()
    {
        GameObject a = null, b = null, frozen = null;
        ThirdPersonController player = null;
        Camera cam = null;
        Scene(() =>
        {
            // The MainCamera tag and position give the controller a camera that mouse motion
            // should turn while the player is free.
            cam = Add<Camera>("Camera");
            cam.tag = "MainCamera";
            cam.transform.position = new Vector3(0, 2, -4);
            player = new GameObject("Player", typeof(CharacterController)).AddComponent<ThirdPersonController>();
            frozen = Inactive("Frozen");
            // The same object serves as the controller's totalFreezeObject and the manager's
            // playerFreezeStateObject. Its active state is what the test reads as frozen.
            player.totalFreezeObject = frozen;
            a = Inactive("A");
            b = Inactive("B");
            Line stop = L("Stop", a);
            stop.freezePlayer = true;
            // Only Stop sets freezePlayer. Go chains after it without freezing, and All is
            // standalone on B.
            Build(stop, L("Go", null, false), L("All", b)).playerFreezeStateObject = frozen;
        });
        Engine.Frame();
        a.SetActive(true);
        Engine.Frame();
        Assert.True(frozen.activeSelf);
        Vector3 at = Flat(player.transform.position);
        Quaternion look = cam.transform.rotation;
        // W is held and the mouse is moved for five frames, yet neither the horizontal position
        // nor the camera rotation may change while the player is frozen.
        Engine.Press(KeyCode.W);
        for (int i = 0; i < 5; i++) { Engine.MoveMouse(30, 0); Engine.Frame(); }
        Assert.True(Flat(player.transform.position) == at);
        Assert.True(cam.transform.rotation == look);
        Read("Stop");
        // Finishing Stop and starting the non-freezing Go releases the player, so the same input
        // now moves and turns it.
        Assert.False(frozen.activeSelf);
        for (int i = 0; i < 5; i++) { Engine.MoveMouse(30, 0); Engine.Frame(); }
        Assert.False(Flat(player.transform.position) == at);
        Assert.False(cam.transform.rotation == look);
        Read("Go");
        // With freezePlayerAllLines set, All freezes the player although the line itself does not
        // ask to.
        dm.freezePlayerAllLines = true;
        b.SetActive(true);
        Engine.Frame();
        Assert.True(frozen.activeSelf);
        Read("All");
        Assert.False(frozen.activeSelf);
    }

    /// <summary>
    /// Drops the height so that only horizontal movement counts in the position comparisons.
    /// </summary>
    static Vector3 Flat(Vector3 v) => new Vector3(v.x, 0, v.z);

    [Fact]
    public void TypingKeepsItsSpeedBlipsPerShownCharacterAndNamesFallBack()
    {
        GameObject a = null;
        var blip = new AudioClip("Blip");
        Scene(() =>
        {
            a = Inactive("A");
            var db = ScriptableObject.CreateInstance<DialogueCharacterDatabase>();
            // Only Ann is in the database. Bob and the unnamed third line therefore fall back to a
            // white label, and neither adds any blips.
            db.characters.Add(new DialogueCharacter { characterName = "Ann", nameColor = Color.red, talkSFX = blip, sfxVolume = 0.5f });
            Line fast = L("xyz", null, false, "Bob");
            fast.useCustomSpeed = true;
            fast.customTypingSpeed = 16f;
            Build(L("ab c\nd", a, true, "Ann"), fast, L("...", null, false));
            dm.characterDB = db;
            // At 8 characters a second and 0.125-second frames, exactly one character appears per
            // frame; Bob's custom speed of 16 gives two per frame.
            dm.defaultTypingSpeed = 8f;
        });
        Engine.Frame();
        var audio = dm.GetComponent<AudioSource>();
        a.SetActive(true);
        // The first frame shows "a" with Ann's red name.
        Engine.Frame(0.125f);
        Assert.Equal(("a", "Ann", Color.red), (text.text, label.text, label.color));
        // Three more frames give "ab c": four characters but only three blips, so the space makes
        // no sound.
        Frames(3, 0.125f);
        Assert.Equal("ab c", text.text);
        Assert.Equal(3, audio.played.Count);
        // Four more frames type the last two characters and the line stops at six. The blip count
        // reaches only four, so the newline is silent too, and every blip uses Ann's clip at her
        // 0.5 volume.
        Frames(4, 0.125f);
        Assert.Equal("ab c\nd", text.text);
        Assert.All(audio.played, p => Assert.Equal((blip, 0.5f), (p.clip, p.volumeScale)));
        Assert.Equal(4, audio.played.Count);
        // Ann's line is fully typed, so this Space advances. One 0.125 s frame at Bob's speed of
        // 16 then shows "xy".
        Tap(KeyCode.Space);
        Engine.Frame(0.125f);
        Assert.Equal(("xy", "Bob", Color.white), (text.text, label.text, label.color));
        Read("xyz");
        // The third line has an empty speaker, shown as "???" in white. No new blips were played
        // for Bob or for it.
        Assert.Equal(("???", Color.white), (label.text, label.color));
        Assert.Equal(4, audio.played.Count);
    }

    [Fact]
    public void NothingStartsTypesSkipsOrAdvancesWhilePaused()
    {
        GameObject a = null;
        Scene(() =>
        {
            // A PauseManager is present so that Escape toggles the pause the dialogue must
            // respect.
            Add<PauseManager>("Pause");
            a = Inactive("A");
            // At 120 characters a second the eleven characters take about 0.09 s, so the three
            // frames before the next pause leave the text partly typed.
            Build(L("Hello there", a)).defaultTypingSpeed = 120f;
        });
        Engine.Frame();
        // The game is paused before the trigger fires, so activating A must not start the line
        // until Escape resumes.
        Tap(KeyCode.Escape);
        a.SetActive(true);
        Frames(3);
        Assert.False(box.activeSelf);
        Tap(KeyCode.Escape);
        Frames(2);
        Assert.True(box.activeSelf);
        // Pausing mid-typing freezes the text, and the Space press below neither skips nor types
        // further.
        Tap(KeyCode.Escape);
        string part = text.text;
        Assert.NotEqual("Hello there", part);
        Tap(KeyCode.Space);
        Frames(3);
        Assert.Equal(part, text.text);
        // Once the game is resumed, one Space completes the text.
        Tap(KeyCode.Escape);
        Tap(KeyCode.Space);
        Assert.Equal("Hello there", text.text);
        // While paused again, Space must not advance. After resuming, Space advances and the box
        // closes.
        Tap(KeyCode.Escape);
        Frames(2);
        Tap(KeyCode.Space);
        Frames(2);
        Assert.True(box.activeSelf);
        Tap(KeyCode.Escape);
        Tap(KeyCode.Space);
        Engine.Frame();
        Assert.False(box.activeSelf);
    }
}
