using UnityEngine;
using UnityEngine.UI;

/// <summary>The two scenes of the start, built as the saved scenes would be.</summary>
public static class Scenes
{
    public static void AddToBuild()
    {
        Engine.AddScene("Menu", Menu);
        Engine.AddScene("Level1", Level1);
    }

    static void Menu()
    {
        var menu = new GameObject("MainMenu").AddComponent<MainMenuManager>();
        menu.newGameButton = new GameObject("NewGame").AddComponent<Button>();
        menu.loadGameButton = new GameObject("LoadGame").AddComponent<Button>();
        menu.newGameSceneName = "Level1";
        Engine.Set(menu, "blackOutImage", new GameObject("BlackOut").AddComponent<CanvasGroup>());
        new GameObject("VersionLabel").AddComponent<VersionDisplay>();
    }

    static void Level1()
    {
        new GameObject("Checkpoint").AddComponent<SceneCheckpoint>();
        var quitter = new GameObject("Quitter");
        quitter.AddComponent<QuitGameScript>();
        quitter.SetActive(false);
        var entry = new DelayedActivation.DelayedEntry { target = quitter, action = DelayedActivation.ActivationAction.Enable, delayInSeconds = 2f };
        Engine.Set(new GameObject("Timer").AddComponent<DelayedActivation>(), "entries", new[] { entry });
    }
}
