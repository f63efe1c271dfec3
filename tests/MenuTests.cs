/*
 * Drives the main menu, pause menu, options screen, level loader, fader and button hover effect
 * through scenes assembled in code. Menu, Level and Options build the objects each script needs.
 * Buttons creates one Button per named field, writes it into that field through Engine.Set and
 * records it, so Click can fire its onClick by the same name. Saved progress and options go
 * through PlayerPrefs, and calling Engine.Reset mid-test starts a new run that reads them back;
 * this is how the tests check what was really saved. Many tests stop Time.timeScale to show that
 * fades and delays run on real time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class MenuTests : EngineTest
{
    /// <summary>
    /// Every button that Buttons has created, keyed by the field name it was written into, which is
    /// also the name Click takes.
    /// </summary>
    readonly Dictionary<string, Button> buttons = new Dictionary<string, Button>();
    MainMenuManager menu;
    PauseManager pause;
    OptionsManager options;
    CanvasGroup black, canvas;
    GameObject trophyA, trophyB, mainPage, optionsPage;

    /// <summary>
    /// Name of the active scene, used to see whether a load has happened yet.
    /// </summary>
    static string Active => SceneManager.GetActiveScene().name;
    static Resolution R(int w, int h, int hz = 60) => new Resolution { width = w, height = h, refreshRate = hz };
    /// <summary>
    /// Alpha of the screen overlay the fader draws. Overlay is nullable and becomes null once a
    /// fade-in has cleared, so this is read only while an overlay is showing.
    /// </summary>
    static float Alpha => DisplayHost.Overlay.Value.a;

    void Buttons(Component owner, params string[] fields)
    {
        // Engine.Set puts each new button into the named field of owner, so the names passed in
        // must match the script's own field names.
        foreach (string f in fields) Engine.Set(owner, f, buttons[f] = Add<Button>(f));
    }

    void Click(string field) => buttons[field].onClick.Invoke();

    void Menu()
    {
        menu = Add<MainMenuManager>("Menu");
        Buttons(menu, "newGameButton", "loadGameButton");
        menu.newGameSceneName = "Level";
        Engine.Set(menu, "blackOutImage", black = Add<CanvasGroup>("BlackOut"));
        // Two achievements tied to special checkpoint IDs A and B; their objects are the trophies
        // whose visibility the tests check.
        menu.achievements.Add(new UnlockableAchievement { specialCheckpointID = "A", achievementObject = trophyA = new GameObject("A") });
        menu.achievements.Add(new UnlockableAchievement { specialCheckpointID = "B", achievementObject = trophyB = new GameObject("B") });
    }

    void OpenMenu()
    {
        // An empty Level scene is added to the build first, so New Game and Load Game have a scene
        // to load.
        Engine.AddScene("Level", () => { });
        Scene(Menu, "Menu");
        // One frame lets the menu read the saved prefs and set up Load Game and the trophies.
        Engine.Frame();
    }

    void Level()
    {
        pause = Add<PauseManager>("Pause");
        // Each reference goes into a field through Engine.Set, the same way Buttons fills the
        // button fields.
        Engine.Set(pause, "pauseCanvasGroup", canvas = Add<CanvasGroup>("PauseCanvas"));
        Engine.Set(pause, "blackOutImage", black = Add<CanvasGroup>("BlackOut"));
        Engine.Set(pause, "mainPausePage", mainPage = new GameObject("MainPage"));
        Engine.Set(pause, "optionsPage", optionsPage = new GameObject("OptionsPage"));
        Buttons(pause, "resumeButton", "optionsButton", "quitToMenuButton", "quitToDesktopButton");
    }

    void Options()
    {
        options = Add<OptionsManager>("Options");
        options.volumeSlider = Add<Slider>("Volume");
        options.sensitivitySlider = Add<Slider>("Sensitivity");
        options.qualityText = Add<Text>("Quality");
        options.resolutionText = Add<Text>("Resolution");
        options.fullscreenText = Add<Text>("Fullscreen");
        Buttons(options, "qualityPrevBtn", "qualityNextBtn", "resolutionPrevBtn", "resolutionNextBtn",
            "fullscreenPrevBtn", "fullscreenNextBtn", "applyButton", "backButton", "defaultButton");
        // Links the options screen to the pause menu built by Level. pause is null in tests that
        // build Options without Level.
        options.pauseManager = pause;
    }

    (string, string, string) Texts => (options.qualityText.text, options.resolutionText.text, options.fullscreenText.text);

    [Fact]
    public void LoadGameFadesToBlackThenLoadsTheSavedScene()
    {
        // A saved last scene makes Load Game visible.
        PlayerPrefs.SetString("Save_LastScene", "Level");
        OpenMenu();
        Assert.True(menu.loadGameButton.gameObject.activeSelf);
        Assert.False(black.gameObject.activeSelf);
        Click("loadGameButton");
        // Half a second in, the black-out is visible at half alpha.
        Engine.Run(0.5f);
        Assert.True(black.gameObject.activeSelf);
        Assert.Equal(0.5f, black.alpha, 1);
        Click("newGameButton"); // ignored while the load runs
        // At 3.8 s the screen is fully black but the menu is still active. The load happens within
        // the next 0.4 s, and the save key survives it.
        Engine.Run(3.3f);
        Assert.Equal((1f, "Menu"), (black.alpha, Active));
        Engine.Run(0.4f);
        Assert.Equal("Level", Active);
        Assert.True(PlayerPrefs.HasKey("Save_LastScene"));
    }

    [Fact]
    public void LoadGameIsHiddenWithoutASavedSceneAndThenLoadsNothing()
    {
        OpenMenu();
        Assert.False(menu.loadGameButton.gameObject.activeSelf);
        // An empty saved name still counts as no save, even after the menu is reloaded.
        PlayerPrefs.SetString("Save_LastScene", "");
        Engine.LoadScene("Menu");
        Engine.Frame();
        Assert.False(menu.loadGameButton.gameObject.activeSelf);
        // Clicking the hidden button anyway only logs a warning, and five seconds later the menu
        // is still active.
        Click("loadGameButton");
        Engine.Run(5f);
        Assert.Equal("Menu", Active);
        Assert.Contains("Warning: Load Game clicked but no save data found!", Engine.Log);
    }

    [Fact]
    public void TrophiesShowOnlyAtOneAndNewGameCanWipeThem()
    {
        // Only a stored value of exactly 1 unlocks a trophy, so B's value of 2 leaves its trophy
        // hidden.
        PlayerPrefs.SetInt("Save_Special_A", 1);
        PlayerPrefs.SetInt("Save_Special_B", 2);
        PlayerPrefs.SetString("Save_LastScene", "Level");
        OpenMenu();
        Assert.True(trophyA.activeSelf);
        Assert.False(trophyB.activeSelf);
        // With resetAchievementsOnNewGame set, New Game deletes both trophy keys and the
        // last-scene key.
        menu.resetAchievementsOnNewGame = true;
        Click("newGameButton");
        Engine.Reset(); // a new run reads the saved keys back
        // The keys are checked after the reset, so they must be gone from what was saved, not only
        // from the running session.
        Assert.False(PlayerPrefs.HasKey("Save_Special_A") || PlayerPrefs.HasKey("Save_Special_B") || PlayerPrefs.HasKey("Save_LastScene"));
    }

    [Fact]
    public void StartRestoresTimeAndSoundAndClearSaveDataWipesEverySave()
    {
        // The menu's start-up must undo a zero time scale and paused audio.
        Time.timeScale = 0f;
        AudioListener.pause = true;
        PlayerPrefs.SetString("Save_LastScene", "Level");
        PlayerPrefs.SetFloat("Opt_Volume", 80f);
        OpenMenu();
        Assert.Equal((1f, false), (Time.timeScale, AudioListener.pause));
        // ClearSaveData hides Load Game at once. After a new run, neither the save key nor the
        // option key is left.
        menu.ClearSaveData();
        Assert.False(menu.loadGameButton.gameObject.activeSelf);
        Engine.Reset();
        Assert.False(PlayerPrefs.HasKey("Save_LastScene") || PlayerPrefs.HasKey("Opt_Volume"));
    }

    [Fact]
    public void ASpecialCheckpointUnlocksItsTrophyInTheNextRunsMenu()
    {
        Scene(() =>
        {
            // Loading a scene with a special checkpoint records its ID and the scene, so the next
            // run's menu shows trophy A and Load Game.
            var checkpoint = Add<SceneCheckpoint>("Checkpoint");
            checkpoint.isSpecialCheckpoint = true;
            checkpoint.specialCheckpointID = "A";
        }, "Level");
        Engine.Frame();
        Engine.Reset();
        OpenMenu();
        Assert.True(trophyA.activeSelf);
        Assert.False(trophyB.activeSelf);
        Assert.True(menu.loadGameButton.gameObject.activeSelf);
    }

    [Fact]
    public void EscapePausesOnRealTimeAndEscapeAgainResumes()
    {
        int presses = 0;
        Scene(() => { Level(); Add<PressEventScript>("Switch").onInteract += () => presses++; });
        Engine.Frame();
        // The cursor is locked and hidden first, so the pause can be seen to free it and the
        // resume to lock it again.
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;
        Assert.False(canvas.gameObject.activeSelf);
        Tap(KeyCode.Escape);
        // Pausing stops time and sound and sets PauseManager.IsPaused.
        Assert.Equal((true, 0f, true), (PauseManager.IsPaused, Time.timeScale, AudioListener.pause));
        Assert.Equal((CursorLockMode.None, true), (Cursor.lockState, Cursor.visible));
        Assert.True(canvas.gameObject.activeSelf);
        // With time stopped, the canvas fade-in runs on real time. Seven frames (counting the
        // tap's) leave it part way, and seventeen finish it and make it interactable.
        Frames(6);
        Assert.InRange(canvas.alpha, 0.3f, 0.6f);
        Frames(10);
        Assert.Equal((1f, true), (canvas.alpha, canvas.interactable));
        // E does nothing while paused; the PressEventScript counts it only after the game resumes.
        Tap(KeyCode.E);
        Assert.Equal(0, presses);
        Tap(KeyCode.Escape);
        Assert.Equal((false, 1f, false), (PauseManager.IsPaused, Time.timeScale, AudioListener.pause));
        Assert.Equal((CursorLockMode.Locked, false), (Cursor.lockState, Cursor.visible));
        // The canvas fades out and hides within sixteen frames of resuming.
        Frames(16);
        Assert.False(canvas.gameObject.activeSelf);
        Tap(KeyCode.E);
        Assert.Equal(1, presses);
    }

    [Fact]
    public void QuitToMenuFadesOnRealTimeThenLoadsTheMenuAndQuitToDesktopQuits()
    {
        // The Menu scene is built with Level too, so the pause menu and its quit-to-desktop button
        // exist after the quit loads it.
        Engine.AddScene("Menu", Level);
        Scene(Level);
        Engine.Frame();
        Tap(KeyCode.Escape);
        Click("quitToMenuButton");
        // The fade runs even though time is stopped by the pause.
        Engine.Run(0.5f);
        Assert.True(black.gameObject.activeSelf);
        Assert.InRange(black.alpha, 0.4f, 0.6f);
        Tap(KeyCode.Escape); // ignored once the quit has begun
        Assert.True(PauseManager.IsPaused);
        // The screen is black at 3.8 s with Test still active. Menu loads within the next 0.4 s,
        // with time, sound and the pause flag all reset.
        Engine.Run(3.3f);
        Assert.Equal("Test", Active);
        Engine.Run(0.4f);
        Assert.Equal("Menu", Active);
        Assert.Equal((1f, false, false), (Time.timeScale, AudioListener.pause, PauseManager.IsPaused));
        // Quit to desktop fades the same way and requests the quit only after the screen is fully
        // black.
        Click("quitToDesktopButton");
        Engine.Run(3.8f);
        Assert.True(black.alpha == 1f && !Engine.QuitRequested);
        Engine.Run(0.4f);
        Assert.True(Engine.QuitRequested);
    }

    [Fact]
    public void OptionsStartFromDefaultsAndApplySavesThePreviewForTheNextRun()
    {
        ThirdPersonController player = null;
        // The player's sensitivity of 5 is overwritten by the default of 100 when the options
        // screen starts.
        Scene(() => { Level(); Options(); player = Add<ThirdPersonController>("Player"); player.mouseSensitivity = 5f; player.playerCamera = Add<Camera>("Camera"); });
        Engine.Frame();
        // With no saved options, the defaults are applied: full volume, sensitivity 100, quality
        // level 3 shown as High, and 1920 x 1080 exclusive full screen.
        Assert.Equal((1f, 100f, 3), (AudioListener.volume, player.mouseSensitivity, QualitySettings.GetQualityLevel()));
        Assert.Equal((1920, 1080, FullScreenMode.ExclusiveFullScreen), (Screen.width, Screen.height, Screen.fullScreenMode));
        Assert.Equal(("High", "1920 x 1080", "ON"), Texts);
        Tap(KeyCode.Escape);
        Click("optionsButton");
        Assert.True(optionsPage.activeSelf && !mainPage.activeSelf);
        // Sliders and arrow buttons change only the preview. Nothing is applied until Apply, as
        // the next asserts show.
        options.volumeSlider.value = 30f;
        options.sensitivitySlider.value = 50f;
        Click("qualityNextBtn");
        Click("resolutionPrevBtn");
        Click("fullscreenNextBtn");
        Assert.Equal(("Very High", "1280 x 720", "OFF"), Texts);
        Assert.Equal((1f, 100f, 3, 1920), (AudioListener.volume, player.mouseSensitivity, QualitySettings.GetQualityLevel(), Screen.width));
        // Apply saves and applies the preview: slider 30 gives volume 0.5, quality 4 is Very High,
        // and the screen becomes 1280 x 720 windowed. It also returns to the main pause page.
        Click("applyButton");
        Assert.True(mainPage.activeSelf && !optionsPage.activeSelf);
        Assert.Equal((0.5f, 50f, 4), (AudioListener.volume, player.mouseSensitivity, QualitySettings.GetQualityLevel()));
        Assert.Equal((1280, 720, FullScreenMode.Windowed), (Screen.width, Screen.height, Screen.fullScreenMode));

        Engine.Reset();
        // In the next run, the second OptionsManager named Copy is no longer found, and the
        // remaining one restores the applied values and shows them in its texts and slider.
        Scene(() => { Options(); Add<OptionsManager>("Copy"); });
        Engine.Frame();
        Assert.Null(GameObject.Find("Copy"));
        Assert.Equal((0.5f, 4, 1280, FullScreenMode.Windowed), (AudioListener.volume, QualitySettings.GetQualityLevel(), Screen.width, Screen.fullScreenMode));
        Assert.Equal((("Very High", "1280 x 720", "OFF"), 50f), (Texts, options.sensitivitySlider.value));
    }

    [Fact]
    public void VolumeIsLinearUpToSixtyThenBoostedAlongASquare()
    {
        Scene(Options);
        Engine.Frame();
        // Up to 60 the volume is slider/60, so 30 gives 0.5. Above 60, the points 80 → 1.75 and
        // 100 → 4 both fit 1 + 3((s − 60)/40)², the squared boost.
        foreach (var (slider, volume) in new[] { (30f, 0.5f), (80f, 1.75f), (100f, 4f) })
        {
            options.volumeSlider.value = slider;
            Click("applyButton");
            Assert.Equal(volume, AudioListener.volume, 4);
        }
    }

    [Fact]
    public void ResolutionsListEachSizeOnceAndEveryChoiceWraps()
    {
        // Six modes, with duplicate sizes at other refresh rates, collapse to three sizes sorted
        // by width.
        DisplayHost.SetModes(R(1600, 900), R(1280, 720), R(1280, 720, 144), R(1600, 900), R(1600, 900, 144), R(1920, 1080));
        Scene(Options);
        Engine.Frame();
        Assert.Equal(new[] { "1280 x 720", "1600 x 900", "1920 x 1080" }, options.resolutions.Select(r => r.ToString()));
        // Two Next presses end on the first size, so the list wrapped. Three quality Next presses
        // from High pass Very High and Ultra and wrap to Very Low. Prev on the fullscreen toggle
        // turns it off.
        foreach (string b in new[] { "resolutionNextBtn", "resolutionNextBtn", "qualityNextBtn", "qualityNextBtn", "qualityNextBtn", "fullscreenPrevBtn" }) Click(b);
        Assert.Equal(("Very Low", "1280 x 720", "OFF"), Texts);
        // Prev from the first size and from Very Low wraps to the last entry, and Next turns full
        // screen back on.
        foreach (string b in new[] { "resolutionPrevBtn", "qualityPrevBtn", "fullscreenNextBtn" }) Click(b);
        Assert.Equal(("Ultra", "1920 x 1080", "ON"), Texts);
    }

    [Fact]
    public void BackAndEscapeDropThePreviewAndDefaultOnlyPreviews()
    {
        // A saved volume of 30 and quality of 0 are applied at start, so the live values are 0.5
        // and Very Low throughout.
        PlayerPrefs.SetFloat("Opt_Volume", 30f);
        PlayerPrefs.SetInt("Opt_Quality", 0);
        Scene(() => { Level(); Options(); });
        Engine.Frame();
        Tap(KeyCode.Escape);
        Click("optionsButton");
        Click("qualityNextBtn");
        // Back drops the unapplied quality change and returns to the main pause page, still
        // paused.
        Click("backButton");
        Assert.Equal("Very Low", options.qualityText.text);
        Assert.True(mainPage.activeSelf && !optionsPage.activeSelf && PauseManager.IsPaused);
        Click("optionsButton");
        // Default only resets the preview to the defaults (High, 1920 x 1080, ON, slider 60); the
        // live volume and quality stay as saved.
        Click("defaultButton");
        Assert.Equal((("High", "1920 x 1080", "ON"), 60f), (Texts, options.volumeSlider.value));
        Assert.Equal((0.5f, 0), (AudioListener.volume, QualitySettings.GetQualityLevel()));
        // Escape on the options page closes it and unpauses, dropping the default preview back to
        // the saved values without writing any prefs.
        Tap(KeyCode.Escape);
        Assert.True(mainPage.activeSelf && !optionsPage.activeSelf && !PauseManager.IsPaused);
        Assert.Equal(("Very Low", 30f), (options.qualityText.text, options.volumeSlider.value));
        Assert.Equal(0, PlayerPrefs.GetInt("Opt_Quality"));
    }

    [Fact]
    public void LevelLoaderSkipsAheadAfterARealTimeDelayEvenWhenPaused()
    {
        LevelLoader loader = null;
        Engine.AddScene("L0", () => { });
        // Engine.Set returns the component, so the calls chain. L1 sits at build index 1, so
        // skipping two levels lands on L3.
        Scene(() => loader = Engine.Set(Engine.Set(Add<LevelLoader>("Loader"), "levelsToSkip", 2), "additionalDelay", 1f), "L1");
        Engine.AddScene("L2", () => { });
        Engine.AddScene("L3", () => { });
        // Time is stopped, yet the one-second delay passes on real time: the scene is still L1 at
        // 0.9 s and L3 by 1.1 s.
        Time.timeScale = 0f;
        loader.LoadNextLevel();
        Engine.Run(0.9f);
        Assert.Equal("L1", Active);
        Engine.Run(0.2f);
        Assert.Equal("L3", Active);
    }

    [Fact]
    public void LevelLoaderLoadsABuildIndexOnEnableOrASceneByName()
    {
        LevelLoader loader = null;
        foreach (string s in new[] { "L0", "L1", "L2" }) Engine.AddScene(s, () => { });
        // An inactive loader set to load by level number when enabled does nothing until its
        // object is enabled, and then it loads L1.
        Scene(() => loader = Engine.Set(Engine.Set(Inactive("Loader").AddComponent<LevelLoader>(), "loadOption", LevelLoader.LoadOption.LevelNumber), "loadOnEnable", true));
        Engine.Frame();
        Assert.Equal("Test", Active);
        loader.gameObject.SetActive(true);
        Engine.Frame();
        Assert.Equal("L1", Active);
        // The second loader loads by name on an explicit LoadNextLevel call, and the scene changes
        // within one frame.
        Scene(() => loader = Engine.Set(Engine.Set(Add<LevelLoader>("Loader"), "loadOption", LevelLoader.LoadOption.LevelName), "levelName", "L2"), "Test2");
        loader.LoadNextLevel();
        Engine.Frame();
        Assert.Equal("L2", Active);
    }

    [Fact]
    public void FadeOutCoversTheScreenAlongItsCurveThenFiresAndLoadsKeepingTheFader()
    {
        int fired = 0;
        Engine.AddScene("Next", () => { });
        Scene(() =>
        {
            var f = Add<Fadeinout>("Fader");
            // Fades to red, waits 0.5 s before firing onFadeComplete, then waits 0.5 s more before
            // loading Next, keeping itself across the load.
            f.fadeColor = Color.red;
            f.eventDelay = f.sceneLoadDelay = 0.5f;
            f.loadSceneOnComplete = f.persistAcrossScenes = true;
            f.sceneName = "Next";
            f.onFadeComplete = new UnityEvent();
            f.onFadeComplete.AddListener(() => fired++);
        });
        // Time is stopped, so every step below runs on real time.
        Time.timeScale = 0f;
        Engine.Run(0.25f);
        // After 0.25 s the overlay is red at about 0.156 alpha. It covers fully by 1.1 s, and the
        // event has not fired yet.
        Assert.Equal(Color.red, DisplayHost.Overlay.Value with { a = 1f });
        Assert.Equal(0.156f, Alpha, 3);
        Engine.Run(0.85f);
        Assert.Equal((1f, 0), (Alpha, fired));
        // The event fires 0.5 s later while Test is still active. The load follows 0.5 s after
        // that, with the overlay still covering the new scene fully.
        Engine.Run(0.5f);
        Assert.Equal((1, "Test"), (fired, Active));
        Engine.Run(0.5f);
        Assert.Equal(("Next", 1f), (Active, Alpha));
    }

    [Fact]
    public void FadeInClearsOncePerEnableAndPlayFadeRestartsIt()
    {
        int fired = 0;
        Fadeinout f = null;
        Scene(() =>
        {
            f = Add<Fadeinout>("Fader");
            f.fadeMode = Fadeinout.FadeMode.FadeIn;
            f.onFadeComplete = new UnityEvent();
            f.onFadeComplete.AddListener(() => fired++);
        });
        // Fading in, the overlay is half clear at 0.5 s, and PlayFade restarts it from fully
        // covered.
        Engine.Run(0.5f);
        Assert.Equal(0.5f, Alpha, 2);
        f.PlayFade();
        Engine.Frame();
        Assert.InRange(Alpha, 0.99f, 1f);
        // The restarted fade completes between 0.9 and 1.1 s, fires once and removes the overlay.
        Engine.Run(0.9f);
        Assert.Equal(0, fired);
        Engine.Run(0.2f);
        Assert.Equal(1, fired);
        Assert.Null(DisplayHost.Overlay);
        // Disabling and enabling the object starts one more fade-in, which fires again.
        f.gameObject.SetActive(false);
        f.gameObject.SetActive(true);
        Engine.Frame();
        Assert.NotNull(DisplayHost.Overlay);
        Engine.Run(1.1f);
        Assert.Equal(2, fired);
    }

    [Fact]
    public void HoverScalesJittersAndFlickersOnRealTimeAndEveryExitRestores()
    {
        Image image = null;
        ButtonHoverEffect hover = null;
        Scene(() =>
        {
            image = Add<Image>("Button");
            image.rectTransform.anchoredPosition = new Vector2(10f, 20f);
            hover = image.gameObject.AddComponent<ButtonHoverEffect>();
        });
        RectTransform rect = image.rectTransform;
        Vector2 home = rect.anchoredPosition;
        // Time is stopped, so the hover effects must run on real time.
        Time.timeScale = 0f;
        var seen = new HashSet<(Vector2, Color)>();
        // Over 24 frames the button must both jitter away from its position and flash red, yet end
        // back at its home position and white.
        hover.OnPointerEnter(new PointerEventData());
        for (int i = 0; i < 24; i++)
        {
            Engine.Frame();
            seen.Add((rect.anchoredPosition, image.color));
        }
        Assert.Contains(seen, s => s.Item1 != home);
        Assert.Contains(seen, s => s.Item2 == new Color(1f, 0.2f, 0.2f, 1f));
        Assert.Equal((home, Color.white), (rect.anchoredPosition, image.color));
        // The scale settles at 1.15 while hovered and returns to 1 within a second of leaving.
        Engine.Run(0.5f);
        Assert.Equal(Vector3.one * 1.15f, rect.localScale);
        hover.OnPointerExit(null);
        Engine.Run(1f);
        Assert.Equal(Vector3.one, rect.localScale);

        // Leaving early, whether by exit or by disabling the component, must put the position and
        // colour back at once, and the scale ends at 1.
        foreach (Action leave in new Action[] { () => hover.OnPointerExit(null), () => hover.enabled = false })
        {
            hover.OnPointerEnter(null);
            Frames(4);
            leave();
            Assert.Equal((home, Color.white), (rect.anchoredPosition, image.color));
        }
        Assert.Equal(Vector3.one, rect.localScale);
    }
}
