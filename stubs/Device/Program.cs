// Stand-in for the video device, used to run the app here: it speaks the device's text protocol
// on 127.0.0.1 over TCP and UDP on one port and keeps the device's state while it runs.
// Usage: mono Device.exe [port]   (port defaults to 10001; stdin: "fan 1|0", "temp 1|0")
// Its factory values are the app's defaults: table defaultValue of the tree.db built beside it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Mono.Data.Sqlite;

public static class Program
{
    private static readonly object gate = new object();
    private static readonly object logGate = new object();

    // Current values and stored pattern values by set-form key; a missing key has its default.
    private static Dictionary<string, string> values = new Dictionary<string, string>();
    private static Dictionary<string, string> stored = new Dictionary<string, string>();
    // Factory values by set-form key, read once at start.
    private static Dictionary<string, string> defaults = new Dictionary<string, string>();
    // Memory lines by 4-digit hex address: 32 hex digits each.
    private static SortedDictionary<string, string> memory = new SortedDictionary<string, string>();
    private static int input = 1;
    private static int pattern = 1;
    private static bool fan;
    private static bool temperature;

    public static void Main(string[] args)
    {
        int port = args.Length > 0 ? int.Parse(args[0]) : 10001;
        string database = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "StreamingAssets", "database", "tree.db");
        using (var connection = new SqliteConnection("Data Source=" + database))
        using (var command = new SqliteCommand("SELECT id, value FROM defaultValue", connection)) {
            connection.Open();
            using (var reader = command.ExecuteReader()) {
                while (reader.Read()) defaults[reader.GetString(0)] = reader.GetString(1);
            }
        }
        for (int i = 0; i < 16; i++) {
            memory[i.ToString("X4")] = new string('0', 32);
        }

        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        var udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, port));
        new Thread(() => AcceptLoop(listener)) { IsBackground = true }.Start();
        new Thread(() => UdpLoop(udp)) { IsBackground = true }.Start();
        Log("listening on 127.0.0.1:" + port + " (tcp and udp)");

        string line;
        while ((line = Console.ReadLine()) != null) {
            var parts = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length != 2) continue;
            lock (gate) {
                if (parts[0] == "fan") fan = parts[1] != "0";
                else if (parts[0] == "temp") temperature = parts[1] != "0";
                else continue;
            }
            Log("alarm " + parts[0] + " " + parts[1]);
        }
        // End of standard input does not stop the device: it runs until killed.
        Thread.Sleep(Timeout.Infinite);
    }

    private static void AcceptLoop(TcpListener listener)
    {
        while (true) {
            var client = listener.AcceptTcpClient();
            new Thread(() => Client(client)) { IsBackground = true }.Start();
        }
    }

    private static void Client(TcpClient client)
    {
        Log("tcp client " + client.Client.RemoteEndPoint);
        var stream = client.GetStream();
        var bytes = new byte[65536];
        string pending = "";
        try {
            int n;
            while ((n = stream.Read(bytes, 0, bytes.Length)) > 0) {
                bool restart;
                var reply = Encoding.ASCII.GetBytes(Handle(ref pending, Encoding.ASCII.GetString(bytes, 0, n), out restart));
                if (reply.Length > 0) stream.Write(reply, 0, reply.Length);
                if (restart) break;
            }
        }
        catch (Exception e) {
            Log("tcp client: " + e.Message);
        }
        client.Close();
        Log("tcp client closed");
    }

    private static void UdpLoop(UdpClient udp)
    {
        // One line buffer per sender, so a command split over datagrams is handled.
        var pending = new Dictionary<string, string>();
        while (true) {
            var sender = new IPEndPoint(IPAddress.Any, 0);
            byte[] bytes;
            try {
                bytes = udp.Receive(ref sender);
            }
            catch (SocketException) {
                continue;
            }
            string buffer;
            pending.TryGetValue(sender.ToString(), out buffer);
            buffer = buffer ?? "";
            bool restart;
            var reply = Encoding.ASCII.GetBytes(Handle(ref buffer, Encoding.ASCII.GetString(bytes), out restart));
            pending[sender.ToString()] = restart ? "" : buffer;
            if (reply.Length > 0) udp.Send(reply, reply.Length, sender);
        }
    }

    // Takes the complete lines out of the buffer and returns their answers, each ending in \r.
    // Stops after a restart command.
    private static string Handle(ref string pending, string text, out bool restart)
    {
        restart = false;
        pending += text;
        var reply = new StringBuilder();
        int index;
        while (!restart && (index = pending.IndexOfAny(new[] { '\r', '\n' })) >= 0) {
            string line = pending.Substring(0, index);
            pending = pending.Substring(index + 1);
            if (line.Length == 0) continue;
            Log("RX " + line);
            foreach (var answer in Answer(line)) {
                Log("TX " + answer);
                reply.Append(answer).Append('\r');
            }
            restart = line.StartsWith("#o0Hb");
        }
        return reply.ToString();
    }

    private static List<string> Answer(string line)
    {
        var answers = new List<string>();
        lock (gate) {
            if (line.Length < 5 || line[0] != '#') {
                answers.Add("#TA");
                return answers;
            }
            string key = line.Substring(1, 4);
            string value = line.Substring(5);
            switch (key) {
                case "o0dA": answers.Add("#o0dA" + Format(input)); break;
                case "o0dB": answers.Add("#o0dB" + Format(pattern)); break;
                case "o0Da": input = int.Parse(value); answers.Add("#TA"); break;
                case "o0Db": pattern = int.Parse(value); answers.Add("#TA"); break;
                case "o0kC": answers.Add("#o0kC" + Format(fan ? 1 : 0)); break;
                case "o0kD": answers.Add("#o0kD" + Format(temperature ? 1 : 0)); break;
                case "m1mR":
                    foreach (var keyValue in memory) {
                        answers.Add("#m1Mw+" + keyValue.Key + keyValue.Value);
                    }
                    break;
                case "m1Mw": memory[value.Substring(1, 4)] = value.Substring(5); answers.Add("#TA"); break;
                case "o0Ha":
                    // Factory reset: every value back to its default.
                    values.Clear();
                    stored.Clear();
                    input = 1;
                    pattern = 1;
                    answers.Add("#TA");
                    break;
                case "o0Hb":
                case "o0Fa":
                case "o0Cc":
                    // Restart (the caller then closes the link), test pattern, key lock.
                    answers.Add("#TA");
                    break;
                default:
                    if (key[0] == 'p' && key[2] == 'E' && key[3] == 'a') {
                        SavePattern(key[1], (char)('0' + int.Parse(value)));
                    }
                    else if (key[0] == 'p' && key[2] == 'E' && key[3] == 'c') {
                        ResetPattern(key[1]);
                    }
                    else if (char.IsLower(key[2]) && char.IsUpper(key[3])) {
                        string setKey = key.Substring(0, 2) + char.ToUpper(key[2]) + char.ToLower(key[3]);
                        answers.Add("#" + setKey + Value(setKey));
                        break;
                    }
                    else if (char.IsUpper(key[2]) && char.IsLower(key[3])) {
                        values[key] = value;
                    }
                    // Sets, pattern save and reset, #ping and unknown lines answer #TA.
                    answers.Add("#TA");
                    break;
            }
        }
        return answers;
    }

    private static string Value(string key)
    {
        string value;
        if (values.TryGetValue(key, out value) || defaults.TryGetValue(key, out value)) return value;
        return key[0] == 'i' && key.Substring(2) == "Fc" ? new string(' ', 32) : "+0000";
    }

    private static string Format(int n)
    {
        return (n < 0 ? "-" : "+") + Math.Abs(n).ToString("D4");
    }

    private static bool IsPatternKey(string key, char patternDigit)
    {
        return key[0] == 'p' && key[1] == patternDigit && key[2] != 'E';
    }

    // Stores pattern `from`'s current values as pattern `to`; a copy (to != from) also sets
    // pattern `to`'s current values.
    private static void SavePattern(char from, char to)
    {
        bool copy = from != to;
        foreach (var key in stored.Keys.Where(k => IsPatternKey(k, to)).ToList()) stored.Remove(key);
        if (copy) {
            foreach (var key in values.Keys.Where(k => IsPatternKey(k, to)).ToList()) values.Remove(key);
        }
        foreach (var keyValue in values.Where(kv => IsPatternKey(kv.Key, from)).ToList()) {
            string key = "p" + to + keyValue.Key.Substring(2);
            stored[key] = keyValue.Value;
            if (copy) values[key] = keyValue.Value;
        }
    }

    // Puts pattern `patternDigit`'s current values back to its stored values.
    private static void ResetPattern(char patternDigit)
    {
        foreach (var key in values.Keys.Where(k => IsPatternKey(k, patternDigit)).ToList()) values.Remove(key);
        foreach (var keyValue in stored.Where(kv => IsPatternKey(kv.Key, patternDigit))) values[keyValue.Key] = keyValue.Value;
    }

    private static void Log(string text)
    {
        lock (logGate) {
            Console.WriteLine(text);
            Console.Out.Flush();
        }
    }
}
