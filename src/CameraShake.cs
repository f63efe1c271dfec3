using UnityEngine;

/// <summary>
/// Attach this to your Camera — it will shake when this script is enabled.
///
/// HOW IT WORKS:
/// - Plays automatically when the script is enabled (e.g. when you turn it on,
///   or if it's already enabled when the scene starts).
/// - Shakes by applying a small random offset to the camera each frame, with
///   the offset shrinking linearly to 0 as the remaining duration counts down.
/// - `shakeAmount` = how big the offset is at the START (decays to 0).
/// - `decreaseFactor` = how quickly the remaining duration counts down; 1 is
///   normal, higher = shorter, lower = longer.
/// - When it finishes, the camera snaps back to its rest position and the
///   script disables itself. With playOnlyOnce it won't play again unless you
///   re-trigger it with PlayShake() (below).
/// - Designed to overlay onto whatever else moves the camera (first-person
///   look, etc.) — it removes its previous offset before applying a new one,
///   and runs after other camera-moving scripts.
/// </summary>
[DefaultExecutionOrder(100)] // run after other camera-moving scripts this frame
public class CameraShake : MonoBehaviour
{
    public Transform camTransform;

    public float shakeDuration = 1f;  // how long the whole shake effect lasts (seconds)
    public float shakeAmount = 0.7f;  // max random movement size (in meters) at the start of the shake
    public float decreaseFactor = 1f; // how fast the shake dies down (1 = normal)

    // Auto-play when the script is turned on (applies both when enabled here or in the inspector).
    public bool playOnEnable = true;

    // If true (default), only ever shakes once — after finishing, won't re-trigger even if
    // the whole script gets disabled and re-enabled again, unless PlayShake() is called.
    // Useful if something else keeps toggling things on/off.
    // If false, each OnEnable() (or a call to PlayShake()) starts a
    // fresh shake.
    public bool playOnlyOnce = true;

    private float remainingDuration;
    private Vector3 restLocalPos; // position the camera is supposed to be at, captured before the shake moves it
    private Vector3 lastShakeOffset;
    private bool hasShakeOffset;
    private bool hasPlayed;
    private bool manualStartRequested;
    private ICameraRestPoseProvider restPoseProvider;

    void Awake()
    {
        // Camera.main is only checked once in Awake. A camera tagged later is not picked up.
        if (camTransform == null && Camera.main != null)
            camTransform = Camera.main.transform;

        if (camTransform != null)
            restPoseProvider = camTransform.GetComponentInParent<ICameraRestPoseProvider>();
    }

    void OnEnable()
    {
        if (camTransform == null)
        {
            Debug.LogWarning("[CameraShake] Camera transform is not assigned.");
            enabled = false;
            return;
        }

        if (restPoseProvider == null)
            restPoseProvider = camTransform.GetComponentInParent<ICameraRestPoseProvider>();

        RemoveLastShakeOffset();
        RefreshRestPose();

        // A manual request always overrides both playOnEnable and the once-only limit. Otherwise
        // the script turns itself off without shaking.
        if ((!playOnEnable && !manualStartRequested) ||
            (playOnlyOnce && hasPlayed && !manualStartRequested))
        {
            enabled = false;
            return;
        }

        manualStartRequested = false;
        BeginShake();
    }

    /// <summary>
    /// Public hook — call this from other scripts to (re)start the shake.
    /// </summary>
    public void PlayShake()
    {
        hasPlayed = false; // explicit manual trigger bypasses the once-only limit intentionally
        manualStartRequested = true;

        if (!enabled)
        {
            // Starting only the duration can race against OnEnable, which
            // caches a new rest pose. Let OnEnable start the shake after the
            // camera is back at its rest pose.
            enabled = true;
            return;
        }

        manualStartRequested = false;
        BeginShake();
    }

    private void BeginShake()
    {
        if (camTransform == null) return;

        RemoveLastShakeOffset();
        remainingDuration = shakeDuration;
        RefreshRestPose();
    }

    void LateUpdate()
    {
        // Nothing is removed or applied while paused or nearly frozen, so the last offset stays on
        // the camera until time resumes.
        if (camTransform == null || PauseManager.IsPaused || Time.timeScale < 0.01f) return;

        // The previous frame's offset is taken off first so it doesn't add up, and other movement
        // this frame is kept.
        RemoveLastShakeOffset();

        if (remainingDuration <= 0f)
        {
            hasPlayed = true;
            RestoreRestPose();
            enabled = false; // shake finished — don't run again unless triggered
            return;
        }

        RefreshRestPose();

        // Eased strength: full at the start (when ~remainingDuration == shakeDuration),
        // down to 0 over the duration.
        float progress = shakeDuration > 0f ? remainingDuration / shakeDuration : 0f;
        // Strength falls linearly: with 0.7 amount, half the duration left gives an offset of up
        // to 0.35.
        float strength = shakeAmount * progress;

        // Random jiggle — framerate doesn't matter here because it's re-randomized every frame.
        lastShakeOffset = ComputeShakeOffset(strength);
        hasShakeOffset = true;
        camTransform.localPosition = restLocalPos + lastShakeOffset;

        // Frame-rate-independent countdown, with a 'decrease' knob for tuning.
        remainingDuration -= Time.deltaTime * decreaseFactor;

        if (remainingDuration <= 0f)
        {
            hasPlayed = true;
            RestoreRestPose();
            enabled = false;
            return;
        }
    }

    void OnDisable()
    {
        RemoveLastShakeOffset();

        // Restore the rest position when disabled — prevents the
        // camera getting stuck somewhere weird if the script is turned off
        // mid-shake.
        RestoreRestPose();
        remainingDuration = 0f;
    }

    void RefreshRestPose()
    {
        if (restPoseProvider != null &&
            restPoseProvider.TryGetFirstPersonCameraRestPose(out Vector3 providerRestPose))
        {
            restLocalPos = providerRestPose;
        }
        else
        {
            restLocalPos = camTransform.localPosition;
        }
    }

    static Vector3 ComputeShakeOffset(float strength)
    {
        if (strength <= 0f) return Vector3.zero;

        Vector3 offset = Random.insideUnitSphere * strength;
        // Depth movement is cut to 15% so the shake stays mostly sideways and vertical.
        offset.z *= 0.15f;
        return offset;
    }

    void RestoreRestPose()
    {
        if (camTransform != null)
            camTransform.localPosition = restLocalPos;
    }

    void RemoveLastShakeOffset()
    {
        if (!hasShakeOffset || camTransform == null) return;

        // Only the stored offset is subtracted, so camera movement made by other scripts since the
        // last frame is kept.
        camTransform.localPosition -= lastShakeOffset;
        lastShakeOffset = Vector3.zero;
        hasShakeOffset = false;
    }
}
