// A plain stand-in for the Unity engine: the display, quality levels and the immediate-mode GUI. No window
// or renderer: the display has a list of modes the host may set, and GUI keeps what it was asked to draw.
using System;
using System.IO;

namespace UnityEngine
{
    public enum FullScreenMode { ExclusiveFullScreen, FullScreenWindow, MaximizedWindow, Windowed }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }
        public override string ToString() => width + " x " + height + " @ " + refreshRate + "Hz";
    }

    /// <summary>
    /// The host's side of the display: the modes it lists and its desktop mode, and what the GUI drew on it.
    /// </summary>
    public static class DisplayHost
    {
        /// <summary>Sets the display's modes, one entry per size and refresh rate as a display lists them, and
        /// the desktop's mode; the window takes the desktop's size.</summary>
        public static void SetModes(Resolution desktop, params Resolution[] modes) => Screen.SetModes(desktop, modes);

        /// <summary>The colour of the last texture the GUI drew this frame, or null when it drew none.</summary>
        public static Color? Overlay => GUI.drawnFrame == Engine.frame ? GUI.drawnColor : (Color?)null;
    }

    public static class Screen
    {
        static Resolution[] modes;
        static Resolution desktop, display;

        static Screen()
        {
            Engine.ResetHooks += Reset;
            Reset();
        }

        static void Reset()
        {
            Resolution Mode(int w, int h, int hz) => new Resolution { width = w, height = h, refreshRate = hz };
            SetModes(Mode(1920, 1080, 60), new[] { Mode(1280, 720, 60), Mode(1280, 720, 144), Mode(1920, 1080, 60), Mode(1920, 1080, 144) });
        }

        internal static void SetModes(Resolution desktopMode, Resolution[] displayModes)
        {
            modes = (Resolution[])displayModes.Clone();
            desktop = display = desktopMode;
            width = desktop.width;
            height = desktop.height;
            fullScreenMode = FullScreenMode.FullScreenWindow;
        }

        /// <summary>The display's modes, a new array each time.</summary>
        public static Resolution[] resolutions => (Resolution[])modes.Clone();

        /// <summary>The display's mode: the desktop's, unless exclusive full screen switched it.</summary>
        public static Resolution currentResolution => display;

        public static int width { get; private set; }
        public static int height { get; private set; }
        public static FullScreenMode fullScreenMode { get; set; }

        /// <summary>Sizes the window; exclusive full screen also switches the display to that size.</summary>
        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode)
        {
            Screen.width = width;
            Screen.height = height;
            fullScreenMode = fullscreenMode;
            display = fullscreenMode == FullScreenMode.ExclusiveFullScreen
                ? new Resolution { width = width, height = height, refreshRate = desktop.refreshRate } : desktop;
        }
    }

    /// <summary>The project's quality levels: the lines of QualitySettings.txt, shipped beside the scripts.</summary>
    public static class QualitySettings
    {
        static string[] levels;
        static int level;

        static QualitySettings() => Engine.ResetHooks += () => level = 0;

        static string[] Levels
        {
            get
            {
                if (levels != null) return levels;
                string file = Path.Combine(AppContext.BaseDirectory, "QualitySettings.txt");
                levels = File.Exists(file)
                    ? Array.FindAll(File.ReadAllLines(file), l => l.Trim() != "")
                    : new string[0];
                return levels;
            }
        }

        public static string[] names => (string[])Levels.Clone();

        /// <summary>An index that names no level is ignored.</summary>
        public static void SetQualityLevel(int index, bool applyExpensiveChanges)
        {
            if (index >= 0 && index < Levels.Length) level = index;
        }

        public static int GetQualityLevel() => level;
    }

    public class Texture : Object { }

    /// <summary>Nothing is drawn, so its pixels are not kept.</summary>
    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { }
        public void SetPixel(int x, int y, Color color) { }
        public void Apply() { }
    }

    public static class GUI
    {
        internal static Color drawnColor;
        internal static int drawnFrame = -1;

        static GUI() => Engine.ResetHooks += () => { color = Color.white; depth = 0; drawnFrame = -1; };

        public static Color color { get; set; } = Color.white;
        public static int depth { get; set; }

        /// <summary>Draws nothing: keeps the tint, GUI.color, as the colour of the frame's last draw.</summary>
        public static void DrawTexture(Rect position, Texture image)
        {
            if (image == null) return;
            drawnColor = color;
            drawnFrame = Engine.frame;
        }
    }
}
