using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Makes a character rig smoothly follow whichever "posing" duplicate is
/// currently active in the scene.
///
/// Setup:
/// 1. Keep your visible, moving character on a GameObject that has this script attached.
///    Its Animator should have Enabled = false so it doesn't fight the script.
/// 2. Create a separate, DISABLED helper GameObject (this is what `poseContainer` points at)
///    and make duplicates of the whole character rig under it as children.
/// 3. Pose each duplicate freely (arms, legs, torso...), disable its Animator, then disable
///    the duplicate's own root GameObject. Enable a duplicate's root when you want the base
///    character to match that pose.
/// 4. Drag every pose duplicate's ROOT Transform into the character's `poses` list.
///    If a pose only changes part of the body (e.g. just the arms), duplicate the matching
///    bone names into that pose's rig - any bone it doesn't have simply won't be touched.
///
/// Bones are matched by their name + their position inside the hierarchy (e.g. "Armature/Hips/Spine"),
/// so duplicates must keep the same bone names as the base character.
///
/// AUDIO NOTE: the Transition Sound uses the single AudioSource you assign below and plays once per
/// newly-triggered pose (never repeatedly over the transition). If two pose changes happen very close
/// together, the sounds overlap on that same AudioSource, and the second sound's random pitch also
/// applies to the first one that is still playing.
/// </summary>
public class Mimicker : MonoBehaviour
{
    [Tooltip("Drag in every pose duplicate's ROOT Transform (e.g. its Armature root, or the object this script sits on in each duplicate). Only one should have its own 'active' checkbox on at a time.")]
    public List<Transform> poses = new List<Transform>();

    [Header("References")]
    [Tooltip("The disabled parent GameObject that holds all pose duplicates. Optional — used only to warn you if it's accidentally left active.")]
    public GameObject poseContainer;

    [Header("What Moves")]
    [Tooltip("The root transform whose ENTIRE hierarchy (all children, e.g. the Armature and every bone) gets matched. Leave empty to use this GameObject.")]
    public Transform characterRoot;

    [Header("Transition Feel")]
    [Tooltip("Top movement speed, in units per second.")]
    public float moveSpeed = 8f;

    [Tooltip("How eased/soft the motion is. Lower = snappier, higher = floatier. Also controls rotation and scale smoothing.")]
    [Range(0.01f, 2f)]
    public float smoothTime = 0.2f;

    [Tooltip("Log a warning for bones that exist on the base character but couldn't be found (by name/path) in a given pose duplicate. Useful when setting up a new pose.")]
    public bool warnOnMissingBones = true;

    [Header("Stepped Animation (optional)")]
    [Tooltip("If on, the pose is only applied to the visible bones at 'Steps Per Second', giving a stop-motion feel instead of continuous easing.")]
    public bool useSteppedAnimation;

    [Tooltip("How many times per second the pose updates when Stepped Animation is on. Lower = choppier/more stop-motion.")]
    public float stepsPerSecond = 12f;

    [Header("Transition Sound (optional)")]
    [Tooltip("If on, plays one random sound from Transition Sounds the moment a transition starts (i.e. whenever the target pose changes) — not repeatedly during the ease.")]
    public bool playTransitionSound;

    [Tooltip("The AudioSource that plays transition sounds. See the class summary for a caveat about overlapping steps and pitch.")]
    public AudioSource audioSource;

    [Tooltip("Pool of sounds to pick from at random on each transition.")]
    public List<AudioClip> transitionSounds = new List<AudioClip>();

    [Range(0f, 1f)] public float minVolume = 0.8f;
    [Range(0f, 1f)] public float maxVolume = 1f;

    [Tooltip("Pitch range for the random sound. 1 = unaffected pitch.")]
    public float minPitch = 0.95f;
    public float maxPitch = 1.05f;

    private int _currentPoseIndex = -1;
    private bool[] _previousStates;
    /// <summary>
    /// One entry per transform under characterRoot, not the root itself, which stays free to move.
    /// </summary>
    private readonly List<BoneEntry> _boneEntries = new List<BoneEntry>();
    /// <summary>
    /// Carries the leftover time past each step, so the step rate stays steady at an uneven frame
    /// rate.
    /// </summary>
    private float _timeSinceLastStep;

