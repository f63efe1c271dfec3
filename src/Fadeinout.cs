using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Events;

/// <summary>
/// Attach this to any GameObject you want to use as the fade/screen-wipe engine
/// (a dedicated "screen wiper" object works great).
/// 
/// I.e to do fade ins I also created an fade object who infact does the fade.
/// The only thing these fade objects are doing is pressing on and off of fades.
/// Although for the screen wiper you want to do a diffrent fade such as clearing up a previous screen and adding a white circle with a cress in the middle
/// which then increases in size over the screen until its a full screen and a new screen is loaded. This script also supports this by triggering events once the
/// screen is completly filled with fade.
/// </summary>
public class Fadeinout : MonoBehaviour
{
    public enum FadeMode { FadeIn, FadeOut }

    [Header("Fade Settings")]
    [Tooltip("Fade In = screen clears up. Fade Out = screen covers up (e.g. fades to black).")]
    public FadeMode fadeMode = FadeMode.FadeOut;

    [Tooltip("Color of the fade overlay. Alpha channel is ignored (controlled by the fade itself).")]
    public Color fadeColor = Color.black;

    [Tooltip("How long the fade takes, in seconds.")]
    [Min(0.01f)] public float duration = 1f;

    [Tooltip("Controls the smoothness/feel of the fade. Default is a smooth ease in/out.")]
    public AnimationCurve fadeCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);

    [Tooltip("If true, uses unscaled time so the fade still plays even if Time.timeScale is 0 (e.g. pause menus).")]
    public bool useUnscaledTime = true;

    [Tooltip("Play the fade automatically as soon as this GameObject is activated.")]
    public bool playOnEnable = true;

    [Tooltip("Keep this fader alive across scene loads (useful for one persistent 'screen wiper' object).")]
    public bool persistAcrossScenes = false;

    [Header("On Fade Complete")]
    [Tooltip("Wait this many seconds after the fade finishes before firing the events below.")]
    [Min(0f)] public float eventDelay = 0f;

    [Tooltip("Any events you want to fire after the fade (and the delay above) finishes.")]
    public UnityEvent onFadeComplete;

    [Header("Scene Loading (optional)")]
    [Tooltip("If enabled, a scene will be loaded after the fade finishes (plus the delay below).")]
    public bool loadSceneOnComplete = false;

    [Tooltip("Extra wait time (in seconds) after the fade before the scene actually loads.")]
    [Min(0f)] public float sceneLoadDelay = 0f;

    [Tooltip("If true, loads the scene using its Build Index instead of its Name.")]
    public bool useSceneBuildIndex = false;

    [Tooltip("Name of the scene to load (used if 'Use Scene Build Index' is false).")]
    public string sceneName;

    [Tooltip("Build index of the scene to load (used if 'Use Scene Build Index' is true).")]
    public int sceneBuildIndex = 0;

    // Internal
    private Texture2D overlayTexture;
    private float currentAlpha;
    private Coroutine activeFade;
    private bool suppressNextOnEnable;

    /// <summary>
    /// Awake runs before Start, so the overlay texture exists before the first OnGUI.
    /// </summary>
    private void Awake()
    {
        // Build a tiny 1x1 white texture so we can tint it any color using GUI.color.
        overlayTexture = new Texture2D(1, 1);
        overlayTexture.SetPixel(0, 0, Color.white);
        overlayTexture.Apply();

        if (persistAcrossScenes)
        {
            // Keeps the fader, and any fade still running, through a LoadScene it triggers itself.
            DontDestroyOnLoad(gameObject);
        }

        // If this GameObject is already active and enabled when Awake runs, kick off the fade now.
        if (playOnEnable && isActiveAndEnabled)
        {
            PlayFade();
            // Because we already played the fade here, we don't want it to play a second time
            // from the regular OnEnable call that fires right after this Awake.
            suppressNextOnEnable = true;
        }
    }

    private void OnEnable()
    {
        if (suppressNextOnEnable)
        {
            suppressNextOnEnable = false;
            return;
        }

        if (playOnEnable)
        {
            PlayFade();
        }
    }

    private void OnDestroy()
    {
        if (overlayTexture != null)
        {
            Destroy(overlayTexture);
        }
    }

    /// <summary>
    /// Starts the fade. Call this from a UnityEvent (e.g. Button.onClick, a trigger zone, SharedInventory, etc.)
    /// instead of relying on playOnEnable, if you prefer.
    /// </summary>
    public void PlayFade()
    {
        // Restarting stops the earlier fade, so its completion events and scene load never fire.
        if (activeFade != null)
        {
            StopCoroutine(activeFade);
        }
        activeFade = StartCoroutine(FadeRoutine());
    }

    private IEnumerator FadeRoutine()
    {
        // FadeIn goes from alpha 1 to 0, FadeOut from 0 to 1.
        float from = (fadeMode == FadeMode.FadeIn) ? 1f : 0f;
        float to = (fadeMode == FadeMode.FadeIn) ? 0f : 1f;

        currentAlpha = from;

        float t = 0f;
        while (t < duration)
        {
            // Unscaled time keeps the fade moving while Time.timeScale is 0.
            t += useUnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;
            // Clamping holds the curve at its end when the last frame overshoots; with duration 1
            // and t at 1.02, normalized is 1.
            float normalized = Mathf.Clamp01(t / duration);
            float curved = fadeCurve.Evaluate(normalized);
            currentAlpha = Mathf.Lerp(from, to, curved);
            yield return null;
        }

        // Snaps to the exact end value whatever the curve returns at 1.
        currentAlpha = to;

        // Optional extra delay before firing the completion events (e.g. so a "screen wiper"
        // can linger over a half-covered screen for a moment before new content appears).
        if (eventDelay > 0f)
        {
            yield return useUnscaledTime
                ? new WaitForSecondsRealtime(eventDelay)
                : (object)new WaitForSeconds(eventDelay);
        }

        // Completion events run before any scene load, so they act on the current scene.
        onFadeComplete?.Invoke();

        if (loadSceneOnComplete)
        {
            if (sceneLoadDelay > 0f)
            {
                yield return useUnscaledTime
                    ? new WaitForSecondsRealtime(sceneLoadDelay)
                    : (object)new WaitForSeconds(sceneLoadDelay);
            }

            if (useSceneBuildIndex)
            {
                SceneManager.LoadScene(sceneBuildIndex);
            }
            else
            {
                SceneManager.LoadScene(sceneName);
            }
        }

        // Cleared only when the routine runs to the end; a stopped fade leaves the old handle.
        activeFade = null;
    }

    private void OnGUI()
    {
        // Nothing is drawn at zero alpha, so a finished FadeIn costs no GUI draw.
        if (currentAlpha <= 0f) return;

        Color previous = GUI.color;
        GUI.color = new Color(fadeColor.r, fadeColor.g, fadeColor.b, currentAlpha);
        // Lower GUI.depth draws in front of other OnGUI scripts, but not over Unity UI canvases.
        GUI.depth = -1000; // Draw on top of everything else

        GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), overlayTexture);

        // Restoring GUI.color keeps the tint off other OnGUI drawing.
        GUI.color = previous;
    }
}
