/*
 * Escape toggles a pause state held in the static IsPaused: pausing stops time and audio, frees
 * the cursor and fades the pause canvas in, and resuming reverses each step. The main page and the
 * options page are swapped by activating one and deactivating the other. Leaving options with
 * Escape asks OptionsManager.Instance to discard unapplied edits. The quit buttons set isBusy,
 * fade a black overlay in, wait three real-time seconds, then load the menu scene or quit. Fades
 * use unscaled time because timeScale is zero while paused.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class PauseManager : MonoBehaviour
{
    /// <summary>
    /// Static, so it outlives this object. It is reset in Awake and before the menu scene loads.
    /// </summary>
    public static bool IsPaused { get; private set; }

    [Header("Canvas & Fade")]
    [SerializeField] private CanvasGroup pauseCanvasGroup;
    [SerializeField] private float canvasFadeDuration = 0.25f;

    [Header("Pages")]
    [SerializeField] private GameObject mainPausePage;
    [SerializeField] private GameObject optionsPage;

    [Header("Buttons")]
    [SerializeField] private Button resumeButton;
    [SerializeField] private Button optionsButton;
    [SerializeField] private Button quitToMenuButton;
    [SerializeField] private Button quitToDesktopButton;

    [SerializeField] private CanvasGroup blackOutImage;
    [SerializeField] private float quitFadeDuration = 1f;

    [Header("Scene Names")]
    [SerializeField] private string mainMenuSceneName = "Menu";

    private bool isOptionsPageOpen;
    /// <summary>
    /// Set once a quit routine starts. It blocks Escape and further quit presses.
    /// </summary>
    private bool isBusy;
    /// <summary>
    /// The pause-canvas fade currently running, kept so a new fade can stop it.
    /// </summary>
    private Coroutine canvasFadeRoutine;

    private void Awake()
    {
        // Both overlays start invisible, non-blocking and inactive, with the main page ready for
        // the first pause.
        SetCanvasGroupInstant(pauseCanvasGroup, 0f, false);
        SetCanvasGroupInstant(blackOutImage, 0f, false);

        if (mainPausePage != null) mainPausePage.SetActive(true);
        if (optionsPage != null) optionsPage.SetActive(false);

        IsPaused = false;
        isOptionsPageOpen = false;
    }

    /// <summary>
    /// Listeners are added on enable and removed on disable as a pair, so re-enabling does not
    /// register them twice.
    /// </summary>
    private void OnEnable()
    {
        if (resumeButton != null) resumeButton.onClick.AddListener(Resume);
        if (optionsButton != null) optionsButton.onClick.AddListener(OpenOptionsPage);
        if (quitToMenuButton != null) quitToMenuButton.onClick.AddListener(OnQuitToMenuPressed);
        if (quitToDesktopButton != null) quitToDesktopButton.onClick.AddListener(OnQuitToDesktopPressed);
    }

    private void OnDisable()
    {
        if (resumeButton != null) resumeButton.onClick.RemoveListener(Resume);
        if (optionsButton != null) optionsButton.onClick.RemoveListener(OpenOptionsPage);
        if (quitToMenuButton != null) quitToMenuButton.onClick.RemoveListener(OnQuitToMenuPressed);
        if (quitToDesktopButton != null) quitToDesktopButton.onClick.RemoveListener(OnQuitToDesktopPressed);
    }

    private void Update()
    {
        if (isBusy) return;

        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (!IsPaused)
            {
                Pause();
            }
            else
            {
                // One Escape press from options discards edits, resets to the main page and
                // resumes, so the next pause opens on the main page.
                if (isOptionsPageOpen)
                {
                    // Discard changes when backing out with Escape
                    DiscardOptionsChanges();
                    CloseOptionsPageInstant();
                    Resume(); 
                }
                else
                {
                    Resume();
                }
            }
        }
    }

    public void Pause()
    {
        if (IsPaused) return;

        IsPaused = true;
        CloseOptionsPageInstant();
        // With timeScale at zero, scaled deltaTime is zero, which is why the fades use
        // unscaledDeltaTime.
        Time.timeScale = 0f;
        AudioListener.pause = true;

        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;

        FadeCanvasGroup(pauseCanvasGroup, 1f, true);
    }

    public void Resume()
    {
        if (!IsPaused) return;

        IsPaused = false;
        Time.timeScale = 1f;
        AudioListener.pause = false;

        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;

        FadeCanvasGroup(pauseCanvasGroup, 0f, false);
    }

    private void OpenOptionsPage()
    {
        isOptionsPageOpen = true;
        if (mainPausePage != null) mainPausePage.SetActive(false);
        if (optionsPage != null) optionsPage.SetActive(true);
    }

    /// <summary>
    /// Public entry point, called by OptionsManager after Apply or Back.
    /// </summary>
    public void ReturnToMainPausePage()
    {
        CloseOptionsPageInstant();
    }

    private void CloseOptionsPageInstant()
    {
        isOptionsPageOpen = false;
        if (optionsPage != null) optionsPage.SetActive(false);
        if (mainPausePage != null) mainPausePage.SetActive(true);
    }

    private void DiscardOptionsChanges()
    {
        if (OptionsManager.Instance != null)
        {
            // This calls back to your OptionsManager to revert the UI previews
            OptionsManager.Instance.RevertToLastApplied();
        }
    }

    private void OnQuitToMenuPressed()
    {
        if (isBusy) return;
        StartCoroutine(QuitToMenuRoutine());
    }

    private void OnQuitToDesktopPressed()
    {
        if (isBusy) return;
        StartCoroutine(QuitToDesktopRoutine());
    }

    private IEnumerator QuitToMenuRoutine()
    {
        isBusy = true;
        yield return FadeToBlack();
        // A real-time wait, unaffected by timeScale being 0 while paused.
        yield return new WaitForSecondsRealtime(3f);

        // timeScale, the audio pause and the static IsPaused carry over into the next scene, so
        // they are restored before loading.
        Time.timeScale = 1f;
        AudioListener.pause = false;
        IsPaused = false;

        SceneManager.LoadScene(mainMenuSceneName);
    }

    private IEnumerator QuitToDesktopRoutine()
    {
        isBusy = true;
        yield return FadeToBlack();
        yield return new WaitForSecondsRealtime(3f);
        Application.Quit();
    }

    private IEnumerator FadeToBlack()
    {
        // Without an overlay, the caller still waits its three seconds before leaving.
        if (blackOutImage == null) yield break;

        blackOutImage.gameObject.SetActive(true);
        blackOutImage.blocksRaycasts = true;
        blackOutImage.interactable = false;

        float t = 0f;
        float startAlpha = blackOutImage.alpha;

        while (t < quitFadeDuration)
        {
            t += Time.unscaledDeltaTime;
            float x = quitFadeDuration <= 0f ? 1f : Mathf.Clamp01(t / quitFadeDuration);
            blackOutImage.alpha = Mathf.Lerp(startAlpha, 1f, x);
            yield return null;
        }

        blackOutImage.alpha = 1f;
    }

    private void FadeCanvasGroup(CanvasGroup group, float targetAlpha, bool interactable)
    {
        if (group == null) return;
        // Stopping the previous fade lets a quick pause then resume reverse from the current
        // alpha, instead of two routines writing alpha at once.
        if (canvasFadeRoutine != null) StopCoroutine(canvasFadeRoutine);
        canvasFadeRoutine = StartCoroutine(FadeCanvasGroupRoutine(group, targetAlpha, interactable));
    }

    private IEnumerator FadeCanvasGroupRoutine(CanvasGroup group, float targetAlpha, bool interactable)
    {
        // Fading in activates the object first. Fading out deactivates it only after the final
        // alpha is set.
        if (targetAlpha > 0f) group.gameObject.SetActive(true);
        float startAlpha = group.alpha;
        float t = 0f;

        // With the default 0.25 seconds, a frame at t = 0.1 sets alpha 40 percent of the way to
        // the target. A duration of 0 or less skips the loop and jumps straight to the target.
        while (t < canvasFadeDuration)
        {
            t += Time.unscaledDeltaTime;
            float x = canvasFadeDuration <= 0f ? 1f : Mathf.Clamp01(t / canvasFadeDuration);
            group.alpha = Mathf.Lerp(startAlpha, targetAlpha, x);
            yield return null;
        }

        group.alpha = targetAlpha;
        group.interactable = interactable;
        // Raycast blocking follows interactable, so a hidden canvas does not catch clicks.
        group.blocksRaycasts = interactable;

        if (targetAlpha <= 0f) group.gameObject.SetActive(false);
    }

    private void SetCanvasGroupInstant(CanvasGroup group, float alpha, bool interactable)
    {
        if (group == null) return;
        group.alpha = alpha;
        group.interactable = interactable;
        group.blocksRaycasts = interactable;
        group.gameObject.SetActive(alpha > 0f);
    }
}