    private class BoneEntry
    {
        public Transform baseBone;          // The actual bone on the visible character.
        public Transform[] poseBones;       // Matching bone on each pose rig (null if missing).
        public Vector3 defaultLocalPos;
        public Quaternion defaultLocalRot;
        public Vector3 defaultLocalScale;
        /// <summary>
        /// Working values keep easing every frame even when a stepped frame does not write them to
        /// the bones.
        /// </summary>
        public Vector3 workingLocalPos;
        public Quaternion workingLocalRot;
        public Vector3 workingLocalScale;
        public Vector3 posVelocity;
        public Vector3 scaleVelocity;
    }

    private void Awake()
    {
        if (characterRoot == null)
        {
            characterRoot = transform;
        }
    }

    private void Start()
    {
        // Every pose counts as inactive at start, so a pose already enabled counts as newly
        // enabled on the first frame and plays the sound.
        _previousStates = new bool[poses.Count];
        BuildBoneMap();
    }

    private void OnValidate()
    {
        if (poseContainer != null && poseContainer.activeSelf)
        {
            Debug.LogWarning($"[Mimicker] '{poseContainer.name}' (Pose Container) is active in the scene. It should stay disabled, or all pose duplicates will render at once.");
        }
    }

    private void BuildBoneMap()
    {
        _boneEntries.Clear();

        // Base rig: every bone under characterRoot, keyed by its relative path (e.g. "Armature/Hips/Spine").
        var baseBones = new Dictionary<string, Transform>();
        // Paths are relative to each root, so bones match by relative path. The root itself, under
        // the empty path, is left out, so whatever moves the character keeps doing so.
        CollectBones(characterRoot, "", baseBones);
        baseBones.Remove("");

        // Collect a lookup of relative-path -> transform for each pose root.
        var poseBoneLookups = new List<Dictionary<string, Transform>>();
        for (int p = 0; p < poses.Count; p++)
        {
            var lookup = new Dictionary<string, Transform>();
            if (poses[p] != null)
            {
                CollectBones(poses[p], "", lookup);
            }
            poseBoneLookups.Add(lookup);
        }

        foreach (var kvp in baseBones)
        {
            var entry = new BoneEntry
            {
                baseBone = kvp.Value,
                defaultLocalPos = kvp.Value.localPosition,
                defaultLocalRot = kvp.Value.localRotation,
                defaultLocalScale = kvp.Value.localScale,
                poseBones = new Transform[poses.Count]
            };
            entry.workingLocalPos = entry.defaultLocalPos;
            entry.workingLocalRot = entry.defaultLocalRot;
            entry.workingLocalScale = entry.defaultLocalScale;

            for (int p = 0; p < poseBoneLookups.Count; p++)
            {
                // A missing bone leaves null, so the bone eases back to its default while that
                // pose is active.
                poseBoneLookups[p].TryGetValue(kvp.Key, out entry.poseBones[p]);

                if (entry.poseBones[p] == null && warnOnMissingBones && poses[p] != null)
                {
                    Debug.LogWarning($"[Mimicker] Pose '{poses[p].name}' has no bone matching '{(kvp.Key == "" ? kvp.Value.name : kvp.Key.TrimStart('/'))}' — that bone will fall back to its default pose while this pose is active.");
                }
            }

            _boneEntries.Add(entry);
        }
    }

    private void CollectBones(Transform root, string path, Dictionary<string, Transform> dict)
    {
        // A later sibling with the same name overwrites an earlier one, so only the last one of
        // them is matched.
        dict[path] = root;
        foreach (Transform child in root)
        {
            CollectBones(child, path + "/" + child.name, dict);
        }
    }

