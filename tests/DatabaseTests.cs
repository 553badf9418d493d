using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The app's database: defaults at the start, the shown values of the layout fields, user settings
/// and logs across a restart, sequences stored and read back.
/// </summary>
[Collection("App")]
public class DatabaseTests
{
    const string Fields = "Canvas/Panel/LayoutPanel/LsParameterTab/";
    const string IpField = "Canvas/Panel/NetSetBackUpPanel/TcpIpDiv/IpAddressInputField";

    readonly AppScene app;

    public DatabaseTests(AppScene app) { this.app = app; }

    // A fresh start without a device link shows pattern 1 input A's defaults from defaultValue, each
    // through its own rule: a data3 range with its unit, a data2 choice's text, the aspect's name.
    [Fact]
    public void StartShowsDefaultsWithUnits()
    {
        var output = Player.Run(null,
            "Canvas/MainTabController MainTabController MainTabChangeProcess 1",
            "Canvas/Panel/LayoutPanel/LsSubTabController LsSubTabController ActivePage 1",
            "wait 0.3",
            "show " + Fields + "Field_a/FieldText",
            "show " + Fields + "Field_m/FieldText",
            "show " + Fields + "Field_h/FieldText",
            "show " + Fields + "Field_j/FieldText",
            "show " + Fields + "Field_y/FieldText",
            "show " + Fields + "Field_z/FieldText");

        Assert.Equal("active=True text=50%", Player.Shown(output, Fields + "Field_a/FieldText"));      // -0500 of -1000..1000 as 0..200
        Assert.Equal("active=True text=-40%", Player.Shown(output, Fields + "Field_m/FieldText"));     // -0080 of -100..100 as -50..50
        Assert.Equal("active=True text=0.5%", Player.Shown(output, Fields + "Field_h/FieldText"));     // +0005 of 0..50 as 0..5
        Assert.Equal("active=True text=表示する", Player.Shown(output, Fields + "Field_j/FieldText"));
        Assert.Equal("active=True text=1（最前面）", Player.Shown(output, Fields + "Field_y/FieldText")); // +0000 is the array '00000'
        Assert.Equal("active=True text=AUTO", Player.Shown(output, Fields + "Field_z/FieldText"));
    }

    // Sent lines go to the log table, the edited IP address and the light theme to userConfig when
    // the app quits; the next start shows them.
    [Fact]
    public void LogsAndSettingsAreReadAtNextStart()
    {
        using (var device = new Device())
        {
            try
            {
                Player.Run(device,
                    "Main MainManager Connect",
                    "wait 1",
                    "type Canvas/MainUI/CommandInputField #p8dV00000",
                    "Main MainManager SendCommand",
                    "wait 1",
                    "Main MainManager Disconnect",
                    "wait 0.3",
                    "Canvas/MainTabController MainTabController MainTabChangeProcess 7",
                    "type " + IpField + " 127.0.0.7",
                    "Canvas/NetSetBackUpTabManager NetSetBackUpTabManager OnEndIPAddressEdit",
                    "Main MainManager ChangeDarkMode false");
                Assert.Equal("127.0.0.7", Player.Sql("SELECT value FROM userConfig WHERE name='ipAddress'"));
                Assert.Equal("0", Player.Sql("SELECT value FROM userConfig WHERE name='isDarkMode'"));
                Assert.NotNull(Player.Sql("SELECT rowid FROM log WHERE type=0 AND message=?", "#p8dV00000"));

                var output = Player.Run(device,
                    "Main MainManager SwitchLogHistoryPanel true",
                    "wait 0.3",
                    "show Canvas/LogHistoryPanel/TextSendLog",
                    "show Canvas/LogHistoryPanel/TextFormattedLog",
                    "Canvas/MainTabController MainTabController MainTabChangeProcess 7",
                    "wait 0.3",
                    "show " + IpField,
                    "show Canvas/Panel/NetSetBackUpPanel/DarkModeOffButton/Bg");

                Assert.Contains("#p8dV00000", Player.Shown(output, "Canvas/LogHistoryPanel/TextSendLog"));
                Assert.Contains(" RX #p8Dv+", Player.Shown(output, "Canvas/LogHistoryPanel/TextFormattedLog"));
                Assert.Contains(" TX #p8dV00000", Player.Shown(output, "Canvas/LogHistoryPanel/TextFormattedLog"));
                Assert.Equal("active=True text=127.0.0.7 interactable=True", Player.Shown(output, IpField));
                Assert.Equal("active=True", Player.Shown(output, "Canvas/Panel/NetSetBackUpPanel/DarkModeOffButton/Bg"));
            }
            finally
            {
                Player.Sql("UPDATE userConfig SET value='127.0.0.1' WHERE name='ipAddress'");
                Player.Sql("UPDATE userConfig SET value='1' WHERE name='isDarkMode'");
            }
        }
    }

    // A sequence added and edited through the sequence page is read back from the database as a
    // new start reads it.
    [Fact]
    public void SequenceIsStoredAndReadBack()
    {
        var tabs = AppScene.Get<MainTabController>("Canvas/MainTabController");
        var manager = AppScene.Get<SequenceSetManager>("Canvas/Panel/SequencePanel/SequenceSetManager");
        tabs.MainTabChangeProcess(6);
        AppScene.Until(() => manager.sequenceDatas != null);
        try
        {
            manager.AddNewSequence();
            Host.RunFrame();
            int id = manager.sequenceDatas.Last().SequenceId;
            manager.SelectSequenceItem(id);
            manager.EditSequence();
            manager.titleInputField.text = "朝の'順番";
            manager.OnTitleEndEdit();
            manager.patternDropdown.value = 2;
            manager.durHourInputField.text = "0";
            manager.durMinuteInputField.text = "1";
            manager.durSecondInputField.text = "30";
            manager.AddNewPattern();
            manager.UpdateSequenceData();
            manager.HideSequenceSetPopup();

            var stored = manager.CreateSequenceData().Single(s => s.SequenceId == id);
            Assert.Equal("朝の'順番", stored.Title);
            var pattern = Assert.Single(stored.PatternDatas);
            Assert.Equal(3, pattern.PatternNumber);
            Assert.Equal("00:01:30", pattern.Duration);
        }
        finally
        {
            tabs.MainTabChangeProcess(0);
        }
    }

    // Saving a memory that holds no entries leaves the stored memory as it was.
    [Fact]
    public void EmptyMemorySavesNothing()
    {
        var memory = DataStore.GetInstance().directMemory;
        var data = memory.data;
        memory.data = new System.Collections.Generic.Dictionary<string, string>();
        var rows = Player.Sql("SELECT count(*) FROM directMemory");
        try
        {
            MyDatabase.GetInstance().SaveDirectMemory();
            Assert.Equal(rows, Player.Sql("SELECT count(*) FROM directMemory"));
        }
        finally
        {
            memory.data = data;
        }
    }
}
