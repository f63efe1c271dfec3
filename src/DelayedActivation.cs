/*
 * Switches each listed target on or off after a delay. Each time this component is enabled, it
 * starts one coroutine for every entry that has a target. The delay is the shared
 * overallDelayInSeconds when useOverallDelay is set, and the entry's own delay otherwise.
 * Repeating entries check again after every delay and restore the desired state if something
 * changed it, while other entries act once. Start only logs entries that lack a target, and
 * OnEnable skips those entries.
 */
using UnityEngine;

public class DelayedActivation : MonoBehaviour
{
    [Header("Objects To Enable / Disable")]
    [SerializeField] private DelayedEntry[] entries;

    [Header("Overall Delay Override")]
    [Tooltip("If checked, every entry uses 'Overall Delay In Seconds' instead of its own delay.")]
    [SerializeField] private bool useOverallDelay;

    [SerializeField] private float overallDelayInSeconds = 1f;

    public enum ActivationAction { Enable, Disable }

    [System.Serializable]
    public class DelayedEntry
    {
        public GameObject target;
        public ActivationAction action;

        [Tooltip("Ignored if 'Use Overall Delay' is checked below.")]
        public float delayInSeconds = 1f;

        [Tooltip("If checked, this entry keeps re-applying the action every 'delayInSeconds' (or the overall delay) instead of only doing it once.")]
        public bool repeatContinuously;
    }

    private void Start()
    {
        for (int i = 0; i < entries.Length; i++)
        {
            if (entries[i].target == null)
            {
                Debug.LogError("Entry " + i + ": please assign the target object in the Inspector for " + name);
            }
        }
    }

    private void OnEnable()
    {
        foreach (DelayedEntry entry in entries)
        {
            if (entry.target != null)
            {
                StartCoroutine(ApplyActionWithDelay(entry));
            }
        }
    }

    private System.Collections.IEnumerator ApplyActionWithDelay(DelayedEntry entry)
    {
        bool desiredState = entry.action == ActivationAction.Enable;
        // Example: with useOverallDelay on and 2 seconds set, an entry whose own delay is 5 still
        // waits 2 seconds.
        float delay = useOverallDelay ? overallDelayInSeconds : entry.delayInSeconds;

        if (entry.repeatContinuously)
        {
            // Runs until the coroutine is stopped, for example when this GameObject is deactivated
            // or destroyed.
            while (true)
            {
                yield return new WaitForSeconds(delay);

                // Only re-apply if something else changed it away from the target state,
                // so we don't constantly re-enable/disable (which could break Animators on it).
                if (entry.target.activeInHierarchy != desiredState)
                {
                    entry.target.SetActive(desiredState);
                }
            }
        }
        else
        {
            yield return new WaitForSeconds(delay);
            entry.target.SetActive(desiredState);
        }
    }
}
