using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The main scene built in the tests' process as the start builds it, connected over TCP to its
/// own device. The link is never closed here: a receive callback on a closed link throws on the
/// pool thread, which only the start's configuration (as the engine) survives.
/// </summary>
public sealed class AppScene : IDisposable
{
    public Device Device { get; } = new Device();

    public AppScene()
    {
        ShippedDatabase.Restore();
        Prefabs.Register();
        MainScene.Build();
        Host.RunFrame();
        DataStore.GetInstance().userConfig.port = Device.Port;
        Main.Connect();
        Until(() => Main.selectedInputNumber >= 1);
    }

    public MainManager Main
    {
        get { return GameObject.Find("Main").GetComponent<MainManager>(); }
    }

    /// <summary>The component T of the object at path from the scene root, inactive ones included.</summary>
    public static T Get<T>(string path) where T : Component
    {
        string[] parts = path.Split(new[] { '/' }, 2);
        Transform transform = GameObject.Find(parts[0]).transform;
        return (parts.Length == 1 ? transform : transform.Find(parts[1])).GetComponent<T>();
    }

    /// <summary>Runs frames at about 30 a second until condition holds; fails after the timeout.</summary>
    public static void Until(Func<bool> condition, double seconds = 10)
    {
        var clock = Stopwatch.StartNew();
        while (true)
        {
            Host.RunFrame();
            if (condition()) return;
            if (clock.Elapsed.TotalSeconds > seconds) throw new TimeoutException("condition not met in " + seconds + " s");
            Thread.Sleep(33);
        }
    }

    /// <summary>Runs frames for the given time.</summary>
    public static void Frames(double seconds)
    {
        var clock = Stopwatch.StartNew();
        while (clock.Elapsed.TotalSeconds < seconds)
        {
            Host.RunFrame();
            Thread.Sleep(33);
        }
    }

    public void Dispose()
    {
        Device.Dispose();
    }
}

[CollectionDefinition("App")]
public class AppCollection : ICollectionFixture<AppScene> { }

/// <summary>
/// Puts the tests' database back to the shipped tree.sql once a run, before anything opens it.
/// </summary>
public static class ShippedDatabase
{
    static bool restored;

    public static void Restore()
    {
        if (restored) return;
        restored = true;
        string folder = AppDomain.CurrentDomain.BaseDirectory;
        while (!File.Exists(Path.Combine(folder, "App.sln"))) folder = Path.GetDirectoryName(folder.TrimEnd('/'));
        File.Delete(Player.DatabasePath);
        var info = new ProcessStartInfo("sqlite3", "\"" + Player.DatabasePath + "\"") { UseShellExecute = false, RedirectStandardInput = true };
        using (var process = Process.Start(info))
        {
            process.StandardInput.Write(File.ReadAllText(Path.Combine(folder, "StreamingAssets", "database", "tree.sql")));
            process.StandardInput.Close();
            process.WaitForExit();
        }
    }
}
