using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Sequences made in the sequence screen (SequenceSetManager, as its buttons call it) and run by
/// HevSequencer: the device's pattern in order, the screen's texts, the end with and without
/// repeat, stepping, schedule windows, and the restart of a sequence left active.
/// </summary>
[Collection("App")]
public class SequencerTests
{
    const string Page = "Canvas/Panel/SequencePanel/";
    const string Inner = Page + "SequenceSetPopup/SequenceSetInnerDiv/";

    readonly AppScene app;

    public SequencerTests(AppScene app) { this.app = app; }

    static SequenceSetManager Screen
    {
        get { return AppScene.Get<SequenceSetManager>(Page + "SequenceSetManager"); }
    }

    static string Shown(string name)
    {
        return AppScene.Get<Text>(Page + name).text;
    }

    // The rows (and so their sequencers' restart) only run while the sequence tab is shown.
    static void ShowSequenceTab(int tab = 6)
    {
        AppScene.Get<MainTabController>("Canvas/MainTabController").MainTabChangeProcess(tab);
    }

    /// <summary>
    /// Adds a sequence, selects its row, edits it in the popup with patterns of (number, seconds),
    /// the repeat flag and a schedule set by the caller, and updates it.
    /// </summary>
    static SequenceObjectScript Make(bool repeat, Action<SequenceSetManager> schedule, params int[] patternAndSeconds)
    {
        var screen = Screen;
        screen.AddNewSequence();
        var row = AppScene.Get<Transform>(Page + "SequenceList/Viewport/Content").GetComponentsInChildren<SequenceObjectScript>().Last();
        AppScene.Until(() => row.sequencer != null);
        row.ClickAction();
        screen.EditSequence();
        // The pattern dropdown gets patterns 9 to 63 in its first frame (PsDropDownSetUp).
        Host.RunFrame();
        for (int i = 0; i < patternAndSeconds.Length; i += 2)
        {
            screen.patternDropdown.value = patternAndSeconds[i] - 1;
            screen.durHourInputField.text = "00";
            screen.durMinuteInputField.text = "00";
            screen.durSecondInputField.text = patternAndSeconds[i + 1].ToString();
            screen.AddNewPattern();
        }
        if (repeat) screen.SwitchRepeatFlag();
        if (schedule != null) schedule(screen);
        screen.UpdateSequenceData();
        screen.HideSequenceSetPopup();
        return row;
    }

    // Stops and deletes the rows through the screen.
    static void Remove(params SequenceObjectScript[] rows)
    {
        foreach (var row in rows.Where(r => r != null))
        {
            row.ClickAction();
            Screen.SequenceStop();
            Screen.RemoveSequenceObject();
        }
    }

    int[] PatternsSentSince(int mark)
    {
        return app.Device.Received.Skip(mark).Where(line => line.StartsWith("#o0Db"))
            .Select(line => int.Parse(line.Substring(5))).ToArray();
    }

    int DevicePattern()
    {
        return int.Parse(app.Device.Ask("#o0dB00000").Substring(5));
    }

    // A repeating sequence of two patterns sends them in order and back to the first, the screen's
    // now / previous / next / index / remaining texts following; stop ends it, stored inactive.
    [Fact]
    public void SequenceMadeInScreenSwitchesPatternsInOrderUntilStopped()
    {
        ShowSequenceTab();
        SequenceObjectScript row = null;
        try
        {
            row = Make(true, null, 2, 2, 3, 1);
            int mark = app.Device.Received.Length;
            Screen.SequenceStart();

            AppScene.Until(() => PatternsSentSince(mark).Contains(2) && Shown("NowPatternText") == "2");
            Assert.Equal(row.sequenceObjectId + "-A", Shown("NowIndexText"));
            Assert.Equal("3", Shown("PrevPatternButton/Text"));
            Assert.Equal("3", Shown("NextPatternButton/Text"));
            Assert.Contains(Shown("RemainingTimeText"), new[] { "00:00:02", "00:00:01" });

            AppScene.Until(() => Shown("NowPatternText") == "3");
            Assert.Equal(row.sequenceObjectId + "-B", Shown("NowIndexText"));
            Assert.Equal("2", Shown("PrevPatternButton/Text"));
            Assert.Equal("00:00:01", Shown("RemainingTimeText"));
            AppScene.Until(() => DevicePattern() == 3);

            // Repeat: back to the first pattern after the last one.
            AppScene.Until(() => Shown("NowPatternText") == "2");
            AppScene.Until(() => DevicePattern() == 2);
            var sent = PatternsSentSince(mark);
            // Repeated sends of one change (HevConnect checks a change again) count once.
            Assert.Equal(new[] { 2, 3, 2 }, sent.Where((p, i) => i == 0 || sent[i - 1] != p).Take(3).ToArray());

            Screen.SequenceStop();
            int stopped = app.Device.Received.Length;
            AppScene.Frames(2.3);
            Assert.DoesNotContain(3, PatternsSentSince(stopped));
            Assert.Equal("--", Shown("NowPatternText"));
            Assert.Equal("無効", row.transform.Find("IsActiveDiv/Text").GetComponent<Text>().text);
            Assert.Equal(0L, Player.Sql("SELECT isActive FROM sequenceData WHERE id=?", row.GetSequenceData().SequenceId));
        }
        finally
        {
            Remove(row);
            ShowSequenceTab(0);
        }
    }

