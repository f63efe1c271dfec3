using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Each test starts from a fresh engine with saved prefs in a file of its own.</summary>
public abstract class EngineTest : IDisposable
{
    protected static readonly string PrefsFile = Path.Combine(Path.GetTempPath(), "standin-tests-prefs-" + Environment.ProcessId + ".txt");

    protected EngineTest()
    {
        Environment.SetEnvironmentVariable("UNITY_PLAYERPREFS", PrefsFile);
        File.Delete(PrefsFile);
        Engine.Reset();
        // A script's static state is fresh at a new run too.
        typeof(PauseManager).GetProperty("IsPaused").SetValue(null, false);
    }

    /// <summary>A script that threw fails the test, as its error would show in the engine's console.</summary>
    public void Dispose() => Assert.DoesNotContain(Engine.Log, line => line.StartsWith("Exception"));

    /// <summary>Adds a scene built by the given code to the build and loads it.</summary>
    protected static void Scene(Action build, string name = "Test")
    {
        Engine.AddScene(name, build);
        Engine.LoadScene(name);
    }

    protected static T Add<T>(string name) where T : Component => new GameObject(name).AddComponent<T>();

    protected static GameObject Inactive(string name)
    {
        var go = new GameObject(name);
        go.SetActive(false);
        return go;
    }

    protected static void Frames(int count, float step = 1f / 60f)
    {
        for (int i = 0; i < count; i++) Engine.Frame(step);
    }

    /// <summary>Presses a key for one frame, then releases it.</summary>
    protected static void Tap(KeyCode key, float step = 1f / 60f)
    {
        Engine.Press(key);
        Engine.Frame(step);
        Engine.Release(key);
    }
}
