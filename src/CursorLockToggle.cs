using UnityEngine;

/// <summary>
/// Attach to any GameObject in your scene (e.g. the Main Camera or a manager object).
/// Locks or unlocks the mouse cursor according to the 'Lock Cursor' checkbox, or via SetLocked.
/// </summary>
public class CursorLockToggle : MonoBehaviour
{
    [Header("Cursor Settings")]
    [Tooltip("Toggle this to lock/unlock the mouse cursor")]
    [SerializeField] private bool lockCursor = true;

    [Tooltip("Hide the cursor when it's locked")]
    [SerializeField] private bool hideCursorWhenLocked = true;

    private bool lastLockState; // To track changes in the checkbox

    void Start()
    {
        ApplyCursorState();
        // Recording the applied state lets Update detect later Inspector edits to the checkbox and
        // re-apply only when it actually changes.
        lastLockState = lockCursor;
    }

    void Update()
    {
        // Check if the checkbox value has changed
        if (lockCursor != lastLockState)
        {
            ApplyCursorState();
            lastLockState = lockCursor;
        }
    }

    /// <summary>
    /// Call this from your dialogue events or other scripts to toggle cursor lock.
    /// </summary>
    public void SetLocked(bool locked)
    {
        lockCursor = locked;
        ApplyCursorState();
        // Syncing lastLockState here stops the next Update from applying the same state a second
        // time.
        lastLockState = lockCursor;
    }

    /// <summary>
    /// Applies the cursor lock state based on the lockCursor bool.
    /// </summary>
    private void ApplyCursorState()
    {
        if (lockCursor)
        {
            Cursor.lockState = CursorLockMode.Locked;
            // The cursor stays visible while locked when hideCursorWhenLocked is off.
            Cursor.visible = !hideCursorWhenLocked;
        }
        else
        {
            Cursor.lockState = CursorLockMode.None;
            // Unlocking always shows the cursor, whatever hideCursorWhenLocked says.
            Cursor.visible = true;
        }
    }
}
