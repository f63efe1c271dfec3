using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Controls the player as a state machine.
/// Each action (slide/punch) is a child GameObject. Only one is active at a time.
/// New input is only accepted while idle.
/// 
/// The "done" signal for each action is a child object named "END" — once it
/// becomes active, this controller returns to the idle state.
/// Whether an enemy attack hits is decided by the enemy, which reads
/// CurrentState and calls TakeDamage.
/// </summary>
public class BattlePlayerController : MonoBehaviour
{
    public enum PlayerActionState { Idle, SlideLeft, SlideRight, SlideBack, Punching }
    public PlayerActionState CurrentState { get; private set; }

    // ----------- STATE OBJECTS -----------
    [Header("State GameObjects (children, only one active at a time)")]
    public GameObject idleObj;
    public GameObject slideLeftObj;               // each of these also has its own "END"
    public GameObject slideRightObj;
    public GameObject slideBackObj;
    public GameObject punch1Obj;
    public GameObject punch2Obj;

    [Header("Hit Feedback (separate UI object, not a state)")]
    public GameObject hitUIObj;           // should have its own "END" child
    
    // ----------- INPUT -----------
    [Header("Input")]
    public KeyCode slideLeftKey = KeyCode.A;
    public KeyCode slideRightKey = KeyCode.D;
    public KeyCode slideBackKey = KeyCode.S;
    public KeyCode punchKey = KeyCode.Mouse0;

    // ----------- HEALTH -----------
    [Header("Health")]
    public int maxHealth = 100;
    public int currentHealth;

    [Header("Health Damage Feedback")]
    [Tooltip("Legacy UI Text showing health as a percentage, e.g. '100%'.")]
    public Text healthText;
    [Tooltip("How long the number takes to count down to its new value.")]
    public float healthCountDuration = 0.4f;
    [Tooltip("How long the shake lasts (should be <= healthCountDuration).")]
    public float shakeDuration = 0.3f;
    public float shakeMagnitude = 8f;

    [Tooltip("Activated when the player's health reaches 0.")]
    public GameObject gameOverObj;

    // ----------- REFERENCES -----------
    [Header("References")]
    [Tooltip("The enemy this player is fighting. Used to tell it when the player throws a punch.")]
    public BattleEnemyController enemy;

    // ----------- INTERNAL -----------
    private GameObject currentStateObj;
    private Transform currentEndMarker;
    private Coroutine hitFeedbackCoroutine;
    private Coroutine healthAnimCoroutine;
    private Vector2 healthTextOriginalPos;
    private bool dead;

    void Start()
    {
        currentHealth = maxHealth;
        if (healthText != null)
            healthTextOriginalPos = healthText.rectTransform.anchoredPosition;
        SetHealthTextImmediate(currentHealth);
        SetState(PlayerActionState.Idle, idleObj);
    }

    void Update()
    {
        // Input and END checks both stop while paused, so an action can't finish or start during a
        // pause.
        if (PauseManager.IsPaused) return;

        // If we're dead, we don't accept any more input or state changes.
        if (dead) return;

        // Only accept new input when idle.
        // If an action object is currently enabled, we ignore all input until
        // it hits END and we're idle again.
        if (CurrentState == PlayerActionState.Idle)
        {
            HandleInput();
        }
    }

    void LateUpdate()
    {
        if (PauseManager.IsPaused) return;

        // Check for END markers after this frame's updates and animations.
        if (CurrentState != PlayerActionState.Idle)
        {
            CheckForEnd();
        }
    }

    void HandleInput()
    {
        // Slide Left
        if (Input.GetKeyDown(slideLeftKey))
        {
            SetState(PlayerActionState.SlideLeft, slideLeftObj);
            return;
        }

        // Slide Right
        if (Input.GetKeyDown(slideRightKey))
        {
            SetState(PlayerActionState.SlideRight, slideRightObj);
            return;
        }

        // Slide Back
        if (Input.GetKeyDown(slideBackKey))
        {
            SetState(PlayerActionState.SlideBack, slideBackObj);
            return;
        }

        // Punch (randomly picks Punch1 or Punch2)
        if (Input.GetKeyDown(punchKey))
        {
            BeginPunch();
        }
    }

    void BeginPunch()
    {
        GameObject punchObj = Random.value < 0.5f ? punch1Obj : punch2Obj;
        SetState(PlayerActionState.Punching, punchObj);
        // The enemy is told on the same frame the punch starts. The outcome depends on the enemy's
        // state at that moment, not on the punch animation.
        if (enemy != null) enemy.OnPlayerPunch();
    }

