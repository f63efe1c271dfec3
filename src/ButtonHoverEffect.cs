using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Attach this to any UI button to get a hover effect:
/// scale up + glitchy jitter + color flicker on enter, restores on exit.
///
/// REQUIREMENTS:
/// - Object must have a RectTransform (all UI elements do).
/// - For color flicker, it needs a Graphic component (Image/Text/etc.).
/// </summary>
[RequireComponent(typeof(RectTransform))]
public class ButtonHoverEffect : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    [Header("Scale")]
    [SerializeField] private float hoverScale = 1.15f;
    [SerializeField] private float scaleSpeed = 10f;

    [Header("Glitch Jitter")]
    [SerializeField] private bool enableJitter = true;
    [SerializeField] private float jitterStrength = 6f;   // pixels of offset
    [SerializeField] private float jitterDuration = 0.15f; // how long before settling
    [SerializeField] private float jitterInterval = 0.02f; // how often offset changes

    [Header("Color Flicker")]
    [SerializeField] private bool enableColorFlicker = true;
    [SerializeField] private Color flickerColor = new Color(1f, 0.2f, 0.2f, 1f); // reddish flicker

    private RectTransform rect;
    private CanvasGroup canvasGroup;
    private Graphic graphic;

    private Vector3 baseScale;
    private Vector2 basePos;
    private Color baseColor;

    private Coroutine scaleRoutine;
    private Coroutine jitterRoutine;
    private Coroutine flickerRoutine;

    private void Awake()
    {
        rect = GetComponent<RectTransform>();
        graphic = GetComponent<Graphic>();
        baseScale = rect.localScale;
        basePos = rect.anchoredPosition;
        if (graphic != null)
        {
            baseColor = graphic.color;
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        // Each hover restarts from the current scale, so leaving and re-entering mid-animation
        // blends smoothly instead of jumping.
        RestartRoutine(ref scaleRoutine, ScaleTo(baseScale * hoverScale));

        if (enableJitter)
            RestartRoutine(ref jitterRoutine, Jitter());

        if (enableColorFlicker && graphic != null)
            RestartRoutine(ref flickerRoutine, ColorFlicker());
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        RestartRoutine(ref scaleRoutine, ScaleTo(baseScale));

        if (jitterRoutine != null) StopCoroutine(jitterRoutine);
        rect.anchoredPosition = basePos;

        if (flickerRoutine != null) StopCoroutine(flickerRoutine);
        if (graphic != null) graphic.color = baseColor;
    }

    // ---------- SAFETY: restore everything if this script is disabled mid-effect ----------
    // Without this, disabling the script while a hover animation is running
    // would leave the button's scale/position/color stuck at whatever
    // intermediate value it happened to be at when stopped.
    private void OnDisable()
    {
        // rect is only null if Awake hasn't run, so there is no stored base value to restore.
        if (rect == null) return; // never got past Awake

        if (scaleRoutine != null) StopCoroutine(scaleRoutine);
        if (jitterRoutine != null) StopCoroutine(jitterRoutine);
        if (flickerRoutine != null) StopCoroutine(flickerRoutine);

        rect.localScale = baseScale;
        rect.anchoredPosition = basePos;
        if (graphic != null) graphic.color = baseColor;
    }

    private void RestartRoutine(ref Coroutine slot, System.Collections.IEnumerator routine)
    {
        if (slot != null) StopCoroutine(slot);
        slot = StartCoroutine(routine);
    }

    private IEnumerator ScaleTo(Vector3 target)
    {
        while (Vector3.Distance(rect.localScale, target) > 0.001f)
        {
            // The step is a fraction of the remaining distance, so the scale eases out and stops
            // at a 0.001 distance before snapping. Unscaled time keeps it working when timeScale
            // is 0.
            rect.localScale = Vector3.Lerp(rect.localScale, target, Time.unscaledDeltaTime * scaleSpeed);
            yield return null;
        }
        rect.localScale = target;
    }

    private IEnumerator Jitter()
    {
        float elapsed = 0f;
        while (elapsed < jitterDuration)
        {
            Vector2 randomOffset = new Vector2(
                Random.Range(-jitterStrength, jitterStrength),
                Random.Range(-jitterStrength, jitterStrength)
            );
            rect.anchoredPosition = basePos + randomOffset;
            // Elapsed time counts steps, not real time: 0.15 / 0.02 gives about 8 offsets, even if
            // frames run slower.
            elapsed += jitterInterval;
            yield return new WaitForSecondsRealtime(jitterInterval);
        }
        rect.anchoredPosition = basePos; // settle exactly back to start
    }

    private IEnumerator ColorFlicker()
    {
        float elapsed = 0f;
        bool toggle = false;
        do
        {
            // The flicker uses jitterDuration as its length. With 0.06s steps and 0.15s, it shows
            // base, flicker, base before settling.
            graphic.color = toggle ? flickerColor : baseColor;
            toggle = !toggle;
            elapsed += 0.06f;
            yield return new WaitForSecondsRealtime(0.06f);
        }
        while (elapsed <= jitterDuration);
        graphic.color = baseColor;
    }
}
