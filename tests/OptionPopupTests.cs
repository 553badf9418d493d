using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The option popup's trees and controls from the database, the values it sends, and the layout
/// fields' ids for the selected input.
/// </summary>
[Collection("App")]
public class OptionPopupTests
{
    const string Popup = "Canvas/HevOptionPopup/CanvasSortChanger/";

    readonly AppScene app;

    public OptionPopupTests(AppScene app) { this.app = app; }

    static OptionFrame Frame
    {
        get { return AppScene.Get<OptionFrame>(Popup + "OptionFrame"); }
    }

    /// <summary>The control ShowTreeContent made; the frame's end destroys the previous one.</summary>
    static Transform OpenControl(string id)
    {
        HevOptionPopup.GetInstance().ActiveByID(id);
        Host.RunFrame();
        return Frame.transform.Find("input_0");
    }

    // Every leaf of data1's three trees, opened through the popup, gets its control with the range
    // or choices of data3/data2 and the stored value as the layout fields show it.
    [Fact]
    public void EveryLeafOpensItsControlFromTheDatabase()
    {
        var store = DataStore.GetInstance();
        string leaves = (string)Player.Sql("SELECT group_concat(ID || ' ' || Type || ' ' || Category, ',') FROM data1 WHERE Type IS NOT NULL");
        try
        {
            foreach (var leaf in leaves.Split(','))
            {
                string[] parts = leaf.Split(' ');
                string id = parts[2] == "pattern" ? HevData.RewritePatternID(parts[0], 1, 0) : parts[0];
                var control = OpenControl(id);
                Assert.True(control != null, "no control for " + id);
                Assert.Equal(parts[0], Frame.CurrentTreeContent.treeItem.ID);
                switch (parts[1])
                {
                    case "数値":
                        var numeric = control.GetComponent<InputNumericFrame>();
                        string unit = (string)Player.Sql("SELECT unit FROM data3 WHERE id=?", parts[0]);
                        Assert.Equal(Player.Sql("SELECT startv || unit || '～' || endv || unit FROM data3 WHERE id=?", parts[0]),
                            control.Find("TextDescription").GetComponent<Text>().text);
                        Assert.Equal(unit, control.Find("TextUnit").GetComponent<Text>().text);
                        Assert.Equal(store.ShowValue(id), numeric.Value + unit);
                        break;
                    case "選択":
                        var dropdown = control.GetComponent<Dropdown>();
                        Assert.Equal(Player.Sql("SELECT group_concat(value, '|') FROM (SELECT value FROM data2 WHERE id=? ORDER BY CAST(sel AS INTEGER))", parts[0]),
                            string.Join("|", dropdown.options.Select(o => o.text)));
                        Assert.Equal(store.ShowValue(id), dropdown.options[dropdown.value].text);
                        break;
                    case "文字":
                        Assert.Equal(store.Data[id], control.GetComponent<InputTitleFrame>().Text);
                        break;
                    case "比率":
                        Assert.Equal(HevData.ASPECT_TEMPLATE, control.Find("Dropdown").GetComponent<Dropdown>().options.Select(o => o.text));
                        Assert.Equal(store.Data[id], control.GetComponent<InputAspectFrame>().Text);
                        break;
                    default:
                        Assert.Fail("unknown type " + parts[1]);
                        break;
                }
            }
        }
        finally
        {
            HevOptionPopup.GetInstance().SetActive(false, -1, -1);
        }
    }

    // What the popup's controls hold goes to the device in device values: a shown number back
    // through data3's range, a typed FULL as the range's top, a choice as its array, an aspect
    // preset as its index.
    [Fact]
    public void EditedValuesReachTheDeviceUnscaled()
    {
        try
        {
            var full = OpenControl("p7Ad").Find("InputNumeric").GetComponent<InputField>();
            full.text = "FULL";
            full.onEndEdit.Invoke(full.text);
            Assert.Equal("FULL", full.text);
            var field = OpenControl("p7Ab").Find("InputNumeric").GetComponent<InputField>();
            field.text = "10";
            field.onEndEdit.Invoke(field.text);
            OpenControl("p7Ai").GetComponent<Dropdown>().value = 5;
            OpenControl("p7Az").Find("Dropdown").GetComponent<Dropdown>().value = 3;

            AppScene.Until(() => app.Device.Received.Contains("#p7Az+0003"));
            Assert.Equal("+0500", app.Device.Value("p7Ad"));   // FULL of 0..50 is 500 of 0..500
            Assert.Equal("+0100", app.Device.Value("p7Ab"));   // 10% of -100..100 is 100 of -1000..1000
            Assert.Equal("+0005", app.Device.Value("p7Ai"));
            Assert.Equal("+0003", app.Device.Value("p7Az"));
            Assert.Equal("+0100", DataStore.GetInstance().Data["p7Ab"]);
        }
        finally
        {
            HevOptionPopup.GetInstance().SetActive(false, -1, -1);
        }
    }

