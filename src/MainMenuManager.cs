using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

/// <summary>
/// Main menu controller. It wires the New Game and Load Game buttons, shows unlocked trophies, and
/// fades to black before loading a scene.
/// </summary>
public class MainMenuManager : MonoBehaviour
{
    [Header("Menu Buttons")]
    public Button newGameButton;
    public Button loadGameButton;

    [Header("Scene Loading")]
    public string newGameSceneName;

    [Header("Fade & Delay Settings")]
    [SerializeField] private CanvasGroup blackOutImage;
    [SerializeField] private float fadeDuration = 1f; // Time it takes to fade to black
    [SerializeField] private float preLoadDelay = 3f; // Time to wait after the screen turns black

    [Header("Achievements / Trophies")]
    [Tooltip("Map Special Checkpoint IDs to GameObjects in your menu.")]
    public List<UnlockableAchievement> achievements = new List<UnlockableAchievement>();
    [Tooltip("If true, starting a New Game will also wipe all unlocked trophies.")]
    public bool resetAchievementsOnNewGame = false;

    private bool isBusy = false;

    // Key used in SceneCheckpoint for the level
    private const string SAVE_SCENE_KEY = "Save_LastScene"; 

    void Start()
    {
        // 1. Ensure time is running normally just in case
        Time.timeScale = 1f;
        // Time.deltaTime and WaitForSeconds both follow timeScale, so a scale left at 0 from a
        // paused game would freeze the fade and the delay forever.
        AudioListener.pause = false;

        // 2. Initialize the Black Out Image
        if (blackOutImage != null)
        {
            blackOutImage.alpha = 0f;
            blackOutImage.interactable = false;
            blackOutImage.blocksRaycasts = false;
            blackOutImage.gameObject.SetActive(false); // Hide it completely until needed
        }

        SetupButtons();
        LoadAchievements();
    }

    private void SetupButtons()
    {
        // --- NEW GAME SETUP ---
        if (newGameButton != null)
        {
            // Removing runtime listeners first keeps a repeated setup from adding the handler
            // twice. Listeners assigned in the Inspector are not removed.
            newGameButton.onClick.RemoveAllListeners();
            newGameButton.onClick.AddListener(OnNewGameClicked);
        }

        // --- LOAD GAME SETUP ---
        if (loadGameButton != null)
        {
            loadGameButton.onClick.RemoveAllListeners();
            loadGameButton.onClick.AddListener(OnLoadGameClicked);

            // Only show the Load button if we actually have a save from SceneCheckpoint
            bool hasSave = PlayerPrefs.HasKey(SAVE_SCENE_KEY) && !string.IsNullOrEmpty(PlayerPrefs.GetString(SAVE_SCENE_KEY));
            // A key that holds an empty string counts as no save, which matches the check in
            // OnLoadGameClicked.
            loadGameButton.gameObject.SetActive(hasSave);
        }
    }

    private void LoadAchievements()
    {
        foreach (var trophy in achievements)
        {
            if (trophy.achievementObject == null || string.IsNullOrEmpty(trophy.specialCheckpointID)) continue;

            // Look for the secret Special tag from your SceneCheckpoint
            string key = "Save_Special_" + trophy.specialCheckpointID;
            // Only a stored value of exactly 1 counts as unlocked. A missing key reads as 0, so
            // the trophy stays hidden.
            bool unlocked = PlayerPrefs.GetInt(key, 0) == 1;

            trophy.achievementObject.SetActive(unlocked);
        }
    }

    private void OnNewGameClicked()
    {
        if (isBusy) return;

        // 1. Wipe the last played scene so the Load Button hides itself
        PlayerPrefs.DeleteKey(SAVE_SCENE_KEY);

        // 2. (Optional) Wipe all achievements
        if (resetAchievementsOnNewGame)
        {
            foreach (var trophy in achievements)
            {
                // This key format must match the one read in LoadAchievements, or the trophies
                // would survive the reset.
                PlayerPrefs.DeleteKey("Save_Special_" + trophy.specialCheckpointID);
            }
        }

        // Writes the deletions to disk now, so they persist even if the game quits during the
        // fade.
        PlayerPrefs.Save();

        // 3. Load the starting scene with the delay and fade!
        StartCoroutine(LoadSceneRoutine(newGameSceneName));
    }

    private void OnLoadGameClicked()
    {
        if (isBusy) return;

        string targetScene = PlayerPrefs.GetString(SAVE_SCENE_KEY, "");

        if (!string.IsNullOrEmpty(targetScene))
        {
            StartCoroutine(LoadSceneRoutine(targetScene));
        }
        else
        {
            Debug.LogWarning("Load Game clicked but no save data found!");
        }
    }

    // --- THE MAGIC FADE & DELAY COROUTINE ---
    private IEnumerator LoadSceneRoutine(string sceneName)
    {
        // Never cleared, because the coroutine always ends by loading a new scene.
        isBusy = true; // Lock the menu so players can't spam-click buttons

        // 1. FADE OUT TO BLACK
        if (blackOutImage != null)
        {
            blackOutImage.gameObject.SetActive(true);       // Turn the object on
            blackOutImage.blocksRaycasts = true;            // Blocks clicks on the menu behind it

            float timer = 0f;
            // With a fadeDuration of 0 or less, the loop is skipped and the alpha jumps straight
            // to 1 below.
            while (timer < fadeDuration)
            {
                timer += Time.deltaTime;
                // For example, timer 0.5 with duration 1 gives alpha 0.5. The clamp caps the last
                // frame's overshoot at 1.
                blackOutImage.alpha = Mathf.Clamp01(timer / fadeDuration);
                yield return null; // Waits for the next frame
            }

            blackOutImage.alpha = 1f; // Guarantee it is 100% black
        }

        // 2. THE DELAY
        yield return new WaitForSeconds(preLoadDelay);

        // 3. LOAD THE SCENE
        SceneManager.LoadScene(sceneName);
    }

    // Debug helper so you can completely wipe saves from the Inspector
    [ContextMenu("DEBUG: Clear All Save Data")]
    public void ClearSaveData()
    {
        // This removes every PlayerPrefs key in the project, not just the scene and trophy keys.
        PlayerPrefs.DeleteAll();
        PlayerPrefs.Save();
        
        // Hide the load button right now so you can see the effect in Play mode
        if (loadGameButton != null)
        {
            loadGameButton.gameObject.SetActive(false);
        }
        Debug.Log("[MainMenuManager] All save data wiped! The Load Game button is now invisible.");
    }
}
