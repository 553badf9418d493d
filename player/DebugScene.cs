using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The debug scene (argument "test"): TestManage and the panels it switches, the progress frame,
/// the option popup and a TimerTest, all under Canvas.
/// </summary>
public static class DebugScene
{
    public static void Build()
    {
        var canvasObject = SceneUtil.Root("Canvas");
        canvasObject.AddComponent<Canvas>();
        canvasObject.AddComponent<CanvasScaler>().referenceResolution = new Vector2(800, 450);
        SharedScene.SetRect(canvasObject, 0, 0, 800, 450);
        var canvas = canvasObject.transform;

        // TestManage switches these four; OnChange on its first frame leaves the one at
        // initialTestIndex shown.
        BuildTestTreeView(canvas);
        SharedScene.BuildTestUIControl(canvas);
        BuildTestSocket(canvas);
        SceneUtil.Child<TestHevData>(canvas, "TestHevData").editKey = "p1Ab";

        BuildTestManage(canvas);
        BuildTimerTest(canvas);
        SharedScene.BuildProgressFrame(canvas);
        SharedScene.BuildOptionPopup(canvas);

        canvasObject.SetActive(true);
    }

    static void BuildTestTreeView(Transform canvas)
    {
        var testTreeView = SceneUtil.Child<TestTreeView>(canvas, "TestTreeView");
        // A pattern, an input and an output setting: ActiveByID opens the popup on each tree.
        testTreeView.testFocusID = "p1Ab";
        testTreeView.testFocusID2 = "i1Fa";
        testTreeView.testFocusID3 = "o0Ba";
        // Their local positions are where MoveClamped moves the popup.
        SharedScene.SetRect(SceneUtil.Child<Button>(testTreeView.transform, "TestButtonMoveClamped").gameObject, -300, 150, 160, 30);
        SharedScene.SetRect(SceneUtil.Child<Button>(testTreeView.transform, "TestButtonMoveClamped2").gameObject, 300, -150, 160, 30);
    }

    static void BuildTestSocket(Transform canvas)
    {
        var testSocket = SceneUtil.Child<TestSocket>(canvas, "TestSocket").transform;
        SceneUtil.Child<Text>(testSocket, "TextSendLog");
        SceneUtil.Child<Text>(testSocket, "TextReceiveLog");
        SceneUtil.Child<Text>(testSocket, "TextFormattedLog");
        SceneUtil.Child<InputField>(testSocket, "InputField");
        SceneUtil.Child<InputField>(testSocket, "InputFieldTitle");
    }

    static void BuildTestManage(Transform canvas)
    {
        var testManage = SceneUtil.Child<TestManage>(canvas, "TestManage").transform;
        var sortChanger = SceneUtil.Child(testManage, "CanvasSortChanger");
        sortChanger.AddComponent<Canvas>();
        var targetDropdown = SceneUtil.Child<Dropdown>(sortChanger.transform, "TargetDropdown");
        targetDropdown.AddOptions(new List<Dropdown.OptionData>
        {
            new Dropdown.OptionData("TestTreeView"),
            new Dropdown.OptionData("TestUIControl"),
            new Dropdown.OptionData("TestSocket"),
            new Dropdown.OptionData("TestHevData"),
        });
        var connectButton = SceneUtil.Child<Button>(sortChanger.transform, "HevConnectButton");
        SceneUtil.Child<Text>(connectButton.transform, "Text");
    }

    static void BuildTimerTest(Transform canvas)
    {
        var timerTestObject = SceneUtil.Child(canvas, "TimerTest");
        var timerTest = timerTestObject.AddComponent<TimerTest>();
        // Its fields are private [SerializeField]s: set as the scene file would.
        SetSerialized(timerTest, "m_countText", SceneUtil.Child<Text>(timerTestObject.transform, "CountText"));
        SetSerialized(timerTest, "m_startButton", SceneUtil.Child<Button>(timerTestObject.transform, "StartButton"));
        SetSerialized(timerTest, "m_stopButton", SceneUtil.Child<Button>(timerTestObject.transform, "StopButton"));
        SetSerialized(timerTest, "m_countUpButton", SceneUtil.Child<Button>(timerTestObject.transform, "CountUpButton"));
    }

    static void SetSerialized(Component component, string field, object value)
    {
        component.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(component, value);
    }
}
