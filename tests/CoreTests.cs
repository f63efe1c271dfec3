/*
 * Tests of the start scripts, run either through the game's own scenes (Start) or through small
 * scenes built in the test. They check that a new game wipes the save, fades and loads Level1,
 * that checkpoints write their keys, how DelayedActivation times its entries, that QuitGameScript
 * quits, and what the version label shows. Times are driven with Engine.Run, and each assert is
 * placed just before or just after the moment it checks.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>The jobs of the start, through its two scenes as the example joins them.</summary>
public class CoreTests : EngineTest
{
    /// <summary>
    /// Adds the game's scenes to the build, loads one and runs a single frame so its objects have
    /// started.
    /// </summary>
    static void Start(string scene)
    {
        Scenes.AddToBuild();
        Engine.LoadScene(scene);
        Engine.Frame();
    }

    [Fact]
    public void NewGameWipesTheSaveFadesToBlackWaitsAndLoadsLevel1()
    {
        // A save made beforehand is what lets the menu show LoadGame.
        PlayerPrefs.SetString("Save_LastScene", "Level1");
        Start("Menu");
        Assert.NotNull(GameObject.Find("LoadGame"));
        // FindObjectsOfTypeAll also returns inactive objects, so the black-out is found even
        // though it starts hidden.
        CanvasGroup blackOut = Resources.FindObjectsOfTypeAll<CanvasGroup>()[0];
        Assert.False(blackOut.gameObject.activeSelf);

        GameObject.Find("NewGame").GetComponent<Button>().onClick.Invoke();
        // The save is wiped at the click, before any frame runs.
        Assert.False(PlayerPrefs.HasKey("Save_LastScene"));
        // Half a second in, alpha is near 0.5, so the fade to black takes about a second.
        Engine.Run(0.5f);
        Assert.InRange(blackOut.alpha, 0.45f, 0.55f);
        // At 3.9 s the screen is fully black and Menu is still active; by 4.1 s Level1 has loaded.
        Engine.Run(3.4f);
        Assert.Equal(1f, blackOut.alpha);
        Assert.Equal("Menu", SceneManager.GetActiveScene().name);
        Engine.Run(0.2f);
        Assert.Equal("Level1", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void CheckpointSavesTheSceneAndSpecialIdsForTheNextRun()
    {
        Start("Level1");
        Assert.Equal("Level1", PlayerPrefs.GetString("Save_LastScene"));

        SceneCheckpoint special = Add<SceneCheckpoint>("Special");
        special.isSpecialCheckpoint = true;
        special.specialCheckpointID = "FoundSecretRoom";
        // With updateLoadDestination off, the checkpoint leaves Save_LastScene alone and only sets
        // the special id's key to 1.
        special.updateLoadDestination = false;
        PlayerPrefs.SetString("Save_LastScene", "Old");
        special.SaveProgress();
        Assert.Equal("Old", PlayerPrefs.GetString("Save_LastScene"));
        Assert.Equal(1, PlayerPrefs.GetInt("Save_Special_FoundSecretRoom"));

        // An empty id writes no key at all, not even Save_Special_ with nothing after it.
        special.specialCheckpointID = "";
        PlayerPrefs.DeleteAll();
        special.SaveProgress();
        Assert.False(PlayerPrefs.HasKey("Save_Special_"));

        special.specialCheckpointID = "Again";
        special.SaveProgress();
        // Reset drops the prefs held in memory, and the next read loads them from the file, so the
        // 1 found here shows SaveProgress saved it to disk.
        Engine.Reset();
        Assert.Equal(1, PlayerPrefs.GetInt("Save_Special_Again"));
    }

    /// <summary>
    /// Sets the timer's fields by name, with a fixed overall delay of 0.5 s that applies only when
    /// overall is true.
    /// </summary>
    static DelayedActivation Timer(bool overall, params DelayedActivation.DelayedEntry[] entries)
    {
        DelayedActivation timer = Add<DelayedActivation>("Timer");
        Engine.Set(timer, "entries", entries);
        Engine.Set(timer, "useOverallDelay", overall);
        Engine.Set(timer, "overallDelayInSeconds", 0.5f);
        return timer;
    }

    static DelayedActivation.DelayedEntry Entry(GameObject target, DelayedActivation.ActivationAction action, float delay, bool repeat = false) =>
        new DelayedActivation.DelayedEntry { target = target, action = action, delayInSeconds = delay, repeatContinuously = repeat };

    [Fact]
    public void DelayedActivationSwitchesEachEntryAfterItsOwnDelayAndAgainOnReenable()
    {
        GameObject shown = null, hidden = null;
        DelayedActivation timer = null;
        Scene(() =>
        {
            shown = Inactive("Shown");
            hidden = new GameObject("Hidden");
            timer = Timer(false, Entry(shown, DelayedActivation.ActivationAction.Enable, 1f), Entry(hidden, DelayedActivation.ActivationAction.Disable, 2f));
        });
        // The enable entry fires between 0.9 s and 1.1 s; the disable entry, still waiting at 1.1
        // s, fires by 2.1 s.
        Engine.Run(0.9f);
        Assert.False(shown.activeSelf);
        Engine.Run(0.2f);
        Assert.True(shown.activeSelf);
        Assert.True(hidden.activeSelf);
        Engine.Run(1f);
        Assert.False(hidden.activeSelf);

        // Turning the timer off and on restarts its entries: the shown object comes back 1.1 s
        // later.
        shown.SetActive(false);
        timer.gameObject.SetActive(false);
        timer.gameObject.SetActive(true);
        Engine.Run(1.1f);
        Assert.True(shown.activeSelf);
    }

    [Fact]
    public void DelayedActivationOverallDelayAndRepeatSwitchBackWhatElseChanged()
    {
        GameObject target = null;
        Scene(() =>
        {
            target = Inactive("Target");
            Timer(true, Entry(target, DelayedActivation.ActivationAction.Enable, 5f, repeat: true));
        });
        // The overall delay of 0.5 s replaces the entry's own 5 s, so the target is on by 0.6 s.
        Engine.Run(0.6f);
        Assert.True(target.activeSelf);
        // With repeat on, the entry switches the target back on within the next 0.5 s after
        // something else turned it off.
        target.SetActive(false);
        Engine.Run(0.5f);
        Assert.True(target.activeSelf);
    }

    [Fact]
    public void QuitGameScriptQuitsWhenEnabled()
    {
        GameObject quitter = null;
        Scene(() => { quitter = Inactive("Quitter"); quitter.AddComponent<QuitGameScript>(); });
        // A frame runs while the object is inactive, and no quit is asked for.
        Engine.Frame();
        Assert.False(Engine.QuitRequested);
        // The quit is asked for as soon as the object is turned on, before any further frame runs.
        quitter.SetActive(true);
        Assert.True(Engine.QuitRequested);
    }

    [Fact]
    public void VersionDisplayShowsStudioAndBuildVersion()
    {
        Start("Menu");
        // The label gives the studio's name and then Application.version.
        Assert.Equal("By Nordenix  -  V1.0.0", GameObject.Find("VersionLabel").GetComponent<Text>().text);
    }
}
