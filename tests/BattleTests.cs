/*
 * Tests of the fight, built from a player controller and an enemy controller joined in one scene.
 * Fight gives every animation an inactive object with marker children; the test turns those
 * markers on where an animation would, through End. Time moves in 0.25 s frames through F, and
 * keys are pressed through Tap. Strike runs one whole enemy attack, so each test only sets the
 * numbers it checks and asserts the states, health values, texts and shown objects that follow.
 */
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using E = BattleEnemyController.EnemyState;
using S = BattlePlayerController.PlayerActionState;

public class BattleTests : EngineTest
{
    /// <summary>
    /// Set by Fight and shared by every test: the two controllers, plus the enemy attack's
    /// pre-punch and punch objects that Strike waits for and ends.
    /// </summary>
    BattlePlayerController p;
    BattleEnemyController e;
    GameObject pre, punch;

    /// <summary>
    /// Makes an inactive part with one inactive child for each marker name, so End can later find a
    /// marker by its name and turn it on.
    /// </summary>
    static GameObject Part(string name, params string[] markers)
    {
        GameObject go = Inactive(name);
        foreach (string m in markers) Inactive(m).transform.parent = go.transform;
        return go;
    }

    // The host turns a marker child on where the animation would.
    static void End(GameObject go, string marker = "END") => go.transform.Find(marker).gameObject.SetActive(true);
    /// <summary>
    /// Each frame given to Frames here lasts 0.25 s, so four frames make one second in the counts
    /// the tests assert.
    /// </summary>
    static void F(int n) => Frames(n, .25f);

    // Both controllers joined as the fight's scene joins them: one attack (dodged by a left slide),
    // rows of one attack, 1 s idle and between waits, 2 s tired, no combos.
    void Fight()
    {
        // A fixed seed makes the controllers' random picks, such as which of the two punches the
        // player throws, the same on every run.
        Random.InitState(7);
        Scene(() =>
        {
            Add<PauseManager>("Pause");
            p = Add<BattlePlayerController>("Player");
            e = Add<BattleEnemyController>("Enemy");
            p.enemy = e;
            e.player = p;
            p.idleObj = Part("PIdle");
            p.slideLeftObj = Part("Left", "END");
            p.slideRightObj = Part("Right", "END");
            p.slideBackObj = Part("Back", "END");
            p.punch1Obj = Part("Punch1", "END");
            p.punch2Obj = Part("Punch2", "END");
            p.hitUIObj = Part("HitUI", "END");
            p.gameOverObj = Part("GameOver");
            p.healthText = Add<Text>("Health");
            // A known resting place, so the shake test can see the text move away from it and come
            // back.
            p.healthText.rectTransform.anchoredPosition = new Vector2(10, 20);
            e.idleObj = Part("EIdle");
            e.dodgeObj = Part("Dodge", "END");
            e.tiredObj = Part("Tired");
            e.gotAttackedObj = Part("GotAttacked", "END");
            e.deathObj = Part("Death");
            e.healthBar = Add<Slider>("Bar");
            // One attack only, and only a left slide dodges it; the punch carries an ATTACKED
            // marker, which Strike turns on to land the hit.
            e.attacks = new List<BattleEnemyController.AttackData> { new BattleEnemyController.AttackData {
                prePunchObj = pre = Part("Pre", "END"), punchObj = punch = Part("Punch", "END", "ATTACKED"),
                validDodges = { S.SlideLeft } } };
            // With each minimum equal to its maximum and no combo chance, the rows, waits and
            // tired spells have fixed lengths whatever the seed.
            e.minAttacksInRow = e.maxAttacksInRow = 1;
            e.minWaitBetweenAttacks = e.maxWaitBetweenAttacks = 1;
            e.minTiredDuration = e.maxTiredDuration = 2;
            e.baseComboChance = e.maxComboChance = 0;
        });
    }

    // Runs until the enemy's pre-punch shows (pressing a key then, if given), ends it and turns the
    // punch's ATTACKED on; returns the frames waited.
    int Strike(KeyCode key = KeyCode.None)
    {
        // Waits at most 80 frames (20 s); if the pre-punch never shows, the loop just ends and the
        // assert on the punch fails.
        int n = 0;
        for (; n < 80 && !pre.activeSelf; n++) F(1);
        // The key is tapped while the pre-punch still shows, so the player is already in that
        // state when the punch lands.
        if (key != KeyCode.None) Tap(key, .25f);
        End(pre);
        F(1);
        Assert.True(punch.activeSelf);
        End(punch, "ATTACKED");
        // This frame applies the hit, so the player's health can be checked as soon as Strike
        // returns.
        F(1);
        return n;
    }

    /// <summary>
    /// Exactly one of the two punch objects is shown while the player punches (the first test
    /// asserts it), so this returns that one.
    /// </summary>
    GameObject PlayerPunch() => p.punch1Obj.activeSelf ? p.punch1Obj : p.punch2Obj;