    // A tree applied again shows the new rows only: those of the first Apply are destroyed.
    [Fact]
    public void TreeAppliedAgainReplacesItsRows()
    {
        var treeview = AppScene.Get<Transform>(Popup + "TreeviewFrame").Cast<Transform>()
            .First(child => child.name == "TreeviewBase(Clone)").GetComponent<MyTreeview>();
        var content = treeview.transform.Find("Scroll View/Viewport/Content");
        int rows = content.Cast<Transform>().Count();

        treeview.Apply(MyDatabase.GetInstance().CreateTreeItem("input"));
        Host.RunFrame();

        Assert.Equal(rows, content.Cast<Transform>().Count());
        Assert.True(treeview.IsHaveID("i1Fa"));
    }

    // With input 2 selected, the input tree's rows show input 2's stored value,
    // the one OnValueChanged writes.
    [Fact]
    public void InputRowShowsSelectedInputsValue()
    {
        var popup = HevOptionPopup.GetInstance();
        var data = DataStore.GetInstance().Data;
        string i1 = data["i1Fa"], i2 = data["i2Fa"];
        try
        {
            data["i1Fa"] = "+0020";
            data["i2Fa"] = "+0070";
            popup.SetActive(true, -1, 1);
            AppScene.Get<Toggle>(Popup + "ToggleCategory/Input").isOn = true;
            popup.GetComponentsInChildren<TreeContent>().Single(row => row.treeItem.ID == "i1Fa").OnTextClick(null);
            Host.RunFrame();

            Assert.Equal(1, AppScene.Get<Dropdown>(Popup + "SelectTarget/DropdownInput").value);
            Assert.Equal("7", Frame.transform.Find("input_0/InputNumeric").GetComponent<InputField>().text);
        }
        finally
        {
            popup.SetActive(false, -1, -1);
            data["i1Fa"] = i1;
            data["i2Fa"] = i2;
        }
    }

    // Choosing input 3 in the layout set screen's LsSelectManager points the
    // pattern fields at pattern 1 input C (p1Cd), not at pattern 3 (p3Ad).
    [Fact]
    public void LsSelectInputRewritesPatternAndInput()
    {
        const string fields = "Canvas/Panel/LayoutPanel/LsParameterTab/";
        var tabs = AppScene.Get<MainTabController>("Canvas/MainTabController");
        var select = AppScene.Get<LsSelectManager>("Canvas/LsSelectManager");
        var data = DataStore.GetInstance().Data;
        string p1Cd = data["p1Cd"], p3Ad = data["p3Ad"];
        try
        {
            tabs.MainTabChangeProcess(1);
            AppScene.Get<LsSubTabController>("Canvas/Panel/LayoutPanel/LsSubTabController").ActivePage(1);
            AppScene.Frames(0.5);
            data["p1Cd"] = "+0100";
            data["p3Ad"] = "+0200";
            select.SelectPattern(0);
            select.SelectInput(2);
            Host.RunFrame();

            Assert.Equal("p1Cd", AppScene.Get<LsFieldAction>(fields + "Field_d").fieldId);
            Assert.Equal("10%", AppScene.Get<Text>(fields + "Field_d/FieldText").text);   // 100 of 0..500 as 0..50
        }
        finally
        {
            select.SelectInput(0);
            data["p1Cd"] = p1Cd;
            data["p3Ad"] = p3Ad;
            tabs.MainTabChangeProcess(0);
        }
    }
}
