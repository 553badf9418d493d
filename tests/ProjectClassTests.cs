using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The project's classes as the scene joins them: the priority rows of the layout editor
/// (PriorityControl) and the popup's priority swap, the alarm texts (HevLogger), and the input
/// title button (GpTextFieldAction).
/// </summary>
[Collection("App")]
public class ProjectClassTests
{
    const string Editor = "Canvas/LayoutUIControl/TestUIControl/CanvasSortChanger/";
    const string OptionFrame = "Canvas/HevOptionPopup/CanvasSortChanger/OptionFrame/";

    readonly AppScene app;

    public ProjectClassTests(AppScene app) { this.app = app; }

    // Pattern 1's priorities of inputs A-D in DataStore, shown again by the layout editor.
    static void SetPriorities(params int[] priorities)
    {
        for (int i = 0; i < 4; i++)
        {
            DataStore.GetInstance().Data["p1" + (char)('A' + i) + "y"] = HevData.IntBodyFormated(priorities[i]);
        }
        AppScene.Get<TestUIControl>("Canvas/LayoutUIControl/TestUIControl").ResetPattern(1);
    }

    bool DeviceHolds(params string[] priorities)
    {
        return Enumerable.Range(0, 4).All(i => app.Device.Value("p1" + (char)('A' + i) + "y") == priorities[i]);
    }

    // The mouse in screen pixels (1920x1080) over the canvas point (x, y) of the 800x450 canvas.
    static void Mouse(float x, float y)
    {
        Host.MouseMove(x * 2.4f, y * 2.4f);
    }

    // Dragging row 1 (input B) onto row 2 (input C) swaps their priorities: the four priority
    // commands reach the device and the windows are stacked again (sortingOrder = 99 - priority).
    [Fact]
    public void DraggingPriorityRowSendsPrioritiesAndRestacksWindows()
    {
        HevOptionPopup.GetInstance().SetActive(false);
        SetPriorities(0, 1, 2, 3);

        // The rows' area is x 700..780, y 20..180 of the canvas, row 0 at the top, 40 high each.
        Mouse(740, 120);
        Host.MouseDown();
        Host.RunFrame();
        Mouse(740, 80);
        Host.RunFrame();
        Host.MouseUp();
        Host.RunFrame();
        Mouse(0, 0);

        AppScene.Until(() => DeviceHolds("+0000", "+0002", "+0001", "+0003"));
        var windows = AppScene.Get<Transform>(Editor + "Controls").Cast<Transform>()
            .Where(child => child.gameObject.activeSelf)
            .Select(child => child.Find("Canvas").GetComponent<Canvas>().sortingOrder);
        Assert.Equal(new[] { 99, 97, 98, 96 }, windows.ToArray());
    }

    // Back to the last saved layout after a drag of window A: the windows and the device get the
    // saved values, not the edited ones. Window A's title is shorter than 32 characters.
    [Fact]
    public void RevertAfterDragSendsLastSavedLayout()
    {
        HevOptionPopup.GetInstance().SetActive(false);
        var store = DataStore.GetInstance();
        string title = store.Data["i1Fc"];
        store.Data["i1Fc"] = "CAM";
        try
        {
            store.Data["p1Aa"] = "-0500";
            store.Data["p1Ab"] = "-0250";
            store.Data["p1Ac"] = "-0250";
            SetPriorities(0, 1, 2, 3);
            store.EditSaved(1);
            AppScene.Frames(0.1);

            // Window A is the upper left quarter (x 0..400, y 225..450 of the canvas): held past a
            // click's 0.2 s, then moved 50 to the right.
            Mouse(200, 330);
            Host.MouseDown();
            AppScene.Frames(0.3);
            Mouse(250, 330);
            AppScene.Frames(0.2);
            Host.MouseUp();
            Host.RunFrame();
            Mouse(0, 0);
            AppScene.Until(() => app.Device.Value("p1Ab") != "-0250");

            int mark = app.Device.Received.Length;
            AppScene.Get<PriorityControl>(Editor + "PriorityControl").ResetLastSavedFlag = true;
            AppScene.Until(() => app.Device.Received.Skip(mark).Any(line => line.StartsWith("#p1Ab")));
            AppScene.Frames(0.1);
            Assert.Equal("-0250", app.Device.Value("p1Ab"));
            Assert.Equal("-0250", store.Data["p1Ab"]);
            Assert.False(store.IsEditing(1));
        }
        finally
        {
            store.Data["i1Fc"] = title;
        }
    }

