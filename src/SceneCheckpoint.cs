/*
 * Records progress in PlayerPrefs: the active scene's name under Save_LastScene, and optionally a
 * flag set to 1 under Save_Special_ followed by the ID. It runs in Start when saveOnStart is set;
 * otherwise it runs only when SaveProgress is called.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class SceneCheckpoint : MonoBehaviour
{
    private const string SAVE_SCENE_KEY = "Save_LastScene";
    
    [Header("Checkpoint Settings")]
    [Tooltip("If true, runs the save logic immediately when this scene loads. Uncheck if you want to trigger it manually via TriggerScript.")]
    public bool saveOnStart = true;
    
    /// <summary>
    /// If both flags are off, SaveProgress only calls PlayerPrefs.Save.
    /// </summary>
    [Tooltip("If true, updates the player's 'Load Game' destination to THIS scene. Uncheck if you ONLY want to unlock an achievement without changing their spawn point.")]
    public bool updateLoadDestination = true;

    [Header("Special Checkpoint (Trophies/Achievements)")]
    [Tooltip("Check this if reaching this checkpoint unlocks something in the Main Menu.")]
    public bool isSpecialCheckpoint = false;
    
    [Tooltip("The exact text ID to match in the MainMenuManager. (e.g. 'FoundSecretRoom')")]
    public string specialCheckpointID = "";

    private void Start()
    {
        if (saveOnStart)
        {
            SaveProgress();
        }
    }

    public void SaveProgress()
    {
        // Handle the Main Game Save
        if (updateLoadDestination)
        {
            // Uses the active scene, which may differ from the scene holding this object when
            // several scenes are loaded.
            string currentScene = SceneManager.GetActiveScene().name;
            PlayerPrefs.SetString(SAVE_SCENE_KEY, currentScene);
            Debug.Log("[Checkpoint] Game Saved! Next load will resume at: " + currentScene);
        }

        // Handle the Special Achievement/Trophy Save
        if (isSpecialCheckpoint && !string.IsNullOrEmpty(specialCheckpointID))
        {
            // Save as a flag (1 = true) using the ID
            PlayerPrefs.SetInt("Save_Special_" + specialCheckpointID, 1);
            Debug.Log("[Checkpoint] Special Checkpoint Unlocked: " + specialCheckpointID);
        }

        // Apply permanent storage
        PlayerPrefs.Save();
    }
}
