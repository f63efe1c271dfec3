/*
 * Drives a CharacterController player with a free orbit camera. Update turns input into horizontal
 * speed, sprint, buffered and coyote-timed jumps, and gravity, and sends animator triggers and
 * sounds. LateUpdate then places the detached camera around a smoothed pivot and pulls it in when
 * a sphere cast hits geometry. Optional blocker GameObjects gate look, movement, sprint and jump
 * simply by being active in the hierarchy. Start captures the camera's offset and rotation
 * relative to the pivot, which the orbit reapplies every frame; the last orbit result is exposed
 * as a rest pose.
 */
using UnityEngine;

[RequireComponent(typeof(CharacterController))]
public class ThirdPersonController : MonoBehaviour, ICameraRestPoseProvider
{
    [Header("State Blockers (Active GameObjects)")]
    [Tooltip("If this object is active, the player cannot move or look around.")]
    public GameObject totalFreezeObject;
    [Tooltip("If this object is active, the player cannot move, but can still look around.")]
    public GameObject disableMovementObject;
    [Tooltip("If this object is active, the player cannot sprint.")]
    public GameObject disableSprintObject;
    [Tooltip("If this object is active, the player cannot jump.")]
    public GameObject disableJumpObject;

    [Header("Player Settings")]
    public float walkSpeed = 5f;
    public float sprintMultiplier = 2f;
    /// <summary>
    /// Must stay negative, because the jump takes the square root of jumpHeight * -2 * gravity, and
    /// a positive gravity makes that NaN.
    /// </summary>
    public float gravity = -9.81f;
    public float jumpHeight = 1.5f;
    /// <summary>
    /// Roughly the seconds SmoothDampAngle takes to swing the body toward the movement heading.
    /// </summary>
    public float turnSmoothTime = 0.1f;

    [Header("Optional Features")]
    public bool canSprint = true;
    public bool canJump = true;

    [Header("Movement Dynamics")]
    public float acceleration = 10f;
    public float deceleration = 15f;

    [Header("Platforming & Jumping")]
    public float fallMultiplier = 2.5f;
    public float lowJumpMultiplier = 2f;
    /// <summary>
    /// A jump fires only while both counters are positive. Coyote time allows a jump shortly after
    /// leaving the ground, and the buffer keeps an early press alive until landing.
    /// </summary>
    public float coyoteTime = 0.15f;
    public float jumpBufferTime = 0.15f;

    [Header("Camera Settings")]
    public Camera playerCamera;
    public float mouseSensitivity = 100f;
    /// <summary>
    /// Pitch limits in degrees, applied after each mouse update. Start first maps the camera's
    /// initial x angle into -180..180 so it compares correctly with these.
    /// </summary>
    public float minPitch = -89.5f;
    public float maxPitch = 89.5f;
    [Header("Camera Dynamics")]
    public float cameraFollowSpeed = 15f;
    public float sprintFovMultiplier = 1.2f;
    public float fovChangeSpeed = 5f;

    [Header("Camera Pivot")]
    [Tooltip("Optional: assign a transform at the character's head (e.g. a head bone). The camera will orbit and collide around this point instead of the CharacterController's center, which is usually belly-height and looks wrong when the collision fix pulls the camera in.")]
    public Transform cameraPivotTarget;
    [Tooltip("Used only if Camera Pivot Target is empty. Vertical offset added on top of the CharacterController's center to approximate head height.")]
    public float cameraPivotHeightOffset = 0.6f;

    [Header("Camera Collision")]
    [Tooltip("Layers the camera collides with. Uncheck layers like 'SmallProps' to let the camera clip through them.")]
    public LayerMask cameraCollisionLayers = ~0; 
    public float cameraCollisionRadius = 0.2f;
    [Tooltip("The closest the camera can get to the player to prevent seeing inside their head.")]
    public float minCameraDistance = 0.8f;
    [Tooltip("If true, the camera ignores objects without an active MeshRenderer (like invisible walls).")]
    public bool ignoreInvisibleObjects = true;