    void SetState(PlayerActionState state, GameObject obj)
    {
        if (currentStateObj != null) currentStateObj.SetActive(false);

        CurrentState = state;
        currentStateObj = obj;
        // obj is used without a null check, so every state object must be assigned. A missing one
        // throws here.
        obj.SetActive(true);

        // Each state has its own "END" child.
        currentEndMarker = obj.transform.Find("END");
        if (currentEndMarker != null)
        {
            currentEndMarker.gameObject.SetActive(false);
        }
    }

    void CheckForEnd()
    {
        if (currentEndMarker == null) return;
        if (!currentEndMarker.gameObject.activeSelf) return;

        // END is turned off before leaving so the same object can be reused by a later SetState
        // without ending at once.
        currentEndMarker.gameObject.SetActive(false);
        currentStateObj.SetActive(false);

        CurrentState = PlayerActionState.Idle;
        currentStateObj = idleObj;
        idleObj.SetActive(true);
    }

    /// <summary>
    /// Call this (usually from the Enemy script) when an attack connects.
    /// The enemy has already checked whether the player was in a valid dodge state.
    /// </summary>
    public void TakeDamage(int amount)
    {
        if (dead) return;

        int previousHealth = currentHealth;
        currentHealth = Mathf.Max(0, currentHealth - amount);

        // A new hit restarts the count from the health in effect before this hit, not from the
        // number on screen, so the text may jump before it counts down.
        if (healthAnimCoroutine != null) StopCoroutine(healthAnimCoroutine);
        healthAnimCoroutine = StartCoroutine(AnimateHealthText(previousHealth, currentHealth));

        if (hitFeedbackCoroutine != null) StopCoroutine(hitFeedbackCoroutine);
        hitFeedbackCoroutine = StartCoroutine(HitFeedbackRoutine());

        if (currentHealth <= 0)
        {
            // Death only blocks further input and damage. The current action object is left as it
            // is.
            dead = true;
            if (gameOverObj != null) gameOverObj.SetActive(true);
        }
    }

    void SetHealthTextImmediate(int health)
    {
        if (healthText == null) return;
        // At maxHealth 100 and health 37, this shows "37%". The value is rounded, so 1 of 300
        // shows "0%".
        int percent = Mathf.RoundToInt((float)health / maxHealth * 100f);
        healthText.text = percent + "%";
    }

    IEnumerator AnimateHealthText(int from, int to)
    {
        float t = 0f;
        while (t < healthCountDuration)
        {
            // Counting and shaking freeze while paused instead of finishing in the background.
            if (PauseManager.IsPaused) { yield return null; continue; }

            t += Time.deltaTime;
            float progress = Mathf.Clamp01(t / healthCountDuration);

            int displayed = Mathf.RoundToInt(Mathf.Lerp(from, to, progress));
            SetHealthTextImmediate(displayed);

            // Shake faded out over its own (usually shorter) duration.
            if (healthText != null && shakeDuration > 0f)
            {
                float shakeProgress = Mathf.Clamp01(t / shakeDuration);
                // The shake reaches zero at shakeDuration. If that is longer than
                // healthCountDuration, the text snaps back to rest when the count ends, with the
                // shake not yet faded.
                float fade = 1f - shakeProgress;
                Vector2 offset = Random.insideUnitCircle * shakeMagnitude * fade;
                healthText.rectTransform.anchoredPosition = healthTextOriginalPos + offset;
            }

            yield return null;
        }

        SetHealthTextImmediate(to);
        if (healthText != null)
        {
            healthText.rectTransform.anchoredPosition = healthTextOriginalPos;
        }
    }

    IEnumerator HitFeedbackRoutine()
    {
        if (hitUIObj == null) yield break;

        // Re-trigger cleanly if already showing from a previous hit.
        hitUIObj.SetActive(false);
        hitUIObj.SetActive(true);

        Transform end = hitUIObj.transform.Find("END");
        if (end != null)
        {
            end.gameObject.SetActive(false);

            // Safety timeout (counted in unpaused time) so the hit feedback
            // UI can't stay on-screen forever if END never fires.
            float safety = 3f;
            float elapsed = 0f;
            while (!end.gameObject.activeSelf && elapsed < safety)
            {
                // Paused frames add no time, so the 3-second limit counts only unpaused play.
                if (!PauseManager.IsPaused) elapsed += Time.deltaTime;
                yield return new WaitForEndOfFrame();
            }

            // Turn it OFF again once its END marker fired, instead of leaving it
            // stuck active forever.
            end.gameObject.SetActive(false);
        }

        hitUIObj.SetActive(false);
    }
}
