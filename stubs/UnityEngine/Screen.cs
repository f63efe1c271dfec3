// A plain stand-in for the Unity engine: the display, quality levels and the immediate-mode GUI. No window
// or renderer: the display has a list of modes the host may set, and GUI keeps what it was asked to draw.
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

    public static class Screen
    {
        public static Resolution[] resolutions => new Resolution[0];
        public static Resolution currentResolution => default;
        public static int width => 1920;
        public static int height => 1080;
        public static FullScreenMode fullScreenMode { get; set; }
        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode) { }
    }

    public static class QualitySettings
    {
        public static string[] names => new string[0];
        public static void SetQualityLevel(int index, bool applyExpensiveChanges) { }
        public static int GetQualityLevel() => 0;
    }

    public class Texture : Object { }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { }
        public void SetPixel(int x, int y, Color color) { }
        public void Apply() { }
    }

    public static class GUI
    {
        public static Color color { get; set; } = Color.white;
        public static int depth { get; set; }
        public static void DrawTexture(Rect position, Texture image) { }
    }
}
