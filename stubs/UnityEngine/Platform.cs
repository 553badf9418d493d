// Stand-in for the Unity engine (Application, Screen, Input, Time, Cursor, Resources, Debug,
// attributes and enums), used to build and run the scripts under Mono.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        /// <summary>The StreamingAssets folder beside the running program.</summary>
        public static string streamingAssetsPath => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "StreamingAssets");

        public static string version => "1.0";
        public static bool isEditor => false;

        public static void Quit() => Host.QuitRequested = true;
    }

    public enum FullScreenMode
    {
        ExclusiveFullScreen = 0,
        FullScreenWindow = 1,
        MaximizedWindow = 2,
        Windowed = 3,
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;

        /// <summary>True: the host has no window to maximise.</summary>
        public static bool fullScreen => true;

        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode)
        {
            Screen.width = width;
            Screen.height = height;
        }
    }

    public enum IMECompositionMode
    {
        Auto = 0,
        On = 1,
        Off = 2,
    }

    public static class Input
    {
        static bool held, down, up;

        /// <summary>The mouse position in screen pixels, origin at the bottom left.</summary>
        public static Vector3 mousePosition { get; internal set; }

        public static IMECompositionMode imeCompositionMode { get; set; }

        public static bool GetMouseButtonDown(int button) => button == 0 && down;
        public static bool GetMouseButtonUp(int button) => button == 0 && up;
        public static bool GetMouseButton(int button) => button == 0 && held;

        internal static void Press(bool pressed)
        {
            if (pressed == held) return;
            held = pressed;
            if (pressed) down = true; else up = true;
        }

        internal static void EndFrame() { down = false; up = false; }
    }

    public static class Time
    {
        static readonly Stopwatch clock = Stopwatch.StartNew();

        /// <summary>Real seconds since the program started.</summary>
        public static float time => (float)clock.Elapsed.TotalSeconds;
    }

    public enum CursorMode
    {
        Auto = 0,
        ForceSoftware = 1,
    }

    public static class Cursor
    {
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) { }
    }

    public class Texture2D : Object { }

    public static class Resources
    {
        internal static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();

        /// <summary>The prefab registered under path by the host, or null.</summary>
        public static Object Load(string path)
        {
            GameObject prefab;
            return prefabs.TryGetValue(path, out prefab) ? prefab : null;
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine(message);
        public static void LogError(object message) => Console.WriteLine(message);

        public static void LogException(Exception exception)
            => Console.WriteLine(exception.GetType().Name + ": " + exception.Message + "\n" + exception.StackTrace);
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class HeaderAttribute : Attribute
    {
        public readonly string header;

        public HeaderAttribute(string header) { this.header = header; }
    }

    /// <summary>Named by a using alias in the scripts; no member is called.</summary>
    public static class Random { }
}

namespace UnityEngine.SceneManagement
{
    // Only named by using directives in the scripts.
    class Placeholder { }
}

namespace UnityEngine.Networking
{
    // Only named by using directives in the scripts.
    class Placeholder { }
}

namespace UnityEngine.Assertions
{
    // Only named by using directives in the scripts.
    class Placeholder { }
}
