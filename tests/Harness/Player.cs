using System;
using System.IO;
using System.Linq;
using System.Text;
using Mono.Data.Sqlite;

/// <summary>
/// Runs the start (Player.exe of the tests' folder, on the tests' database) with console lines,
/// pointed at a device by the database's user settings.
/// </summary>
public static class Player
{
    public static string DatabasePath
    {
        get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "StreamingAssets", "database", "tree.db"); }
    }

    /// <summary>Runs the player to the end of its input and returns its output lines.</summary>
    public static string[] Run(Device device, params string[] lines)
    {
        return Run(device, "", lines);
    }

    /// <summary>The same with the debug scene (the argument test).</summary>
    public static string[] RunDebugScene(Device device, params string[] lines)
    {
        return Run(device, "test", lines);
    }

    static string[] Run(Device device, string arguments, string[] lines)
    {
        ShippedDatabase.Restore();
        if (device != null) Sql("UPDATE userConfig SET value=? WHERE name='port'", device.Port.ToString());
        var process = Device.Mono("Player.exe", arguments);
        using (var input = new StreamWriter(process.StandardInput.BaseStream, new UTF8Encoding(false)))
        {
            foreach (var line in lines) input.WriteLine(line);
        }
        var errors = process.StandardError.ReadToEndAsync();
        var output = process.StandardOutput.ReadToEndAsync();
        if (!output.Wait(120000))
        {
            process.Kill();
            throw new TimeoutException("the player did not end");
        }
        process.WaitForExit();
        return (output.Result + errors.Result).Split('\n');
    }

    /// <summary>The rest of the output line of `show path`, the last one.</summary>
    public static string Shown(string[] output, string path)
    {
        var shown = ShownAll(output, path);
        if (shown.Length == 0) throw new Exception("nothing shown for " + path + " in:\n" + string.Join("\n", output));
        return shown[shown.Length - 1];
    }

    /// <summary>The rest of every output line of `show path`, in order.</summary>
    public static string[] ShownAll(string[] output, string path)
    {
        return output.Where(text => text.StartsWith("show " + path + ": ")).Select(text => text.Substring(("show " + path + ": ").Length)).ToArray();
    }

    /// <summary>Runs SQL on the tests' database; returns the first column of the first row.</summary>
    public static object Sql(string sql, params object[] parameters)
    {
        using (var connection = new SqliteConnection("Data Source=" + DatabasePath))
        {
            connection.Open();
            using (var command = new SqliteCommand(sql, connection))
            {
                foreach (var parameter in parameters) command.Parameters.Add(new SqliteParameter { Value = parameter });
                return command.ExecuteScalar();
            }
        }
    }
}