    // Without repeat the sequence stops after its last pattern and stores itself inactive; the
    // previous and next texts show "--" past the ends.
    [Fact]
    public void SequenceWithoutRepeatStopsAfterLastPattern()
    {
        ShowSequenceTab();
        SequenceObjectScript row = null;
        try
        {
            row = Make(false, null, 4, 1, 5, 1);
            Screen.SequenceStart();
            Assert.Equal(1L, Player.Sql("SELECT isActive FROM sequenceData WHERE id=?", row.GetSequenceData().SequenceId));

            AppScene.Until(() => Shown("NowPatternText") == "4");
            Assert.Equal("--", Shown("PrevPatternButton/Text"));
            Assert.Equal("5", Shown("NextPatternButton/Text"));
            AppScene.Until(() => Shown("NowPatternText") == "5");
            Assert.Equal("4", Shown("PrevPatternButton/Text"));
            Assert.Equal("--", Shown("NextPatternButton/Text"));
            AppScene.Until(() => DevicePattern() == 5);

            AppScene.Until(() => !row.sequencer.GetIsActive(), 3);
            Assert.Equal(0L, Player.Sql("SELECT isActive FROM sequenceData WHERE id=?", row.GetSequenceData().SequenceId));
            Assert.Equal("無効", row.transform.Find("IsActiveDiv/Text").GetComponent<Text>().text);
        }
        finally
        {
            Remove(row);
            ShowSequenceTab(0);
        }
    }

    // After the popup is hidden and opened again, the new pattern's row is the one deleted.
    [Fact]
    public void DeletingNewPatternAfterReopeningKeepsStoredOnes()
    {
        ShowSequenceTab();
        SequenceObjectScript row = null;
        try
        {
            row = Make(false, null, 3, 10, 7, 10);
            var screen = Screen;
            row.ClickAction();
            screen.EditSequence();
            screen.patternDropdown.value = 5;
            screen.AddNewPattern();
            Host.RunFrame();
            screen.patternScrollContentParent.GetComponentsInChildren<PatternObjectScript>().Last().ClickAction();
            screen.RemovePatternObject();
            screen.UpdateSequenceData();
            screen.HideSequenceSetPopup();

            var stored = screen.CreateSequenceData().Single(s => s.SequenceId == row.GetSequenceData().SequenceId);
            Assert.Equal(new[] { 3, 7 }, stored.PatternDatas.Select(p => p.PatternNumber).ToArray());
        }
        finally
        {
            Remove(row);
            ShowSequenceTab(0);
        }
    }

    // Saving another sequence while one plays keeps the playing one stored as active.
    [Fact]
    public void SavingAnotherSequenceKeepsPlayingOneActive()
    {
        ShowSequenceTab();
        SequenceObjectScript playing = null, other = null;
        try
        {
            playing = Make(true, null, 2, 30);
            other = Make(false, null, 3, 30);
            playing.ClickAction();
            Screen.SequenceStart();
            other.ClickAction();
            Screen.EditSequence();
            Screen.UpdateSequenceData();
            Screen.HideSequenceSetPopup();

            Assert.Equal(1L, Player.Sql("SELECT isActive FROM sequenceData WHERE id=?", playing.GetSequenceData().SequenceId));
        }
        finally
        {
            Remove(playing, other);
            ShowSequenceTab(0);
        }
    }

