using UnityEngine;

public class SteppedAnimator : MonoBehaviour
{
    [Tooltip("Frames per second for the visual effect (e.g., 12 or 8).")]
    public float targetFramerate = 12f;
    
    private float timeSinceLastUpdate;
    /// <summary>
    /// Holds every transform under this object, itself included, with the last sampled local pose.
    /// That pose is re-applied between steps.
    /// </summary>
    private TransformData[] childrenTransforms;
    
    // Track whether we need to capture a fresh pose on the first LateUpdate.
    // When the component first enables, there's no stored pose yet, so we need
    // to capture the current animation before anything else happens.
    private bool captureCurrentPoseNextLateUpdate = true;

    private struct TransformData
    {
        public Transform transform;
        public Vector3 localPosition;
        public Quaternion localRotation;
        public Vector3 localScale;
    }

    void Awake()
    {
        CacheTransforms();
    }

    void OnEnable()
    {
        timeSinceLastUpdate = 0f;
        // Mark that we need to do a full pose refresh on the next LateUpdate.
        captureCurrentPoseNextLateUpdate = true;
    }

    void LateUpdate()
    {
        if (childrenTransforms == null || childrenTransforms.Length == 0)
        {
            // An empty cache is rebuilt lazily. Children added later are only picked up when the
            // cache is empty.
            CacheTransforms();
        }

        // On first frame after enabling, we always capture fresh so we have
        // a clean starting point, regardless of the timing accumulator.
        if (captureCurrentPoseNextLateUpdate)
        {
            // This frame keeps the live animated pose and only records it, so the first shown pose
            // is current and not the one from Awake.
            CaptureCurrentPose();
            captureCurrentPoseNextLateUpdate = false;
            return;
        }

        timeSinceLastUpdate += Time.deltaTime;
        
        // A framerate of 0 or below turns stepping off, and the live animation is sampled every
        // frame.
        float frameInterval = (targetFramerate > 0) ? (1f / targetFramerate) : 0f; 

        if (frameInterval <= 0f)
        {
            // Evaluate normally if disabled
            CaptureCurrentPose();
        }
        else
        {
            if (timeSinceLastUpdate >= frameInterval)
            {
                CaptureCurrentPose();
                // The interval is subtracted instead of resetting to zero, so leftover time
                // carries over and the average rate holds. For example, at 12 fps (0.0833 s), a
                // frame arriving at 0.09 s leaves 0.0067 s.
                timeSinceLastUpdate -= frameInterval; 
            }
            else
            {
                // Between steps, the pose the Animator wrote this frame is overwritten with the
                // last sampled pose. This runs in LateUpdate, after animation, which is why it
                // works.
                RestoreCachedPose();
            }
        }
    }

    // --- Helpers ---

    private void CacheTransforms()
    {
        // Passing true includes inactive children, so they are cached too.
        Transform[] children = GetComponentsInChildren<Transform>(true);
        childrenTransforms = new TransformData[children.Length];

        for (int i = 0; i < children.Length; i++)
        {
            childrenTransforms[i] = new TransformData
            {
                transform = children[i],
                localPosition = children[i].localPosition,
                localRotation = children[i].localRotation,
                localScale = children[i].localScale
            };
        }
    }

    private void CaptureCurrentPose()
    {
        for (int i = 0; i < childrenTransforms.Length; i++)
        {
            // Safety in case a child was destroyed dynamically during runtime
            if (childrenTransforms[i].transform != null)
            {
                childrenTransforms[i].localPosition = childrenTransforms[i].transform.localPosition;
                childrenTransforms[i].localRotation = childrenTransforms[i].transform.localRotation;
                childrenTransforms[i].localScale = childrenTransforms[i].transform.localScale;
            }
        }
    }

    private void RestoreCachedPose()
    {
        for (int i = 0; i < childrenTransforms.Length; i++)
        {
            if (childrenTransforms[i].transform != null)
            {
                childrenTransforms[i].transform.localPosition = childrenTransforms[i].localPosition;
                childrenTransforms[i].transform.localRotation = childrenTransforms[i].localRotation;
                childrenTransforms[i].transform.localScale = childrenTransforms[i].localScale;
            }
        }
    }
}
