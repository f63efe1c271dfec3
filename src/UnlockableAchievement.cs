/*
 * A serializable pairing of a checkpoint ID with the menu object to turn on once that checkpoint
 * was reached.
 */
using UnityEngine;

[System.Serializable]
public class UnlockableAchievement
{
    [Tooltip("The exact ID typed in the SceneCheckpoint script for the special level.")]
    public string specialCheckpointID;

    [Tooltip("The GameObject in the Main Menu to turn on if this checkpoint was reached.")]
    public GameObject achievementObject;
}
