// A plain stand-in for the Unity engine: scenes, saved prefs, the application, the log and the cursor.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        internal readonly int handle;

        internal Scene(int handle, string name, int buildIndex)
        {
            this.handle = handle;
            this.name = name;
            this.buildIndex = buildIndex;
        }

        public string name { get; }
        public int buildIndex { get; }
        public bool IsValid() => handle != 0;
        public static bool operator ==(Scene a, Scene b) => a.handle == b.handle;
        public static bool operator !=(Scene a, Scene b) => a.handle != b.handle;
        public override bool Equals(object obj) => obj is Scene s && s.handle == handle;
        public override int GetHashCode() => handle;
    }

    public static class SceneManager
    {
        public static Scene GetActiveScene() => Engine.activeScene;

        /// <summary>The load takes effect at the end of the frame.</summary>
        public static void LoadScene(string sceneName)
        {
            int index = Engine.SceneIndex(sceneName);
            if (index < 0) Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings");
            else Engine.pendingLoad = index;
        }

        public static void LoadScene(int sceneBuildIndex)
        {
            if (sceneBuildIndex < 0 || sceneBuildIndex >= Engine.SceneCountInBuild) Debug.LogError("Scene with build index " + sceneBuildIndex + " couldn't be loaded because it has not been added to the build settings");
            else Engine.pendingLoad = sceneBuildIndex;
        }
    }
}

namespace UnityEngine
{
    using UnityEngine.SceneManagement;

    /// <summary>
    /// Saved keys. Save writes them to the file named by the environment variable UNITY_PLAYERPREFS
    /// (by default playerprefs.txt in the user's local application data), which the next run reads back.
    /// </summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, object> keys;

        /// <summary>
        /// An engine reset drops keys that weren't saved; the next access reads the file again.
        /// </summary>
        static PlayerPrefs() => Engine.ResetHooks += () => keys = null;

        /// <summary>
        /// Unlike Unity, which keeps prefs in a platform store such as the Windows registry, this
        /// stub keeps them in a text file with one tab-separated line per key: a type letter (i, f
        /// or s), then the escaped key and the escaped value.
        /// </summary>
        static string FilePath => Environment.GetEnvironmentVariable("UNITY_PLAYERPREFS") is string p && p != ""
            ? p : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "unity-standin", "playerprefs.txt");

        static Dictionary<string, object> Keys
        {
            get
            {
                if (keys != null) return keys;
                keys = new Dictionary<string, object>();
                if (!File.Exists(FilePath)) return keys;
                foreach (string line in File.ReadAllLines(FilePath))
                {
                    string[] f = line.Split('\t');
                    if (f.Length < 3) continue;
                    string key = Uri.UnescapeDataString(f[1]), value = Uri.UnescapeDataString(f[2]);
                    keys[key] = f[0] == "i" ? int.Parse(value, CultureInfo.InvariantCulture)
                        : f[0] == "f" ? float.Parse(value, CultureInfo.InvariantCulture) : (object)value;
                }
                return keys;
            }
        }

        public static void SetInt(string key, int value) => Keys[key] = value;
        public static void SetFloat(string key, float value) => Keys[key] = value;
        public static void SetString(string key, string value) => Keys[key] = value;
        public static int GetInt(string key, int defaultValue = 0) => Keys.TryGetValue(key, out object v) && v is int i ? i : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0f) => Keys.TryGetValue(key, out object v) && v is float f ? f : defaultValue;
        public static string GetString(string key, string defaultValue = "") => Keys.TryGetValue(key, out object v) && v is string s ? s : defaultValue;
        public static bool HasKey(string key) => Keys.ContainsKey(key);
        public static void DeleteKey(string key) => Keys.Remove(key);
        public static void DeleteAll() => Keys.Clear();

        public static void Save()
        {
            var lines = new List<string>();
            foreach (var kv in Keys)
            {
                string type = kv.Value is int ? "i" : kv.Value is float ? "f" : "s";
                string value = Convert.ToString(kv.Value, CultureInfo.InvariantCulture);
                lines.Add(type + "\t" + Uri.EscapeDataString(kv.Key) + "\t" + Uri.EscapeDataString(value));
            }
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(FilePath)));
            File.WriteAllLines(FilePath, lines);
        }
    }

    public static class Application
    {
        /// <summary>The product version set in the build (Directory.Build.props).</summary>
        public static string version =>
            typeof(Application).Assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>().InformationalVersion;

        /// <summary>Ends the host's run: the host stops running frames.</summary>
        public static void Quit() => Engine.QuitRequested = true;
    }

    public static class Debug
    {
        static void Write(string line)
        {
            Engine.Log.Add(line);
            Console.WriteLine(line);
        }

        public static void Log(object message) => Write(message?.ToString());
        public static void LogWarning(object message) => Write("Warning: " + message);
        public static void LogError(object message) => Write("Error: " + message);
        public static void LogException(Exception exception) => Write("Exception: " + exception);
    }

    public enum CursorLockMode { None, Locked, Confined }

    public static class Cursor
    {
        static Cursor() => Engine.ResetHooks += () => { lockState = CursorLockMode.None; visible = true; };

        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; } = true;
    }
}