    private void Update()
    {
        // Captured before resolving, to detect a change of pose in this frame.
        int previousIndex = _currentPoseIndex;
        ResolveActivePose();

        // Play a random transition sound the moment a NEW pose becomes active
        // (i.e. this frame changed it) — not repeatedly over the transition.
        if (playTransitionSound && _currentPoseIndex != previousIndex)
        {
            PlayRandomTransitionSound();
        }

        bool applyStep = true;
        if (useSteppedAnimation)
        {
            _timeSinceLastStep += Time.deltaTime;
            // A stepsPerSecond of zero or less turns off stepping and applies every frame.
            float stepInterval = stepsPerSecond > 0f ? 1f / stepsPerSecond : 0f;

            if (stepInterval <= 0f)
            {
                applyStep = true;
            }
            else if (_timeSinceLastStep >= stepInterval)
            {
                _timeSinceLastStep -= stepInterval;
                applyStep = true;
            }
            else
            {
                applyStep = false;
            }
        }

        // Frame-rate independent easing: with smoothTime 0.2 at 60 fps, about 8% of the remaining
        // angle is covered per frame. The Max keeps the divisor above zero.
        float rotLerp = 1f - Mathf.Exp(-Time.deltaTime / Mathf.Max(smoothTime, 0.0001f));

        foreach (var entry in _boneEntries)
        {
            // With no active pose every bone eases back to the default captured at Start.
            Transform target = _currentPoseIndex >= 0 ? entry.poseBones[_currentPoseIndex] : null;

            Vector3 targetPos = target != null ? target.localPosition : entry.defaultLocalPos;
            Quaternion targetRot = target != null ? target.localRotation : entry.defaultLocalRot;
            Vector3 targetScale = target != null ? target.localScale : entry.defaultLocalScale;

            entry.workingLocalPos = Vector3.SmoothDamp(entry.workingLocalPos, targetPos, ref entry.posVelocity, smoothTime, moveSpeed);
            entry.workingLocalRot = Quaternion.Slerp(entry.workingLocalRot, targetRot, rotLerp);
            entry.workingLocalScale = Vector3.SmoothDamp(entry.workingLocalScale, targetScale, ref entry.scaleVelocity, smoothTime, moveSpeed);

            if (!applyStep)
            {
                continue;
            }

            entry.baseBone.localPosition = entry.workingLocalPos;
            entry.baseBone.localRotation = entry.workingLocalRot;
            entry.baseBone.localScale = entry.workingLocalScale;
        }
    }

    private void PlayRandomTransitionSound()
    {
        if (audioSource == null || transitionSounds == null || transitionSounds.Count == 0)
        {
            return;
        }

        // The int overload of Random.Range excludes the maximum, so every index is valid.
        AudioClip clip = transitionSounds[Random.Range(0, transitionSounds.Count)];
        if (clip == null)
        {
            return;
        }

        // The pitch is set on the shared source, so it also affects clips still playing.
        audioSource.pitch = Random.Range(minPitch, maxPitch);
        audioSource.PlayOneShot(clip, Random.Range(minVolume, maxVolume));
    }

    private void ResolveActivePose()
    {
        // Resized if the poses list changed length at runtime; this resets the record of which
        // poses were active.
        if (_previousStates == null || _previousStates.Length != poses.Count)
        {
            _previousStates = new bool[poses.Count];
        }

        int newlyEnabledIndex = -1;
        int firstActiveIndex = -1;
        int activeCount = 0;

        for (int i = 0; i < poses.Count; i++)
        {
            if (poses[i] == null) continue;

            bool active = poses[i].gameObject.activeSelf;
            if (active)
            {
                activeCount++;
                if (firstActiveIndex == -1) firstActiveIndex = i;
                // If several poses are newly enabled in one frame, the highest index wins.
                if (!_previousStates[i]) newlyEnabledIndex = i;
            }

            _previousStates[i] = active;
        }

        if (activeCount == 0)
        {
            _currentPoseIndex = -1;
            return;
        }

        if (activeCount > 1)
        {
            // Keep the most recently turned-on duplicate, disable the rest cleanly.
            int keeper = newlyEnabledIndex != -1 ? newlyEnabledIndex : firstActiveIndex;
            // Extra active duplicates are turned off, so only one pose is ever active afterwards.
            for (int i = 0; i < poses.Count; i++)
            {
                if (poses[i] != null && i != keeper && poses[i].gameObject.activeSelf)
                {
                    poses[i].gameObject.SetActive(false);
                    _previousStates[i] = false;
                }
            }
            _currentPoseIndex = keeper;
        }
        else
        {
            _currentPoseIndex = firstActiveIndex;
        }
    }
}
