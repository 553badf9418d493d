using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

/// <summary>
/// The device link: connecting (socket and serial), each command's effect on the device and the
/// handling of its answer, the choice of the link kind.
/// </summary>
[Collection("App")]
public class LinkTests
{
    const string ConnectText = "Canvas/TestManage/CanvasSortChanger/HevConnectButton/Text";
    const string NetSet = "Canvas/Panel/NetSetBackUpPanel/";

    readonly AppScene app;

    public LinkTests(AppScene app) { this.app = app; }

    // Each connect runs OnConnected on another thread; it must read the start input and pattern
    // every time (it did not when the callback ran before the link was assigned).
    [Theory]
    [InlineData("tcp")]
    // Over UDP, Mono completes the connect at once and never calls back.
    [InlineData("udp")]
    public void ConnectsManyTimesAndReadsStartEachTime(string protocol)
    {
        const int times = 15;
        using (var device = new Device())
        {
            try
            {
                Player.Sql("UPDATE userConfig SET value=? WHERE name='protocolType'", protocol);
                var lines = new List<string>();
                for (int i = 0; i < times; i++)
                {
                    lines.Add("Main MainManager Connect");
                    lines.Add("wait 0.3");
                    lines.Add("show Canvas/MainUI/NormalMessageLabel");
                    // As the app's buttons allow (Connect is off while connected).
                    lines.Add("Main MainManager Disconnect");
                    lines.Add("wait 0.1");
                }
                var output = Player.Run(device, lines.ToArray());

                var shown = Player.ShownAll(output, "Canvas/MainUI/NormalMessageLabel");
                Assert.Equal(times, shown.Length);
                Assert.All(shown, line => Assert.Contains("active=True", line));
                AppScene.Until(() => device.Received.Count(line => line == "#o0dB00000") >= times, 5);
                Assert.Equal(times, device.Received.Count(line => line == "#o0dA00000"));
                Assert.Equal(times, device.Received.Count(line => line == "#o0dB00000"));
            }
            finally
            {
                Player.Sql("UPDATE userConfig SET value='tcp' WHERE name='protocolType'");
            }
        }
    }

    // The layout editor's pattern too: its windows are reloaded from the values read, not written
    // over them, and nothing counts as edited.
    [Fact]
    public void LoadAllPatternsReadsDeviceValues()
    {
        HevOptionPopup.GetInstance().SetActive(false);
        AppScene.Get<TestUIControl>("Canvas/LayoutUIControl/TestUIControl").ResetPattern(1);
        app.Device.Ask("#p1Ab+0400");
        app.Device.Ask("#p5Ab+0123");
        app.Device.Ask("#i3Fa+0002");
        var result = AppScene.Get<UnityEngine.UI.Text>("Canvas/ProgressFrame/CanvasSortChanger/TextResult");
        result.text = "";

        app.Main.LoadAllPatterns();
        AppScene.Until(() => result.text == "一括取得が完了しました", 20);

        Assert.Equal(-1f, HevConnect.GetInstance().RequestAllProgress);
        Assert.Equal("+0123", DataStore.GetInstance().Data["p5Ab"]);
        Assert.Equal("+0002", DataStore.GetInstance().Data["i3Fa"]);
        AppScene.Frames(0.2);
        Assert.Equal("+0400", DataStore.GetInstance().Data["p1Ab"]);
        Assert.False(DataStore.GetInstance().IsEditing(1));
        AppScene.Get<ProgressFrame>("Canvas/ProgressFrame").OnClose();
    }

    // Factory reset puts the device back to its defaults, the app's defaultValue table.
    [Fact]
    public void FactoryResetPutsDeviceBackToDefaults()
    {
        app.Device.Ask("#p3Cc+0123");
        int mark = app.Device.Received.Length;
        AppScene.Get<NetSetBackUpTabManager>("Canvas/NetSetBackUpTabManager").CallFactoryReset();
        AppScene.Until(() => app.Device.Received.Skip(mark).Contains("#o0Ha+0001"));
        Assert.Equal("+0250", app.Device.Value("p3Cc"));
        Assert.Equal("INPUT2".PadRight(32), app.Device.Value("i2Fc"));
    }

    // Backup save writes the memory just read, also when its last reply is handled after this
    // frame's HevConnect.Update, which saves the table: MainManager, which runs it, is held here.
    [Fact]
    public void BackupSaveWritesMemoryJustRead()
    {
        string line = "#m1Mw+0003" + Guid.NewGuid().ToString("N").ToUpper();
        app.Device.Ask(line);
        string saved = Path.Combine(Path.GetTempPath(), "backup-" + Guid.NewGuid().ToString("N") + ".txt");
        var input = Console.In;
        try
        {
            app.Main.enabled = false;
            Console.SetIn(new StringReader(saved + "\n"));
            AppScene.Get<NetSetBackUpTabManager>("Canvas/NetSetBackUpTabManager").CallBackupSave();
            AppScene.Until(() => File.Exists(saved));
            Assert.Equal(line, File.ReadAllLines(saved)[3]);
        }
        finally
        {
            app.Main.enabled = true;
            Console.SetIn(input);
            File.Delete(saved);
            UnityEngine.Host.RunFrame();
            AppScene.Get<ProgressFrame>("Canvas/ProgressFrame").OnClose();
        }
    }