    [Header("Animation Settings")]
    public Animator playerAnimator;

    [Header("Audio: Footsteps")]
    [Tooltip("Drag and drop your footstep audio clips here.")]
    public AudioClip[] footstepSounds;
    public AudioSource footstepAudioSource;
    [Tooltip("Time in seconds between steps while walking.")]
    public float walkStepInterval = 0.5f;
    [Tooltip("Time in seconds between steps while sprinting.")]
    public float sprintStepInterval = 0.3f;
    [Range(0f, 1f)]
    public float footstepVolume = 0.5f;

    [Header("Audio: Jumping")]
    [Tooltip("Audio clip to play when the player jumps.")]
    public AudioClip jumpSound;
    [Range(0f, 1f)]
    public float jumpVolume = 0.5f;

    [Tooltip("Audio clip to play when the player lands.")]
    public AudioClip landSound;
    [Range(0f, 1f)]
    public float landVolume = 0.5f;
    /// <summary>
    /// Starts true so a player spawned on the ground does not register a landing on the first
    /// frame.
    /// </summary>
    private bool wasGrounded = true;

    private float stepTimer;
    private CharacterController characterController;
    /// <summary>
    /// Only the y component is ever changed. Horizontal motion goes through a separate Move call
    /// driven by currentSpeed.
    /// </summary>
    private Vector3 velocity;
    private float turnSmoothVelocity;

    /// <summary>
    /// Camera angles in degrees, accumulated from mouse input rather than read back from the camera
    /// transform.
    /// </summary>
    private float yaw;
    private float pitch;
    
    /// <summary>
    /// The camera's offset and rotation from the pivot with yaw and pitch removed, recorded once in
    /// Start. HandleCameraOrbit rotates them by the live angles.
    /// </summary>
    private Vector3 initialCameraOffset;
    private Quaternion initialLocalRotation;
    /// <summary>
    /// Camera hits on this layer are skipped. If no such layer exists, NameToLayer yields -1 and
    /// nothing is skipped by layer.
    /// </summary>
    private int ignoreRaycastLayer;

    private float currentSpeed;
    private float coyoteTimeCounter;
    private float jumpBufferCounter;
    private float initialFOV;
    
    // Stores the smoothed position of the orbit anchor so the camera glides instead of jittering.
    private Vector3 currentPivot;
    // The camera's local position as HandleCameraOrbit left it, which CameraShake shakes around; null until set.
    private Vector3? cameraRestPose;

    // Disables/enables the player entirely (e.g. for the title screen). When disabled the
    // GameObject is fully inactive, which stops Update/LateUpdate, the CharacterController,
    // input, footsteps, and the Animator from running. When enabled again, the animator is
    // rebound and driven once immediately so the rig snaps to its idle/grounded state instead
    // of lingering in whatever pose it was last left in (e.g. stuck in a jump or land).
    public void SetPlayerControlActive(bool active)
    {
        if (!active)
        {
            currentSpeed = 0f;
            if (playerAnimator != null)
            {
                playerAnimator.SetFloat("Speed", 0f);
            }
            gameObject.SetActive(false);
            return;
        }

        gameObject.SetActive(true);
        currentSpeed = 0f;

        if (playerAnimator != null)
        {
            playerAnimator.SetFloat("Speed", 0f);
            playerAnimator.Rebind();
            playerAnimator.Update(0f);
        }
    }

