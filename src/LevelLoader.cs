/*
 * Loads another scene after a real-time delay. The scene is chosen relative to the active scene's
 * build index, as an absolute build index, or by name, and with loadOnEnable set every enable of
 * the object starts a load.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;

public class LevelLoader : MonoBehaviour
{
    public enum LoadOption { LevelSkip, LevelNumber, LevelName }
    
    [SerializeField] private float additionalDelay;
    [SerializeField] private int levelsToSkip = 1;
    [SerializeField] private string levelName;

    [SerializeField] private LoadOption loadOption;
    [SerializeField] private bool loadOnEnable;

    private void OnEnable()
    {
        if (loadOnEnable){LoadNextLevel();}
    }

    public void LoadNextLevel()
    {
        int levelToLoad;
        switch (loadOption)
        {
            case LoadOption.LevelSkip:
                // LevelSkip adds levelsToSkip to the current index, so index 3 with levelsToSkip 1
                // loads index 4.
                levelToLoad = SceneManager.GetActiveScene().buildIndex + levelsToSkip;
                break;
            case LoadOption.LevelNumber:
                // LevelNumber reads levelsToSkip as an absolute build index.
                levelToLoad = levelsToSkip;
                break;
            case LoadOption.LevelName:
                StartCoroutine(LoadLevelWithDelay(levelName));
                return;
            default:
                levelToLoad = SceneManager.GetActiveScene().buildIndex + levelsToSkip;
                break;
        }

        StartCoroutine(LoadLevelWithDelay(levelToLoad));
    }

    private IEnumerator LoadLevelWithDelay(int levelIndex)
    {
        // WaitForSecondsRealtime ignores Time.timeScale, so the delay still elapses while time is
        // scaled to zero.
        yield return new WaitForSecondsRealtime(additionalDelay);
        SceneManager.LoadScene(levelIndex);
    }

    private IEnumerator LoadLevelWithDelay(string sceneName)
    {
        yield return new WaitForSecondsRealtime(additionalDelay);
        SceneManager.LoadScene(sceneName); 
    }
}
