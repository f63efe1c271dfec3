using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Unity only calls the trigger callbacks when a collider involved is marked as a trigger.
/// </summary>
[RequireComponent(typeof(Collider))]
public class TriggerScript : MonoBehaviour
{
    [Header("Global Overrides")]
    public bool overrideAllDelays = false;
    public float globalDelayAll = 0f;
    
    [Space(10)]
    public bool overrideEnableDelays = false;
    public float globalDelayEnables = 0f;

    [Space(10)]
    public bool overrideDisableDelays = false;
    public float globalDelayDisables = 0f;

    [Header("Individual Targets")]
    public List<TriggerTarget> objectsToEnable = new List<TriggerTarget>();
    public List<TriggerTarget> objectsToDisable = new List<TriggerTarget>();

    [Header("Settings")]
    public bool triggerOnce = true;
    private bool hasTriggered = false;

    // Event for events other Scripts may subscribe to
    public event Action onTrigger;

    [Header("Audio Settings")]
    public AudioClip soundToPlay;
    [Range(0f, 1f)] public float volume = 1f;
    [Range(-3f, 3f)] public float pitch = 1f;
    
    private AudioSource audioSource;

    void Start()
    {
        audioSource = GetComponent<AudioSource>();

        if (audioSource == null)
        {
            audioSource = gameObject.AddComponent<AudioSource>();
        }
    }

    void OnTriggerEnter(Collider other)
    {
        ProcessTrigger(other);
    }

    /// <summary>
    /// Only fires until the first trigger, so with triggerOnce off the zone fires again on each
    /// entry, not every physics step while the player stays inside.
    /// </summary>
    void OnTriggerStay(Collider other)
    {
        if (!hasTriggered) ProcessTrigger(other);
    }

    private void ProcessTrigger(Collider other)
    {
        // hasTriggered is never reset here, so a once-only trigger stays spent.
        if (hasTriggered && triggerOnce) return;

        if (other.CompareTag("Player"))
        {
            hasTriggered = true;
            
            if (soundToPlay != null && audioSource != null)
            {
                audioSource.pitch = pitch;
                audioSource.PlayOneShot(soundToPlay, volume);
            }
            
            // Fire local event
            onTrigger?.Invoke();

            // Process Enabling List
            foreach (var target in objectsToEnable)
            {
                if (target.targetObject == null) continue;

                // Determine which delay to use (Global override or Individual setting)
                float currentDelay = CalculateDelay(target.delay, true);

                // Start Coroutine to turn ON
                StartCoroutine(ChangeObjectState(target.targetObject, true, currentDelay));
            }

            // Process Disabling List
            foreach (var target in objectsToDisable)
            {
                if (target.targetObject == null) continue;

                // Determine which delay to use (Global override or Individual setting)
                float currentDelay = CalculateDelay(target.delay, false);

                // Start Coroutine to turn OFF
                StartCoroutine(ChangeObjectState(target.targetObject, false, currentDelay));
            }
        }
    }

    /// <summary>
    /// Precedence: overrideAllDelays first, then the per-list override, then the target's own
    /// delay. E.g. only overrideEnableDelays on with 2: enables wait 2s, disables keep their own
    /// delay.
    /// </summary>
    private float CalculateDelay(float individualDelay, bool isEnable)
    {
        if (overrideAllDelays) return globalDelayAll;
        
        if (isEnable && overrideEnableDelays) return globalDelayEnables;
        if (!isEnable && overrideDisableDelays) return globalDelayDisables;

        return individualDelay;
    }

    private System.Collections.IEnumerator ChangeObjectState(GameObject obj, bool state, float delay)
    {
        // Zero or negative delay applies the state at once, since the coroutine runs until its
        // first yield.
        if (delay > 0)
        {
            yield return new WaitForSeconds(delay);
        }

        // The object may be destroyed during the wait, so it is checked again.
        if (obj != null)
        {
            obj.SetActive(state);
        }
    }
}