    [Fact]
    public void LiveOperationChangesPatternInputAndTestPattern()
    {
        var live = AppScene.Get<LiveOperationManager>("Canvas/LiveOperationManager");
        app.Main.selectedPatternNumber = 1;

        live.PatternButtonOnclick(4);
        live.InputButtonOnclick(3);
        live.TestPattern();
        int state = Array.IndexOf(new[] { "オフ", "カラーバー", "ゼブラ" }, live.testPatternStatusText.text);
        AppScene.Until(() => app.Device.Received.Contains("#o0Fa+000" + state));

        Assert.Equal("#o0dB+0004", app.Device.Ask("#o0dB00000"));
        Assert.Equal("#o0dA+0003", app.Device.Ask("#o0dA00000"));
        Assert.Equal(new[] { "カラーバー出力", "ゼブラ出力", "テストパターン停止" }[state], live.testPatternButtonText.text);
    }

    // Save stores pattern 1 on the device; copy 1 to 2 copies the pattern keys only (input 2's
    // values stay, no new keys), on the device and in the app.
    [Fact]
    public void LayoutSetSavesAndCopiesPattern()
    {
        var layout = AppScene.Get<LayoutSetManager>("Canvas/LayoutSetManager");
        var data = DataStore.GetInstance().Data;
        app.Main.selectedPatternNumber = 1;
        app.Device.Ask("#p1Ab+0007");
        data["p1Ab"] = "+0007";
        data["i1Fa"] = "+0001";
        data["i2Fa"] = "+0002";
        string i2Fc = data["i2Fc"], i2Cd = data["i2Cd"];
        int keys = data.Count;

        layout.SavePatternParameters();
        if (layout.isCopyToggleBg.activeSelf) layout.IsCopyToggleChange();
        layout.IsCopyToggleChange();
        layout.SelectPattern(2);
        Assert.True(layout.patternCopyConfirmPanel.activeSelf);
        layout.CallCopyPattern();
        layout.SwitchPatternCopyConfirm(false);
        AppScene.Until(() => app.Device.Received.Contains("#p1Ea+0002"));

        Assert.Equal("+0007", data["p2Ab"]);
        Assert.Equal("+0002", data["i2Fa"]);
        Assert.Equal(i2Fc, data["i2Fc"]);
        Assert.Equal(i2Cd, data["i2Cd"]);
        Assert.Equal(keys, data.Count);
        Assert.False(layout.isCopyToggleBg.activeSelf);
        Assert.Equal("+0007", app.Device.Value("p2Ab"));
        // The saved pattern 1 comes back on a reset after a change.
        Assert.Contains("#p1Ea+0001", app.Device.Received);
        app.Device.Ask("#p1Ab+0001");
        app.Device.Ask("#p1Ec+0001");
        Assert.Equal("+0007", app.Device.Value("p1Ab"));
    }

    // The debug scene's socket panel: title of input 4 and the reset of every pattern.
    [Fact]
    public void DebugSocketPanelSendsTitleAndResetsPatterns()
    {
        using (var device = new Device())
        {
            Player.Sql("UPDATE userConfig SET value='1' WHERE name='isSocket'");
            device.Ask("#p2Ab+0004");
            Player.RunDebugScene(device,
                "Canvas/TestManage TestManage OnHevConnect",
                "wait 0.5",
                "Canvas/TestManage TestManage OnChange 2",
                "type Canvas/TestSocket/InputFieldTitle CAMERA A",
                "Canvas/TestSocket TestSocket OnButtonSendTitle",
                "Canvas/TestSocket TestSocket OnButtonResetPattern",
                "wait 0.5");

            Assert.Equal("CAMERA A".PadRight(32), device.Value("i4Fc"));
            Assert.Equal("-0250", device.Value("p2Ab"));
            for (int i = 1; i <= 8; i++) Assert.Contains("#p" + i + "Ec+0001", device.Received);
        }
    }