    void Start()
    {
        characterController = GetComponent<CharacterController>();
        ignoreRaycastLayer = LayerMask.NameToLayer("Ignore Raycast");

        if (footstepAudioSource == null)
        {
            // Falls back to an AudioSource on this object, adding one if none exists, so footstep,
            // jump and land sounds share one source.
            footstepAudioSource = GetComponent<AudioSource>();
            if (footstepAudioSource == null)
            {
                footstepAudioSource = gameObject.AddComponent<AudioSource>();
            }
        }

        // Detach safety check so camera doesn't spin with the player
        if (playerCamera == null) playerCamera = Camera.main; 
        if (playerCamera != null && playerCamera.transform.parent == this.transform)
        {
            playerCamera.transform.parent = null;
        }

        if (playerAnimator == null)
        {
            playerAnimator = GetComponentInChildren<Animator>();
        }

        // With no camera there is nothing to orbit and Update does nothing, so only the cursor is locked.
        if (playerCamera == null)
        {
            LockCursor();
            return;
        }

        // Safely extract the Euler angles Unity already has for the camera
        Vector3 initialEuler = playerCamera.transform.eulerAngles;
        yaw = initialEuler.y;
        pitch = initialEuler.x;

        // eulerAngles reports x in 0..360, so a camera tilted up by 10 degrees reads 350.
        // Subtracting 360 gives -10, which the pitch clamp handles correctly.
        if (pitch > 180f) pitch -= 360f;

        Quaternion initialRotation = Quaternion.Euler(pitch, yaw, 0f);
        Vector3 initialPivot = GetCameraPivotPosition();

        // Example: a camera 4 m behind a level pivot at yaw 0 stores (0, 0, -4). HandleCameraOrbit
        // later rotates that by the live yaw and pitch.
        initialCameraOffset = Quaternion.Inverse(initialRotation) * (playerCamera.transform.position - initialPivot);
        // Keeps any roll or other residual rotation the camera started with, so it can be
        // reapplied on top of the orbit rotation.
        initialLocalRotation = Quaternion.Inverse(initialRotation) * playerCamera.transform.rotation;
        // Seeding the smoothed pivot here stops the camera gliding in from the world origin on the
        // first frame.
        currentPivot = initialPivot;

        if (playerCamera != null)
        {
            // Sprint FOV is scaled from this captured value, and the camera eases back to it when
            // sprinting stops.
            initialFOV = playerCamera.fieldOfView;
        }

        LockCursor();
    }

    void Update()
    {
        if (PauseManager.IsPaused)
        {
            return;
        }

        HandleMovementAndRotation();
    }

    void LateUpdate()
    {
        if (PauseManager.IsPaused || playerCamera == null)
        {
            return;
        }
        
        // The camera runs in LateUpdate so it reads the body's position after this frame's Move
        // calls in Update.
        HandleCameraOrbit();
    }