    // Choosing priority 0 for input D in the popup gives D's old priority to the input that had 0,
    // and sends all four.
    [Fact]
    public void ChoosingPriorityInPopupSwapsWithInputThatHadIt()
    {
        SetPriorities(0, 1, 2, 3);
        var popup = HevOptionPopup.GetInstance();
        try
        {
            popup.SetActive(true, 1, 3);
            popup.ActiveByID("p1Dy");
            AppScene.Frames(0.1);
            var choice = AppScene.Get<Dropdown>(OptionFrame + "input_0");
            Assert.Equal(3, choice.value);

            choice.value = 0;
            AppScene.Until(() => DeviceHolds("+0003", "+0001", "+0002", "+0000"));
        }
        finally
        {
            popup.Close();
        }
    }

    // An alarm raised on the device shows, from the poll that follows the connect, in the logger's
    // text with the time it was seen and as the main UI's label.
    [Theory]
    [InlineData("fan 1", "HevLogger/FanAlermText", "Canvas/MainUI/FanAlermLabel", "ファン異常 最終検知: ")]
    [InlineData("temp 1", "HevLogger/TemperatureAlermText", "Canvas/MainUI/TemperatureAlermLabel", "温度異常 最終検知: ")]
    public void DeviceAlarmShowsInLoggerWithTimeAndInMainUi(string alarm, string loggerText, string label, string prefix)
    {
        using (var device = new Device())
        {
            device.Console(alarm);
            AppScene.Until(() => device.Ask(alarm == "fan 1" ? "#o0kC00000" : "#o0kD00000").EndsWith("+0001"));
            var output = Player.Run(device,
                "Main MainManager Connect",
                "wait 1",
                "show " + loggerText,
                "show " + label,
                "show Canvas/MainUI/NormalMessageLabel");

            string shown = Player.Shown(output, loggerText);
            Assert.StartsWith("active=True text=" + prefix, shown);
            var seen = DateTime.ParseExact(shown.Substring(("active=True text=" + prefix).Length), "yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture);
            Assert.InRange((DateTime.Now - seen).TotalSeconds, 0, 60);
            Assert.StartsWith("active=True", Player.Shown(output, label));
            Assert.StartsWith("active=False", Player.Shown(output, "Canvas/MainUI/NormalMessageLabel"));
        }
    }

    // The title button opens the popup at the selected input's title; a title typed there reaches
    // the device padded to 32 characters.
    [Fact]
    public void TitleButtonOpensSelectedInputsTitleAndSendsTypedTitle()
    {
        var store = DataStore.GetInstance().Data;
        store["i1Fc"] = "FIRST".PadRight(32);
        store["i2Fc"] = "SECOND".PadRight(32);
        var popup = HevOptionPopup.GetInstance();
        try
        {
            AppScene.Get<LayoutSetManager>("Canvas/LayoutSetManager").SelectInput(1);
            AppScene.Get<GpTextFieldAction>("Canvas/Panel/LayoutPanel/LsParameterTab/InputTitleField").FieldClickFunc();
            AppScene.Frames(0.1);
            var frame = AppScene.Get<InputTitleFrame>(OptionFrame + "input_0");
            Assert.Equal("SECOND".PadRight(32), frame.Text);

            Type(frame.transform.Find("InputTitle").GetComponent<InputField>(), "NEW TITLE 2");
            AppScene.Until(() => app.Device.Received.Contains("#i2Fc" + "NEW TITLE 2".PadRight(32)));
            Assert.Equal("NEW TITLE 2".PadRight(32), app.Device.Value("i2Fc"));
        }
        finally
        {
            popup.Close();
        }
    }

    // As the start's `type`: each character through onValidateInput, then the end of the edit.
    static void Type(InputField field, string text)
    {
        Assert.True(field.gameObject.activeInHierarchy && field.interactable);
        field.text = "";
        foreach (char typed in text)
        {
            char c = field.onValidateInput != null ? field.onValidateInput(field.text, field.text.Length, typed) : typed;
            if (c != '\0') field.text += c;
        }
        field.onEndEdit.Invoke(field.text);
    }
}