    // Backup to a file (the dialog reads the path from standard input), then restore from another
    // file: the device takes the lines, restarts and closes the link.
    [Fact]
    public void BackupSavesMemoryToFileAndRestoreRestartsDevice()
    {
        string saved = Path.Combine(Path.GetTempPath(), "backup-" + Guid.NewGuid().ToString("N") + ".txt");
        string restore = Path.Combine(Path.GetTempPath(), "restore-" + Guid.NewGuid().ToString("N") + ".txt");
        var restoreLines = Enumerable.Range(0, 16).Select(i => "#m1Mw+" + i.ToString("X4") + "0123456789ABCDEF0123456789ABCDEF").ToArray();
        File.WriteAllLines(restore, restoreLines);
        try
        {
            using (var device = new Device())
            {
                // Memory that differs from the database's rows.
                device.Ask(restoreLines[5]);
                var output = Player.Run(device,
                    "Main MainManager Connect",
                    "wait 0.5",
                    "Canvas/NetSetBackUpTabManager NetSetBackUpTabManager CallBackupSave",
                    saved,
                    "wait 1",
                    "show Canvas/ProgressFrame/CanvasSortChanger/TextResult",
                    "Canvas/NetSetBackUpTabManager NetSetBackUpTabManager CallBackupLoad",
                    restore,
                    "wait 1",
                    "show Canvas/ProgressFrame/CanvasSortChanger/TextResult",
                    "show Canvas/MainUI/NotConnectedMessageLabel");

                var results = Player.ShownAll(output, "Canvas/ProgressFrame/CanvasSortChanger/TextResult");
                Assert.Equal(2, results.Length);
                Assert.EndsWith("text=ダイレクトメモリの取得が完了しました", results[0]);
                Assert.Equal(Enumerable.Range(0, 16).Select(i => i == 5 ? restoreLines[5] : "#m1Mw+" + i.ToString("X4") + new string('0', 32)), File.ReadAllLines(saved));

                Assert.EndsWith("text=ダイレクトメモリの送信が完了しました\\n本体を再起動します", results[1]);
                Assert.StartsWith("active=True", Player.Shown(output, "Canvas/MainUI/NotConnectedMessageLabel"));
                Assert.Equal(restoreLines.Concat(new[] { "#o0Hb+0001" }), device.Received.SkipWhile(line => line != restoreLines[0]));
                Assert.Equal(restoreLines[0], device.Ask("#m1mR+9999"));
            }
        }
        finally
        {
            File.Delete(saved);
            File.Delete(restore);
        }
    }

    // Choosing TCP/IP saves isSocket 1 at quit, a port that is not a number shows the port's
    // error; the debug scene then opens the socket.
    [Fact]
    public void ChoosingTcpIpSavesSocketAndDebugSceneConnects()
    {
        using (var device = new Device())
        {
            Player.Sql("UPDATE userConfig SET value='0' WHERE name='isSocket'");
            var settings = Player.Run(device,
                "Canvas/NetSetBackUpTabManager NetSetBackUpTabManager UseRs232c true",
                "Canvas/NetSetBackUpTabManager NetSetBackUpTabManager UseRs232c false",
                "Canvas/MainTabController MainTabController MainTabChangeProcess 7",
                "type " + NetSet + "TcpIpDiv/PortInputField abc",
                NetSet + "SocketOptionsValidation SocketOptionsValidation PortOnEndEdit",
                "show " + NetSet + "TcpIpDiv/PortErrorMsg");
            Assert.Equal("1", Player.Sql("SELECT value FROM userConfig WHERE name='isSocket'"));
            Assert.StartsWith("active=True", Player.Shown(settings, NetSet + "TcpIpDiv/PortErrorMsg"));

            var output = Player.RunDebugScene(device, "Canvas/TestManage TestManage OnHevConnect", "wait 0.5", "show " + ConnectText);
            Assert.EndsWith("text=接続済み", Player.Shown(output, ConnectText));
            Assert.Contains("#o0dA00000", device.Received);
        }
    }

    // Choosing RS-232C saves isSocket 0, which the next start shows and keeps; a serial port that
    // does not exist leaves the app not connected, and the debug scene's connect button shows the
    // error.
    [Fact]
    public void ChoosingRs232cSavesSerialAndMissingPortShowsError()
    {
        using (var device = new Device())
        {
            Player.Sql("UPDATE userConfig SET value='1' WHERE name='isSocket'");
            var serialPort = Player.Sql("SELECT value FROM userConfig WHERE name='serialPort'");
            Player.Sql("UPDATE userConfig SET value='/dev/ttyNONE7' WHERE name='serialPort'");
            try
            {
                var output = Player.Run(device,
                    "Canvas/NetSetBackUpTabManager NetSetBackUpTabManager UseRs232c true",
                    "Main MainManager SerialConnect",
                    "wait 0.3",
                    "show Canvas/MainUI/NotConnectedMessageLabel");
                Assert.Equal("0", Player.Sql("SELECT value FROM userConfig WHERE name='isSocket'"));
                Assert.StartsWith("active=True", Player.Shown(output, "Canvas/MainUI/NotConnectedMessageLabel"));
                Assert.DoesNotContain(output, line => line.StartsWith("error:"));

                output = Player.RunDebugScene(device, "Canvas/TestManage TestManage OnHevConnect", "wait 0.3", "show " + ConnectText);
                string shown = Player.Shown(output, ConnectText);
                Assert.DoesNotContain("接続済み", shown);
                Assert.DoesNotContain("未接続", shown);
                Assert.Contains("IOException", shown);
                Assert.Empty(device.Received);

                output = Player.Run(device, "show " + NetSet + "Rs232cToggle/Checkmark");
                Assert.Equal("0", Player.Sql("SELECT value FROM userConfig WHERE name='isSocket'"));
                Assert.StartsWith("active=False (activeSelf=True", Player.Shown(output, NetSet + "Rs232cToggle/Checkmark"));
            }
            finally
            {
                Player.Sql("UPDATE userConfig SET value='1' WHERE name='isSocket'");
                Player.Sql("UPDATE userConfig SET value=? WHERE name='serialPort'", serialPort);
            }
        }
    }

