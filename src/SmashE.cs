/*
 * Tracks whether a key is being tapped repeatedly. Each press refreshes a timestamp, and the
 * player counts as smashing while the last press is no more than smashWindow seconds old. Update
 * compares that result with the stored state and acts only when it flips. Each flip runs one pair
 * of enable/disable lists plus its event, once. Targets are toggled through per-target coroutines,
 * and one optional global delay can replace all individual delays.
 */
using System.Collections.Generic;
using UnityEngine;

public class SmashE : MonoBehaviour
{
    [System.Serializable]
    public class SmashTarget
    {
        public GameObject targetObject;
        public float delay;
    }

    [Header("Input")]
    public KeyCode mashKey = KeyCode.E;
    [Tooltip("How long (seconds) after the last tap the player is still considered 'smashing'.\n" +
             "Lower value = state switches back to Not-Pressing faster after you stop tapping.")]
    public float smashWindow = 0.25f;

    [Header("Global Delay Override")]
    [Tooltip("If true, ignores each target's individual delay and uses globalDelayAll for everything.")]
    public bool overrideAllDelays = false;
    public float globalDelayAll;

    [Header("While Smashing (Pressing State)")]
    public List<SmashTarget> pressingEnable = new List<SmashTarget>();
    public List<SmashTarget> pressingDisable = new List<SmashTarget>();

    [Header("While NOT Smashing (Idle State)")]
    public List<SmashTarget> notPressingEnable = new List<SmashTarget>();
    public List<SmashTarget> notPressingDisable = new List<SmashTarget>();

    // --- Runtime ---
    private float lastPressTime = -999f;
    private bool isPressingState = false;

    // State-change events if you want to hook into other scripts
    public event System.Action onEnterPressingState;
    public event System.Action onEnterNotPressingState;

    private void Update()
    {
        if (Input.GetKeyDown(mashKey))
        {
            lastPressTime = Time.time;
        }

        // Example: smashWindow 0.25, last tap at 10.0. At 10.2 the gap of 0.2 keeps pressing true;
        // at 10.3 the gap of 0.3 turns it false and the idle lists run.
        bool shouldBePressing = (Time.time - lastPressTime) <= smashWindow;

        // Only fire events on actual edge transitions (most efficient)
        if (shouldBePressing != isPressingState)
        {
            // The stored state is updated before the lists run, so a listener reading
            // IsInPressingState already sees the new value.
            isPressingState = shouldBePressing;

            if (isPressingState)
                EnterPressingState();
            else
                EnterNotPressingState();
        }
    }

    // ==========================================
    //  STATE TRANSITIONS
    // ==========================================
    private void EnterPressingState()
    {
        // The enable list is scheduled before the disable list, and the event fires after both.
        // Targets with a positive delay are still pending when listeners run.
        RunList(pressingEnable, true);
        RunList(pressingDisable, false);
        onEnterPressingState?.Invoke();
    }

    private void EnterNotPressingState()
    {
        RunList(notPressingEnable, true);
        RunList(notPressingDisable, false);
        onEnterNotPressingState?.Invoke();
    }

    // ==========================================
    //  HELPERS
    // ==========================================
    private void RunList(List<SmashTarget> list, bool state)
    {
        if (list == null) return;   // safety check in case the list is null
        foreach (SmashTarget target in list)
        {
            // Null entries and empty slots are skipped, and the rest of the list still runs.
            if (target == null || target.targetObject == null) continue;

            // With the override on, every target in every list waits globalDelayAll, whatever its
            // own delay.
            float finalDelay = overrideAllDelays ? globalDelayAll : target.delay;
            StartCoroutine(ChangeObjectState(target.targetObject, state, finalDelay));
        }
    }

    private System.Collections.IEnumerator ChangeObjectState(GameObject obj, bool state, float delay)
    {
        // With a delay of zero or less there is no yield, so the toggle happens inside the
        // StartCoroutine call.
        if (delay > 0) yield return new WaitForSeconds(delay);
        // The object is checked again because it may have been destroyed during the wait.
        if (obj != null) obj.SetActive(state);
    }

    // Optional convenience getter for other scripts
    public bool IsInPressingState => isPressingState;
}
