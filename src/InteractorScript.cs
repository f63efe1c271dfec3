/*
 * Shows an interaction prompt while the player is near this object's collider and the main camera
 * aims at it. On the interaction key it plays a sound, raises onInteract and schedules the listed
 * objects to be enabled or disabled. Update re-acquires the camera and the player, then
 * CheckInteraction calls SetUIActive only when the look state changes. A prompt that has a
 * CanvasGroup is claimed and released on an InteractUIController rather than toggled.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof(Collider))]
public class InteractorScript : MonoBehaviour
{
    [Header("UI Prompt")]
    public bool useSpecificInteractUI;
    public GameObject specificInteractUI;

    [Header("Interaction Settings")]
    public float interactionDistance = 3.5f;
    /// <summary>
    /// Threshold on the dot product between the camera's forward and the direction to the collider.
    /// 0.4 accepts points within about 66 degrees of the view centre, and higher values demand
    /// tighter aim.
    /// </summary>
    [Range(0f, 1f)] public float interactionAimAngle = 0.4f;
    public KeyCode interactionKey = KeyCode.E;

    [Header("Action: Individual Targets")]
    public List<TriggerTarget> objectsToEnable = new List<TriggerTarget>();
    public List<TriggerTarget> objectsToDisable = new List<TriggerTarget>();

    [Header("Action: Global Overrides")]
    public bool overrideAllDelays;
    public float globalDelayAll;

    [Space(10)]
    public bool overrideEnableDelays;
    public float globalDelayEnables;

    [Space(10)]
    public bool overrideDisableDelays;
    public float globalDelayDisables;

    [Header("Settings")]
    public bool interactOnce;

    [Header("Audio Settings")]
    public AudioClip soundToPlay;
    [Range(0f, 1f)] public float volume = 1f;
    [Range(-3f, 3f)] public float pitch = 1f;

    private bool hasInteracted;
    private Camera mainCamera;
    private GameObject player;
    private Collider interactCollider;
    private GameObject currentUI;
    /// <summary>
    /// The last fade controller this interactor claimed or released, kept so that OnDisable and the
    /// one-time branch in Update can release it.
    /// </summary>
    private InteractUIController activeController;
    private bool isPlayerInRange;
    private AudioSource audioSource;

    public event System.Action onInteract;

    private void Start()
    {
        interactCollider = GetComponent<Collider>();
        audioSource = GetComponent<AudioSource>();

        if (audioSource == null)
        {
            audioSource = gameObject.AddComponent<AudioSource>();
        }
    }

    private void Update()
    {
        // Don't allow interaction while the game is paused.
        if (PauseManager.IsPaused)
        {
            return;
        }

        // Once spent, its claim on a fading prompt is released every frame so it cannot stay claimed
        // after the final press; a plain prompt, hidden by that press, is left to other interactors.
        if (hasInteracted && interactOnce)
        {
            if (activeController != null) activeController.Release(this);
            return;
        }

        if (mainCamera == null || !mainCamera.isActiveAndEnabled)
        {
            // Re-fetched whenever the cached camera is gone or inactive. With no main camera, the
            // frame is skipped.
            mainCamera = Camera.main;
            if (mainCamera == null)
            {
                return;
            }
        }

        if (player == null || !player.activeInHierarchy)
        {
            player = GameObject.FindGameObjectWithTag("Player");
            if (player == null)
            {
                return;
            }
        }

        CheckInteraction();
    }

    private void CheckInteraction()
    {
        bool lookingAtThis = false;
        // Distance runs from the player's position to the nearest point on the collider, so large
        // objects can be reached along their whole surface. A disabled or missing collider falls
        // back to the pivot.
        Vector3 closestPoint = (interactCollider != null && interactCollider.enabled)
            ? interactCollider.ClosestPoint(player.transform.position)
            : transform.position;

        if (Vector3.Distance(player.transform.position, closestPoint) <= interactionDistance)
        {
            // The aim test uses the camera, not the player body: it takes the direction from the
            // camera to that same closest point and compares it with the camera's forward.
            Vector3 dirToPoint = (closestPoint - mainCamera.transform.position).normalized;

            if (Vector3.Dot(mainCamera.transform.forward, dirToPoint) > interactionAimAngle)
            {
                lookingAtThis = true;
            }
        }

        // Only touch the UI on a state change, not every frame.
        if (lookingAtThis && !isPlayerInRange)
        {
            isPlayerInRange = true;
            SetUIActive(true);
        }
        else if (!lookingAtThis && isPlayerInRange)
        {
            isPlayerInRange = false;
            SetUIActive(false);
        }

        if (lookingAtThis && Input.GetKeyDown(interactionKey))
        {
            ExecuteInteraction();
        }
    }

    private void OnDisable()
    {
        // Make sure a destroyed / disabled interactor never leaves the UI stuck on.
        if (isPlayerInRange) SetUIActive(false);
        isPlayerInRange = false;
        if (activeController != null)
        {
            activeController.Release(this);
        }
    }

    private void SetUIActive(bool state)
    {
        GameObject targetUI = null;

        // Resolution order is the specific prompt when the flag is on and it is assigned,
        // otherwise the shared object named InteractUI, found once and cached.
        if (useSpecificInteractUI && specificInteractUI != null)
        {
            targetUI = specificInteractUI;
        }
        else
        {
            if (currentUI == null)
            {
                // GameObject.Find only returns active objects, so this lookup succeeds only while
                // the shared prompt is active in the scene.
                currentUI = GameObject.Find("InteractUI");
            }
            targetUI = currentUI;
        }

        if (targetUI == null)
        {
            return;
        }

        // Plain UI with no fade support: fall back to the old on/off behaviour.
        if (targetUI.GetComponent<CanvasGroup>() == null)
        {
            targetUI.SetActive(state);
            return;
        }

        var controller = targetUI.GetComponent<InteractUIController>();
        if (controller == null)
        {
            if (!state)
            {
                return; // nothing to release on a UI that was never claimed
            }
            controller = targetUI.AddComponent<InteractUIController>();
        }

        activeController = controller;

        if (state)
        {
            controller.Claim(this);
        }
        else
        {
            controller.Release(this);
        }
    }

    private void ExecuteInteraction()
    {
        // The flag is set first so that, with interactOnce on, the next Update takes the
        // early-release branch and never reaches CheckInteraction again.
        hasInteracted = true;
        SetUIActive(false);

        if (soundToPlay != null && audioSource != null)
        {
            audioSource.pitch = pitch;
            audioSource.PlayOneShot(soundToPlay, volume);
        }

        onInteract?.Invoke();

        foreach (TriggerTarget target in objectsToEnable)
        {
            if (target.targetObject != null)
            {
                float finalDelay = CalculateDelay(target.delay, true);
                // Each target gets its own coroutine. Coroutines stop if this GameObject is
                // deactivated or destroyed, so any pending delayed changes are dropped in that
                // case.
                StartCoroutine(ChangeObjectState(target.targetObject, true, finalDelay));
            }
        }

        foreach (TriggerTarget target in objectsToDisable)
        {
            if (target.targetObject != null)
            {
                float finalDelay = CalculateDelay(target.delay, false);
                StartCoroutine(ChangeObjectState(target.targetObject, false, finalDelay));
            }
        }
    }

    private float CalculateDelay(float individualDelay, bool isEnable)
    {
        // Precedence is the all-delays override, then the side-specific override, then the
        // target's own delay. For example, overrideAllDelays with globalDelayAll 2 makes every
        // target wait 2 seconds.
        if (overrideAllDelays) return globalDelayAll;
        if (isEnable && overrideEnableDelays) return globalDelayEnables;
        if (!isEnable && overrideDisableDelays) return globalDelayDisables;
        return individualDelay;
    }

    private System.Collections.IEnumerator ChangeObjectState(GameObject obj, bool state, float delay)
    {
        if (delay > 0)
        {
            yield return new WaitForSeconds(delay);
        }
        // Checked after the wait because the object may have been destroyed in the meantime, and
        // destroyed Unity objects compare equal to null.
        if (obj != null)
        {
            obj.SetActive(state);
        }
    }
}