    // A link lost while the memory is read (the device lacks an address the app asks for) or
    // written (a blank line of the file gets no answer) ends the transfer with its failure, and
    // the read writes no file.
    [Fact]
    public void LinkLostDuringBackupShowsFailure()
    {
        string saved = Path.Combine(Path.GetTempPath(), "backup-" + Guid.NewGuid().ToString("N") + ".txt");
        string restore = Path.Combine(Path.GetTempPath(), "restore-" + Guid.NewGuid().ToString("N") + ".txt");
        File.WriteAllLines(restore, new[] { "#m1Mw+0000" + new string('1', 32), "", "#m1Mw+0001" + new string('1', 32) });
        Player.Sql("INSERT INTO directMemory (id, value) VALUES ('0010', ?)", "#m1Mw+0010" + new string('0', 32));
        try
        {
            using (var device = new Device())
            {
                var output = Player.Run(device,
                    "Main MainManager Connect",
                    "wait 0.5",
                    "Canvas/NetSetBackUpTabManager NetSetBackUpTabManager CallBackupSave",
                    saved,
                    "wait 0.5",
                    "Main MainManager Disconnect",
                    "wait 0.3",
                    "show Canvas/ProgressFrame/CanvasSortChanger/TextResult",
                    "Main MainManager Connect",
                    "wait 0.5",
                    "Canvas/NetSetBackUpTabManager NetSetBackUpTabManager CallBackupLoad",
                    restore,
                    "wait 0.5",
                    "Main MainManager Disconnect",
                    "wait 0.3",
                    "show Canvas/ProgressFrame/CanvasSortChanger/TextResult");

                var results = Player.ShownAll(output, "Canvas/ProgressFrame/CanvasSortChanger/TextResult");
                Assert.Equal(2, results.Length);
                Assert.Contains("text=ダイレクトメモリの取得に失敗しました", results[0]);
                Assert.False(File.Exists(saved));
                Assert.Contains("text=ダイレクトメモリの送信に失敗しました", results[1]);
            }
        }
        finally
        {
            Player.Sql("DELETE FROM directMemory WHERE id='0010'");
            File.Delete(saved);
            File.Delete(restore);
        }
    }

    // A link that the device closes starts no further receive: the app does not spin on it (it
    // used more than a core before).
    [Fact]
    public void LinkClosedByDeviceLeavesNoReceiveRunning()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        Player.Sql("UPDATE userConfig SET value=? WHERE name='port'", ((IPEndPoint)listener.LocalEndpoint).Port.ToString());
        var player = Device.Mono("Player.exe", "");
        player.OutputDataReceived += (sender, e) => { };
        player.ErrorDataReceived += (sender, e) => { };
        player.BeginOutputReadLine();
        player.BeginErrorReadLine();
        try
        {
            player.StandardInput.WriteLine("Main MainManager Connect");
            player.StandardInput.WriteLine("wait 4");
            player.StandardInput.Flush();
            using (var client = listener.AcceptTcpClient())
            {
                // The device's end of the stream; its side still takes what the app sends.
                client.Client.Shutdown(SocketShutdown.Send);
                Thread.Sleep(1000);
                long before = CpuTicks(player.Id);
                Thread.Sleep(2000);
                Assert.InRange(CpuTicks(player.Id) - before, 0, 100);
            }
        }
        finally
        {
            player.StandardInput.Close();
            if (!player.WaitForExit(20000)) player.Kill();
            listener.Stop();
        }
    }

    // User and system time of a process, in clock ticks (100 a second).
    static long CpuTicks(int pid)
    {
        string[] fields = File.ReadAllText("/proc/" + pid + "/stat").Split(')')[1].Split(' ');
        return long.Parse(fields[12]) + long.Parse(fields[13]);
    }
}