    // ==========================================
    // MOVEMENT & PLATFORMING
    // ==========================================
    void HandleMovementAndRotation()
    {
        bool isGroundedNow = characterController.isGrounded;
        
        // Check Total Freeze
        bool isTotallyFrozen = totalFreezeObject != null && totalFreezeObject.activeInHierarchy;
        
        // State Checks
        bool isMovementDisabled = isTotallyFrozen || (disableMovementObject != null && disableMovementObject.activeInHierarchy);
        bool isSprintDisabled = disableSprintObject != null && disableSprintObject.activeInHierarchy;
        bool isJumpDisabled = disableJumpObject != null && disableJumpObject.activeInHierarchy;

        if (isGroundedNow && !wasGrounded)
        {
            // Check against a negative velocity offset prevents triggering if stepping off an edge
            if (velocity.y < 0.1f)
            {
                if (playerAnimator != null)
                {
                    // Clearing Jump keeps a still-queued jump trigger from firing after the
                    // landing.
                    playerAnimator.ResetTrigger("Jump"); 
                    playerAnimator.SetTrigger("Land");
                }

                if (landSound != null && footstepAudioSource != null)
                {
                    footstepAudioSource.PlayOneShot(landSound, landVolume);
                }
            }
        }
        
        // Timers
        if (isGroundedNow)
        {
            coyoteTimeCounter = coyoteTime;
            // A small constant downward speed keeps the controller pressing into the ground, so
            // isGrounded keeps reporting contact instead of fall speed building up while standing.
            if (velocity.y < 0f) velocity.y = -2f; 
        }
        else
        {
            // Goes below zero while airborne, and any value at or below zero means the grace
            // period is over.
            coyoteTimeCounter -= Time.deltaTime;
        }

        if (!isTotallyFrozen && !isMovementDisabled && !isJumpDisabled && Input.GetButtonDown("Jump"))
        {
            // A press refills the buffer; every other frame drains it, so one press stays valid
            // for jumpBufferTime seconds. While blocked, presses are ignored but the buffer still
            // drains.
            jumpBufferCounter = jumpBufferTime;
        }
        else
        {
            jumpBufferCounter -= Time.deltaTime;
        }

        // Input
        float moveHorizontal = isMovementDisabled ? 0f : Input.GetAxisRaw("Horizontal");
        float moveVertical = isMovementDisabled ? 0f : Input.GetAxisRaw("Vertical");
        // After normalizing, the magnitude is either 0 or 1, so the 0.1 thresholds below only test
        // whether there is any input.
        Vector3 direction = new Vector3(moveHorizontal, 0f, moveVertical).normalized;

        float targetSpeed = 0f;
        bool isSprinting = false;

        // Target Speed Determination
        if (direction.magnitude >= 0.1f)
        {
            targetSpeed = walkSpeed;
            
            // Only apply sprint if allowed (canSprint bool) AND not blocked by the GameObject (isSprintDisabled)
            if (canSprint && !isSprintDisabled && Input.GetKey(KeyCode.LeftShift))
            {
                targetSpeed = walkSpeed * sprintMultiplier;
                isSprinting = true;
            }
        }

        // Acceleration & Decceleration
        float changeRate = direction.magnitude >= 0.1f ? acceleration : deceleration;
        // Example: at 60 fps with acceleration 10, t is about 0.167, so from rest toward walkSpeed
        // 5 the speed reaches about 0.83 after one frame.
        currentSpeed = Mathf.Lerp(currentSpeed, targetSpeed, changeRate * Time.deltaTime);

        // Apply Movement
        float normalizedAnimSpeed = 0f;

        if (currentSpeed > 0.1f && direction.magnitude >= 0.1f)
        {
            // Adding the camera yaw makes forward mean away from the camera. For example, pressing
            // right (x 1, z 0) adds 90 degrees to the camera heading.
            float targetAngle = Mathf.Atan2(direction.x, direction.z) * Mathf.Rad2Deg + playerCamera.transform.eulerAngles.y;
            float angle = Mathf.SmoothDampAngle(transform.eulerAngles.y, targetAngle, ref turnSmoothVelocity, turnSmoothTime);
            
            // The body turns gradually, but moveDir uses targetAngle directly. Movement therefore
            // follows the input at once while the model catches up.
            transform.rotation = Quaternion.Euler(0f, angle, 0f);

            Vector3 moveDir = Quaternion.Euler(0f, targetAngle, 0f) * Vector3.forward;
            characterController.Move(moveDir.normalized * currentSpeed * Time.deltaTime);
            
            // UI Animation Speed Logic
            normalizedAnimSpeed = isSprinting ? 2f : (currentSpeed / walkSpeed);

            // Footstep Audio Logic
            if (isGroundedNow) // Optional: Only play footsteps when physically on the ground
            {
                stepTimer -= Time.deltaTime;
                if (stepTimer <= 0f)
                {
                    PlayFootstep();
                    // Footsteps fire when the timer runs out, then the timer is refilled with the
                    // interval for the current gait.
                    stepTimer = isSprinting ? sprintStepInterval : walkStepInterval;
                }
            }
        }
        // Keep walking forward while sliding down to zero
        else if (currentSpeed > 0.1f)
        {
            // With no input, the body keeps moving along its facing while currentSpeed decays
            // under the deceleration rate.
            Vector3 moveDir = transform.forward;
            characterController.Move(moveDir.normalized * currentSpeed * Time.deltaTime);
            
            // Reset step timer so they take an immediate step as they start walking again
            stepTimer = 0f; 
        }
        else
        {
            // Reset timer when completely stopped so there isn't instant footstep spam on start
            stepTimer = 0f;
        }

        // UI Animation Speed Logic
        if (playerAnimator != null) playerAnimator.SetFloat("Speed", normalizedAnimSpeed);

        // FOV Dynamics
        if (playerCamera != null)
        {
            float targetFOV = isSprinting ? (initialFOV * sprintFovMultiplier) : initialFOV;
            // Eases toward the target FOV at fovChangeSpeed per second, so widening and narrowing
            // both blend rather than snap.
            playerCamera.fieldOfView = Mathf.Lerp(playerCamera.fieldOfView, targetFOV, fovChangeSpeed * Time.deltaTime);
        }

        // Jumping
        if (canJump && !isJumpDisabled && !isMovementDisabled && jumpBufferCounter > 0f && coyoteTimeCounter > 0f)
        {
            // This is the launch speed that reaches jumpHeight under gravity, sqrt(2 * h * |g|).
            // For example, 1.5 m at -9.81 gives about 5.42 m/s.
            velocity.y = Mathf.Sqrt(jumpHeight * -2f * gravity);
            jumpBufferCounter = 0f;
            // Both counters are cleared so one press gives one jump and the same grounded window
            // cannot be reused.
            coyoteTimeCounter = 0f;

            if (playerAnimator != null) 
            {    
                playerAnimator.ResetTrigger("Land");
                playerAnimator.SetTrigger("Jump");
            }

            // Play the jump sound
            if (jumpSound != null && footstepAudioSource != null)
            {
                footstepAudioSource.PlayOneShot(jumpSound, jumpVolume);
            }
        }

        // Gravity & Platformer Logic
        if (velocity.y < 0)
        {
            // Together with the unconditional gravity line below, falling applies gravity *
            // fallMultiplier in total.
            velocity.y += gravity * (fallMultiplier - 1) * Time.deltaTime;
        }
        else if (velocity.y > 0 && !Input.GetButton("Jump"))
        {
            velocity.y += gravity * (lowJumpMultiplier - 1) * Time.deltaTime;
        }
        
        velocity.y += gravity * Time.deltaTime;
        // Vertical motion is a second Move call after the horizontal one. Velocity is per second,
        // so it is scaled by deltaTime here.
        characterController.Move(velocity * Time.deltaTime);

        // Stored last so the next frame can detect the air-to-ground change that marks a landing.
        wasGrounded = isGroundedNow;
    }