    // The edit popup works on copies: a weekday switched and not updated leaves the sequence as
    // it was.
    [Fact]
    public void EditPopupChangesOnlyItsCopy()
    {
        ShowSequenceTab();
        SequenceObjectScript row = null;
        try
        {
            row = Make(false, s => { s.SelectScheduleType(1); s.SwitchDow(1); }, 3, 30);
            row.ClickAction();
            Screen.EditSequence();
            Screen.SwitchDow(2);
            Screen.HideSequenceSetPopup();

            Assert.Equal(new[] { false, true, false }, row.GetSequenceData().DayOfWeek.Dow.Take(3).ToArray());
        }
        finally
        {
            Remove(row);
            ShowSequenceTab(0);
        }
    }

    // After the middle of three rows is deleted, the row now second shows its new number in the
    // index text when started, and its pattern 12 goes out as a sign and four digits.
    [Fact]
    public void RowRenumberedByDeleteShowsNewIndexAndSendsTwoDigitPattern()
    {
        ShowSequenceTab();
        var rows = new SequenceObjectScript[3];
        try
        {
            for (int i = 0; i < rows.Length; i++) rows[i] = Make(false, null, 12, 30);
            Remove(rows[1]);
            rows[1] = null;
            int mark = app.Device.Received.Length;
            rows[2].ClickAction();
            Screen.SequenceStart();

            AppScene.Until(() => Shown("NowPatternText") == "12");
            Assert.Equal(rows[2].transform.Find("NumberDiv/Text").GetComponent<Text>().text + "-A", Shown("NowIndexText"));
            AppScene.Until(() => app.Device.Received.Skip(mark).Contains("#o0Db+0012"));
        }
        finally
        {
            Remove(rows);
            ShowSequenceTab(0);
        }
    }

    // Previous from the first pattern and next from the last wrap only with repeat; each step sends
    // its pattern at once.
    [Theory]
    [InlineData(true, 1, 0, 1)]
    [InlineData(false, 0, 1, 1)]
    public void PreviousAndNextWrapOnlyWithRepeat(bool repeat, int afterPrevious, int afterNext, int afterSecondNext)
    {
        ShowSequenceTab();
        SequenceObjectScript row = null;
        int[] patterns = { 6, 7 };
        try
        {
            row = Make(repeat, null, 6, 30, 7, 30);
            Screen.SequenceStart();
            AppScene.Until(() => DevicePattern() == 6);
            AppScene.Frames(0.2);

            Screen.SequenceOrderPrevious();
            Assert.Equal(afterPrevious, row.sequencer.Order);
            AppScene.Until(() => DevicePattern() == patterns[afterPrevious]);
            Screen.SequenceOrderNext();
            Assert.Equal(afterNext, row.sequencer.Order);
            AppScene.Until(() => DevicePattern() == patterns[afterNext]);
            Screen.SequenceOrderNext();
            Assert.Equal(afterSecondNext, row.sequencer.Order);
            AppScene.Until(() => DevicePattern() == patterns[afterSecondNext] && Shown("NowPatternText") == patterns[afterSecondNext].ToString());
        }
        finally
        {
            Remove(row);
            ShowSequenceTab(0);
        }
    }

    // Each schedule type sends its pattern inside its window and nothing outside it: times around
    // now, today's or another weekday, dates around today or already over.
    [Fact]
    public void ScheduleWindowDecidesWhetherPatternIsSent()
    {
        ShowSequenceTab();
        var now = DateTime.Now;
        var rows = new SequenceObjectScript[6];
        try
        {
            // Pattern per case: sent inside the window 2, 3, 4; outside 5, 6, 7.
            rows[0] = Make(false, s => Time(s, 3, now.AddHours(-1), now.AddHours(1)), 2, 30);
            rows[1] = Make(false, s => Time(s, 3, now.AddHours(1), now.AddHours(2)), 5, 30);
            rows[2] = Make(false, s => { Time(s, 1, now.AddHours(-1), now.AddHours(1)); s.SwitchDow((int)now.DayOfWeek); }, 3, 30);
            rows[3] = Make(false, s => { Time(s, 1, now.AddHours(-1), now.AddHours(1)); s.SwitchDow(((int)now.DayOfWeek + 1) % 7); }, 6, 30);
            rows[4] = Make(false, s => Date(s, now.AddDays(-1), now.AddDays(1)), 4, 30);
            rows[5] = Make(false, s => Date(s, now.AddDays(-3), now.AddDays(-2)), 7, 30);

            // A pattern change of an earlier test is checked again 2 s after it (HevConnect); wait
            // for that check so that it is not counted here.
            AppScene.Until(() =>
            {
                var received = app.Device.Received;
                int change = Array.FindLastIndex(received, line => line.StartsWith("#o0Db"));
                return change < 0 || change + 1 < received.Length && received[change + 1] == "#o0dB00000";
            }, 5);
            int mark = app.Device.Received.Length;
            foreach (var row in rows)
            {
                row.ClickAction();
                Screen.SequenceStart();
            }
            AppScene.Until(() => new[] { 2, 3, 4 }.All(PatternsSentSince(mark).Contains));
            AppScene.Frames(0.5);
            Assert.Empty(PatternsSentSince(mark).Intersect(new[] { 5, 6, 7 }));
            Assert.True(rows.All(row => row.sequencer.GetIsActive()));
        }
        finally
        {
            Remove(rows);
            ShowSequenceTab(0);
        }
    }

