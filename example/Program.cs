// The start: plays the host's part for two scenes built as the saved scenes would be.
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

Engine.AddScene("Menu", () =>
{
    var menu = new GameObject("MainMenu").AddComponent<MainMenuManager>();
    menu.newGameButton = new GameObject("NewGame").AddComponent<Button>();
    menu.loadGameButton = new GameObject("LoadGame").AddComponent<Button>();
    menu.newGameSceneName = "Level1";
    Engine.Set(menu, "blackOutImage", new GameObject("BlackOut").AddComponent<CanvasGroup>());
    new GameObject("VersionLabel").AddComponent<VersionDisplay>();
});

Engine.AddScene("Level1", () =>
{
    new GameObject("Checkpoint").AddComponent<SceneCheckpoint>();
    var quitter = new GameObject("Quitter");
    quitter.AddComponent<QuitGameScript>();
    quitter.SetActive(false);
    var entry = new DelayedActivation.DelayedEntry { target = quitter, action = DelayedActivation.ActivationAction.Enable, delayInSeconds = 2f };
    Engine.Set(new GameObject("Timer").AddComponent<DelayedActivation>(), "entries", new[] { entry });
});

Engine.LoadScene("Menu");
Engine.Frame();
Console.WriteLine("Label: " + GameObject.Find("VersionLabel").GetComponent<Text>().text);
Console.WriteLine("Load Game shown: " + (GameObject.Find("LoadGame") != null));

string scene = SceneManager.GetActiveScene().name;
Console.WriteLine("Scene: " + scene);
Console.WriteLine("Clicking New Game");
GameObject.Find("NewGame").GetComponent<Button>().onClick.Invoke();
while (!Engine.QuitRequested && Time.realtimeSinceStartup < 60f)
{
    Engine.Frame();
    if (SceneManager.GetActiveScene().name != scene)
    {
        scene = SceneManager.GetActiveScene().name;
        Console.WriteLine("Scene: " + scene + " (at " + Time.time.ToString("0.00") + " s)");
    }
}
Console.WriteLine(Engine.QuitRequested ? "Application quit." : "Stopped without a quit.");
