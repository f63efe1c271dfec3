// The start: plays the host's part for the two scenes of Scenes.cs.
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

Scenes.AddToBuild();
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