    static void Time(SequenceSetManager screen, int type, DateTime begin, DateTime end)
    {
        screen.SelectScheduleType(type);
        screen.beginTimeHourInputField.text = begin.Hour.ToString();
        screen.beginTimeMinuteInputField.text = begin.Minute.ToString();
        screen.beginTimeSecondInputField.text = begin.Second.ToString();
        screen.endTimeHourInputField.text = end.Hour.ToString();
        screen.endTimeMinuteInputField.text = end.Minute.ToString();
        screen.endTimeSecondInputField.text = end.Second.ToString();
    }

    // Whole days: from the begin date's 00:00:00 to the end date's 23:59:59.
    static void Date(SequenceSetManager screen, DateTime begin, DateTime end)
    {
        screen.SelectScheduleType(2);
        screen.beginDateYearInputField.text = begin.Year.ToString();
        screen.beginDateMonthInputField.text = begin.Month.ToString();
        screen.beginDateDayInputField.text = begin.Day.ToString();
        screen.endDateYearInputField.text = end.Year.ToString();
        screen.endDateMonthInputField.text = end.Month.ToString();
        screen.endDateDayInputField.text = end.Day.ToString();
        Time(screen, 2, begin.Date, end.Date.AddSeconds(86399));
    }

    // A sequence started and left active starts again at the next start of the app once it has
    // connected and the sequence tab is shown.
    [Fact]
    public void SequenceLeftActiveStartsAgainAtNextStart()
    {
        const string Manager = Page + "SequenceSetManager SequenceSetManager ";
        string[] showTab =
        {
            "Main MainManager Connect",
            "wait 1",
            "Canvas/MainTabController MainTabController ActiveMainTab 6",
            "Canvas/MainTabController MainTabController TabChangeConfirmResult true",
        };
        long id = (long)Player.Sql("SELECT IFNULL(MAX(id), 0) + 1 FROM sequenceData");
        using (var device = new Device())
        {
            try
            {
                var first = Player.Run(device, showTab.Concat(new[]
                {
                    Manager + "AddNewSequence",
                    "wait 0.2",
                    Manager + "SelectSequenceItem " + id,
                    Manager + "EditSequence",
                    Inner + "PatternDropdown Dropdown set_value 3",
                    "type " + Inner + "DurHourInputField 00",
                    "type " + Inner + "DurMinuteInputField 01",
                    "type " + Inner + "DurSecondInputField 00",
                    Manager + "AddNewPattern",
                    Manager + "UpdateSequenceData",
                    Manager + "HideSequenceSetPopup",
                    Manager + "SequenceStart",
                    "wait 0.5",
                    "show " + Page + "NowPatternText",
                }).ToArray());
                Assert.Equal("active=True text=4", Player.Shown(first, Page + "NowPatternText"));
                Assert.Contains("#o0Db+0004", device.Received);
                Assert.Equal(1L, Player.Sql("SELECT isActive FROM sequenceData WHERE id=?", id));

                device.Ask("#o0Db+0001");
                int mark = device.Received.Length;
                var second = Player.Run(device, showTab.Concat(new[]
                {
                    "wait 0.5",
                    Manager + "SelectSequenceItem " + id,
                    "show " + Page + "NowPatternText",
                }).ToArray());
                Assert.Equal("active=True text=4", Player.Shown(second, Page + "NowPatternText"));
                Assert.Contains("#o0Db+0004", device.Received.Skip(mark));
                Assert.Equal("#o0dB+0004", device.Ask("#o0dB00000"));
            }
            finally
            {
                Player.Sql("DELETE FROM patternData WHERE sequenceID=?", id);
                Player.Sql("DELETE FROM sequenceData WHERE id=?", id);
            }
        }
    }
}
