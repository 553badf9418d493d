using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

/// <summary>
/// The device stand-in run as its own process on a free loopback port, with what it received.
/// </summary>
public sealed class Device : IDisposable
{
    readonly Process process;
    readonly List<string> received = new List<string>();

    public int Port { get; }

    public Device()
    {
        Port = FreePort();
        process = Mono("Device.exe", Port.ToString());
        var ready = new ManualResetEventSlim();
        process.OutputDataReceived += (sender, e) =>
        {
            if (e.Data == null) return;
            lock (received)
            {
                if (e.Data.StartsWith("RX ")) received.Add(e.Data.Substring(3));
            }
            ready.Set();
        };
        process.BeginOutputReadLine();
        ready.Wait(10000);
    }

    /// <summary>Starts a program of the tests' folder under mono, its input and output piped.</summary>
    public static Process Mono(string program, string arguments)
    {
        var info = new ProcessStartInfo("mono", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, program) + " " + arguments)
        {
            UseShellExecute = false,
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            StandardOutputEncoding = Encoding.UTF8,
            WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory,
        };
        return Process.Start(info);
    }

    static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    /// <summary>The lines the device has received so far.</summary>
    public string[] Received
    {
        get { lock (received) return received.ToArray(); }
    }

    /// <summary>Types a line on the device's console (fan 1, temp 0 ...).</summary>
    public void Console(string line)
    {
        process.StandardInput.WriteLine(line);
        process.StandardInput.Flush();
    }

    /// <summary>Sends one command on a link of its own and returns the device's answer.</summary>
    public string Ask(string command)
    {
        using (var client = new TcpClient("127.0.0.1", Port))
        {
            var stream = client.GetStream();
            var bytes = Encoding.ASCII.GetBytes(command + "\r");
            stream.Write(bytes, 0, bytes.Length);
            var answer = new StringBuilder();
            int c;
            while ((c = stream.ReadByte()) >= 0 && c != '\r') answer.Append((char)c);
            return answer.ToString();
        }
    }

    /// <summary>The value part of the device's answer to a get of key (set form, e.g. "p1Ay").</summary>
    public string Value(string key)
    {
        return Ask("#" + HevData.ToRequestGet(key) + "00000").Substring(5);
    }

    public void Dispose()
    {
        try { process.Kill(); } catch (InvalidOperationException) { }
        process.Dispose();
    }
}