    [Fact]
    public void PlayerSlidesAndPunchesUntilEachEnd()
    {
        Fight();
        F(1);
        Assert.Equal("100%", p.healthText.text);
        Assert.True(p.idleObj.activeSelf);
        // A punch while the enemy idles makes it dodge, as the next asserts show.
        Tap(KeyCode.Mouse0, .25f);
        Assert.Equal(S.Punching, p.CurrentState);
        Assert.True(p.punch1Obj.activeSelf ^ p.punch2Obj.activeSelf);
        Assert.Equal(E.Dodge, e.CurrentState);
        // PlayerPunch() is read when the array is built, after the tap above, so it names the
        // punch already shown; that is also why the loop taps no key for Mouse0.
        foreach ((KeyCode k, S s, GameObject o) in new[] { (KeyCode.Mouse0, S.Punching, PlayerPunch()),
            (KeyCode.A, S.SlideLeft, p.slideLeftObj), (KeyCode.D, S.SlideRight, p.slideRightObj), (KeyCode.S, S.SlideBack, p.slideBackObj) })
        {
            if (k != KeyCode.Mouse0) Tap(k, .25f);
            Assert.Equal(s, p.CurrentState);
            Assert.False(p.idleObj.activeSelf);
            End(o);
            F(1);
            Assert.Equal(S.Idle, p.CurrentState);
            Assert.False(o.activeSelf);
            Assert.True(p.idleObj.activeSelf);
        }
    }

    [Fact]
    public void EnemyHitCountsHealthDownShakingAndShowsHitUI()
    {
        Fight();
        p.healthCountDuration = 1;
        p.shakeDuration = 2;
        e.attacks[0].damage = 40;
        // A 40-damage hit takes currentHealth from 100 to 60 at once, but after this frame the
        // text still reads 90%, so the text counts down over healthCountDuration.
        Strike();
        Assert.Equal(60, p.currentHealth);
        Assert.Equal("90%", p.healthText.text);
        // The text is away from its resting place of (10, 20) while it shakes.
        Assert.NotEqual(new Vector2(10, 20), p.healthText.rectTransform.anchoredPosition);
        Assert.True(p.hitUIObj.activeSelf);
        // Four more frames (1 s, the count's length) bring the text to 60% and back to (10, 20).
        F(4);
        Assert.Equal("60%", p.healthText.text);
        Assert.Equal(new Vector2(10, 20), p.healthText.rectTransform.anchoredPosition);
        End(p.hitUIObj);
        F(1);
        Assert.False(p.hitUIObj.activeSelf);
        // Ending the enemy's punch lets the next attack start, so a second hit can bring HitUI
        // back.
        End(punch);
        Strike();
        // After the second hit, HitUI is still shown 11 frames later and gone after the 12th, 3 s
        // at 0.25 s a frame.
        F(11);
        Assert.True(p.hitUIObj.activeSelf);
        F(1);
        Assert.False(p.hitUIObj.activeSelf);
    }

    [Fact]
    public void EnemyRowAttacksWaitsTiresAndTakesATiredPunch()
    {
        Fight();
        // A row of two attacks, so the enemy tires only after the second one.
        e.minAttacksInRow = e.maxAttacksInRow = 2;
        Assert.Equal(5, Strike()); // 1 s idle from Start's frame, at 0.25 s a frame
        Assert.Equal(E.Punch, e.CurrentState);
        // Each hit takes 10 from 100 here: 90 after the first, 80 after the second.
        Assert.Equal(90, p.currentHealth);
        End(punch);
        F(1);
        Assert.Equal(E.Idle, e.CurrentState);
        Assert.Equal(4, Strike()); // 1 s between attacks, counted from END's frame
        Assert.Equal(80, p.currentHealth);
        End(punch);
        F(1);
        Assert.Equal(E.Tired, e.CurrentState);
        Assert.True(e.tiredObj.activeSelf);
        // A punch on a tired enemy lands: 100 becomes 90, and the slider shows the fraction left,
        // 0.9.
        Tap(KeyCode.Mouse0, .25f);
        Assert.Equal(90, e.currentHealth);
        Assert.Equal(.9f, e.healthBar.value);
        Assert.Equal(E.GotAttacked, e.CurrentState);
        End(e.gotAttackedObj);
        F(1);
        Assert.Equal(E.Idle, e.CurrentState);
        // After the hit reaction ends, the enemy starts over with the same four-frame wait.
        Assert.Equal(4, Strike());
    }

    [Fact]
    public void ListedDodgeStateAvoidsTheHitOthersTakeIt()
    {
        Fight();
        // A listed dodge leaves health at 100; ending the slide returns the player to idle, so a
        // key can be taken again.
        Strike(KeyCode.A);
        Assert.Equal(100, p.currentHealth);
        End(punch);
        End(p.slideLeftObj);
        // A right slide is not listed, so this hit lands: 100 becomes 90.
        Strike(KeyCode.D);
        Assert.Equal(90, p.currentHealth);
    }