    Vector3 GetCameraPivotPosition()
    {
        if (cameraPivotTarget != null)
        {
            return cameraPivotTarget.position;
        }

        // characterController.center is local but is added without the transform's rotation or
        // scale.
        return transform.position + characterController.center + Vector3.up * cameraPivotHeightOffset;
    }

    // ==========================================
    // CAMERA: ORBIT & COLLISION
    // ==========================================
    void HandleCameraOrbit()
    {
        bool isTotallyFrozen = totalFreezeObject != null && totalFreezeObject.activeInHierarchy;

        // Total freeze stops looking only; the pivot still follows the player and collision is
        // still resolved below.
        if (!isTotallyFrozen)
        {
            yaw += Input.GetAxis("Mouse X") * mouseSensitivity * Time.deltaTime;
            pitch -= Input.GetAxis("Mouse Y") * mouseSensitivity * Time.deltaTime;
            pitch = Mathf.Clamp(pitch, minPitch, maxPitch);
        }

        Quaternion targetRotation = Quaternion.Euler(pitch, yaw, 0f);
        Vector3 anchorPivot = GetCameraPivotPosition();

        // Glide the pivot toward its target each frame instead of snapping to it.
        // This is what keeps the camera from twitching on stairs (where the ground
        // dips/rises under the player), while still letting the orbit follow the
        // player over longer periods of time.
        currentPivot = Vector3.Lerp(currentPivot, anchorPivot, cameraFollowSpeed * Time.deltaTime);

        // Rotating the stored offset by yaw and pitch puts the camera on a sphere around the
        // smoothed pivot.
        Vector3 desiredOffset = targetRotation * initialCameraOffset;
        Vector3 targetPosition = currentPivot + desiredOffset;

        Vector3 rayDirection = desiredOffset.normalized;
        // The cast covers exactly the distance to the desired position, so geometry beyond the
        // camera is not considered.
        float maxDistance = desiredOffset.magnitude;

        if (ignoreInvisibleObjects)
        {
            RaycastHit[] hits = Physics.SphereCastAll(currentPivot, cameraCollisionRadius, rayDirection, maxDistance, cameraCollisionLayers, QueryTriggerInteraction.Ignore);
            // SphereCastAll does not order its results, so they are sorted nearest first before
            // the first usable hit is picked.
            System.Array.Sort(hits, (a, b) => a.distance.CompareTo(b.distance));

            foreach (RaycastHit hit in hits)
            {
                // Colliders anywhere under the player's own root never pull the camera in.
                if (hit.transform.root == transform.root) continue;
                if (hit.collider.gameObject.layer == ignoreRaycastLayer) continue;

                Renderer rend = hit.collider.GetComponent<Renderer>();
                if (rend == null || !rend.enabled) continue;

                // Example: a hit at 0.3 with minCameraDistance 0.8 places the camera 0.8 along the
                // ray.
                float collisionClampedDistance = Mathf.Max(hit.distance, minCameraDistance);
                targetPosition = currentPivot + (rayDirection * collisionClampedDistance);
                break;
            }
        }
        else
        {
            RaycastHit hit;
            if (Physics.SphereCast(currentPivot, cameraCollisionRadius, rayDirection, out hit, maxDistance, cameraCollisionLayers, QueryTriggerInteraction.Ignore))
            {
                // Only the single nearest hit is examined here. If it belongs to the player or the
                // Ignore Raycast layer, no pull-in is applied, even if other geometry lies behind
                // it.
                if (hit.transform.root != transform.root && hit.collider.gameObject.layer != ignoreRaycastLayer)
                {
                    float collisionClampedDistance = Mathf.Max(hit.distance, minCameraDistance);
                    targetPosition = currentPivot + (rayDirection * collisionClampedDistance);
                }
            }
        }

        // Position and Rotation applied precisely. No interpolation/smoothing (resolves the rubberbanding/jitter).
        playerCamera.transform.position = targetPosition;
        // Read back after the world position is set, so the rest pose is in the camera parent's
        // space, which is world space when the camera has no parent.
        cameraRestPose = playerCamera.transform.localPosition;
        // initialLocalRotation is applied after the orbit rotation, so the starting roll is kept.
        playerCamera.transform.rotation = targetRotation * initialLocalRotation;
    }

    // ==========================================
    // UTILITIES
    // ==========================================
    public bool TryGetFirstPersonCameraRestPose(out Vector3 pose)
    {
        // Until the first orbit has run, pose is zero and the method returns false, so callers can
        // tell it is not ready.
        pose = cameraRestPose ?? Vector3.zero;
        return cameraRestPose.HasValue;
    }

    void LockCursor()
    {
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;
    }

    void UnlockCursor()
    {
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;
    }

    void PlayFootstep()
    {
        // Missing clips or a missing source skip the sound, but the caller still refills the step
        // timer.
        if (footstepSounds == null || footstepSounds.Length == 0 || footstepAudioSource == null) return;

        // The integer Random.Range excludes its maximum, so any index from 0 to Length - 1 can
        // come up, including the same clip twice in a row.
        int randomIndex = Random.Range(0, footstepSounds.Length);
        footstepAudioSource.PlayOneShot(footstepSounds[randomIndex], footstepVolume);
    }
}
