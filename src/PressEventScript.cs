/*
 * Turns a key press into a single burst of actions. When interactionKey goes down and
 * PauseManager.IsPaused is false, the component plays an optional sound and raises onInteract. It
 * then schedules each non-null enable and disable target in its own coroutine. CalculateDelay
 * picks each target's wait, with the global overrides taking precedence over the per-target value.
 * With interactOnce set, the first press latches the component off for the rest of its life.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class TriggerTarget
{
    public GameObject targetObject;
    /// <summary>
    /// Seconds to wait before toggling. Zero or negative toggles at once, and any active global
    /// override replaces this value.
    /// </summary>
    public float delay;
}

public class PressEventScript : MonoBehaviour
{
    [Header("Input Settings")]
    public KeyCode interactionKey = KeyCode.E;

    [Header("Action: Global Overrides")]
    public bool overrideAllDelays;
    public float globalDelayAll; 

    [Space(10)]
    public bool overrideEnableDelays;
    public float globalDelayEnables;

    [Space(10)]
    public bool overrideDisableDelays;
    public float globalDelayDisables;

    [Header("Action: Individual Targets")]
    public List<TriggerTarget> objectsToEnable = new List<TriggerTarget>();
    public List<TriggerTarget> objectsToDisable = new List<TriggerTarget>();

    [Header("Settings")]
    public bool interactOnce = false;

    [Header("Audio Settings")]
    public AudioClip soundToPlay;
    [Range(0f, 1f)] public float volume = 1f;
    [Range(-3f, 3f)] public float pitch = 1f;
    
    /// <summary>
    /// Set on every interaction but read only when interactOnce is true. It is never reset, so a
    /// one-time trigger stays spent.
    /// </summary>
    private bool hasInteracted = false;
    private AudioSource audioSource;
    
    public event System.Action onInteract;

    void Start()
    {
        audioSource = GetComponent<AudioSource>();
        if (audioSource == null)
        {
            audioSource = gameObject.AddComponent<AudioSource>();
        }
    }

    void Update()
    {
        if (PauseManager.IsPaused)
        {
            return;
        }

        if (hasInteracted && interactOnce) return;

        if (Input.GetKeyDown(interactionKey))
        {
            ExecuteInteraction();
        }
    }

    void ExecuteInteraction()
    {
        hasInteracted = true;

        // Play Sound with Pitch Modifier
        if (soundToPlay != null && audioSource != null)
        {
            // Pitch is set on the shared source before PlayOneShot, so it also applies to anything
            // else playing through this AudioSource.
            audioSource.pitch = pitch;
            audioSource.PlayOneShot(soundToPlay, volume);
        }

        // Trigger external event
        onInteract?.Invoke();

        // Handle Enables
        foreach (TriggerTarget target in objectsToEnable)
        {
            if (target.targetObject == null) continue;
            
            float finalDelay = CalculateDelay(target.delay, true);
            // Each target gets its own coroutine, so several delays count down in parallel rather
            // than one after another.
            StartCoroutine(ChangeObjectState(target.targetObject, true, finalDelay));
        }

        // Handle Disables
        foreach (TriggerTarget target in objectsToDisable)
        {
            if (target.targetObject == null) continue;
            
            float finalDelay = CalculateDelay(target.delay, false);
            StartCoroutine(ChangeObjectState(target.targetObject, false, finalDelay));
        }
    }

    /// <summary>
    /// Example: overrideAllDelays off, overrideEnableDelays on with globalDelayEnables 2, and a
    /// target delay of 0.5. This returns 2 for an enable but 0.5 for a disable, unless
    /// overrideDisableDelays is also on.
    /// </summary>
    private float CalculateDelay(float individualDelay, bool isEnable)
    {
        // Priority 1: All Delay Override
        if (overrideAllDelays) return globalDelayAll;
        
        // Priority 2: Specific Type Override
        if (isEnable && overrideEnableDelays) return globalDelayEnables;
        if (!isEnable && overrideDisableDelays) return globalDelayDisables;

        // Default: Use Target Specific Delay
        return individualDelay;
    }

    System.Collections.IEnumerator ChangeObjectState(GameObject obj, bool state, float delay)
    {
        // With a delay of zero or less there is no yield, so the object switches during the
        // StartCoroutine call itself.
        if (delay > 0) yield return new WaitForSeconds(delay);
        // The object is checked again because it may have been destroyed while the coroutine
        // waited.
        if (obj != null) obj.SetActive(state);
    }
}