    [Fact]
    public void IdlePunchOnlyDelaysTheAttackTiredPunchHitsOnce()
    {
        Fight();
        F(2);
        // A punch on an idle enemy only makes it dodge: its health stays 100.
        Tap(KeyCode.Mouse0, .25f);
        Assert.Equal(E.Dodge, e.CurrentState);
        Assert.Equal(100, e.currentHealth);
        End(PlayerPunch());
        // The dodge lasts as long as its END marker stays off, 20 frames here, and once it ends,
        // the enemy goes straight to PrePunch.
        F(20);
        Assert.Equal(E.Dodge, e.CurrentState);
        End(e.dodgeObj);
        F(1);
        Assert.Equal(E.PrePunch, e.CurrentState);
        Strike();
        End(punch);
        F(1);
        // With one attack in the row, the enemy is tired now, so this punch lands and starts
        // GotAttacked.
        Tap(KeyCode.Mouse0, .25f);
        Assert.Equal(E.GotAttacked, e.CurrentState);
        End(PlayerPunch());
        F(1);
        // A second punch during GotAttacked doesn't hurt: health stays at 90, one hit's worth.
        Tap(KeyCode.Mouse0, .25f);
        Assert.Equal(90, e.currentHealth);
    }

    [Fact]
    public void AggressionShortensWaitsLengthensRowsAndChainsCombos()
    {
        Fight();
        MethodInfo aggression = typeof(BattleEnemyController).GetMethod("GetAggressionT", BindingFlags.NonPublic | BindingFlags.Instance);
        // GetAggressionT is private and is read through reflection; half health gives 0.25 rather
        // than 0.5, so it doesn't rise in a straight line with lost health.
        foreach ((int health, float t) in new[] { (100, 0f), (50, .25f), (0, 1f) })
        {
            e.currentHealth = health;
            Assert.Equal(t, (float)aggression.Invoke(e, null));
        }
        e.idleDuration = 2;
        e.maxSpeedMultiplier = 4;
        e.maxExtraAttacksInRow = 2;
        e.maxComboChance = e.maxComboLength = 1;
        // 2 s idle is eight frames, plus the frame counted from Start, as in the row test's five.
        Assert.Equal(9, Strike());
        End(punch);
        F(1);
        Assert.Equal(E.Tired, e.CurrentState);
        e.currentHealth = 0; // aggression 1: waits / 4, 2 extra attacks, a combo after each
        int punches = 0, first = Strike();
        // Each pass ends the current punch and strikes again unless the enemy tired. punches
        // counts the passes, the first attack included: three attacks in the row (one plus two
        // extra), each followed by one combo punch, make 6.
        for (; e.CurrentState != E.Tired; punches++)
        {
            End(punch);
            F(1);
            if (e.CurrentState != E.Tired) Strike();
        }
        Assert.Equal(6, punches);
        Assert.Equal(10, first); // 2 s tired (set at full health), then 0.5 s idle
    }

    [Fact]
    public void EnemyDeathStopsTheFight()
    {
        Fight();
        // One tired punch of 100 damage empties the enemy's health.
        e.playerPunchDamage = 100;
        Strike();
        End(punch);
        F(1);
        Tap(KeyCode.Mouse0, .25f);
        Assert.Equal(E.Dead, e.CurrentState);
        Assert.True(e.deathObj.activeSelf);
        Assert.Equal(0f, e.healthBar.value);
        End(PlayerPunch());
        // Ten seconds later no pre-punch has shown, a punch doesn't change the Dead state, and the
        // player still has the 90 left from the one hit.
        F(40);
        Tap(KeyCode.Mouse0, .25f);
        Assert.Equal(E.Dead, e.CurrentState);
        Assert.False(pre.activeSelf);
        Assert.Equal(90, p.currentHealth);
    }

    [Fact]
    public void PlayerActsOnlyWhileIdleAliveAndUnpaused()
    {
        Fight();
        F(1);
        End(p.slideLeftObj);
        Tap(KeyCode.A, .25f);
        F(4);
        // D is ignored while the left slide runs: the state stays SlideLeft and the right slide
        // never shows.
        Tap(KeyCode.D, .25f);
        Assert.Equal(S.SlideLeft, p.CurrentState);
        Assert.False(p.slideRightObj.activeSelf);
        End(p.slideLeftObj);
        F(1);
        // Escape toggles the pause through the PauseManager that Fight adds; A is ignored while
        // paused, and the second Escape resumes.
        Tap(KeyCode.Escape, .25f);
        Tap(KeyCode.A, .25f);
        Assert.Equal(S.Idle, p.CurrentState);
        Tap(KeyCode.Escape, .25f);
        // 150 damage leaves health at 0, not below, and shows the game over; after that A is
        // ignored.
        p.TakeDamage(150);
        Assert.Equal(0, p.currentHealth);
        Assert.True(p.gameOverObj.activeSelf);
        Tap(KeyCode.A, .25f);
        Assert.Equal(S.Idle, p.CurrentState);
        End(p.hitUIObj);
        F(1);
        // With health at 0, further damage no longer shows HitUI.
        p.TakeDamage(10);
        Assert.False(p.hitUIObj.activeSelf);
    }
}
