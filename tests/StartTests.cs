using System.Linq;
using Xunit;

/// <summary>
/// The start (Player.exe with clicks on standard input): the scene it builds, its console, the quit
/// at the end of input, the debug scene.
/// </summary>
[Collection("App")]
public class StartTests
{
    // Version and not-connected label at the start; a click by path, typing, a failing line that
    // prints an error while the next lines still run; a typed command reaches the device.
    [Fact]
    public void StartsNotConnectedAndRunsConsoleLines()
    {
        using (var device = new Device())
        {
            var output = Player.Run(device,
                "show Canvas/MainUI/VersionText",
                "show Canvas/MainUI/NotConnectedMessageLabel",
                "Nowhere GameObject SetActive false",
                "Main MainManager Connect",
                "wait 0.5",
                "show Canvas/MainUI/NormalMessageLabel",
                "type Canvas/MainUI/CommandInputField #p2Ab+0042",
                "Main MainManager SendCommand",
                "wait 0.5",
                "show Canvas/MainUI/CommandInputField");

            Assert.Contains(" Ver.", Player.Shown(output, "Canvas/MainUI/VersionText"));
            Assert.Equal("active=True text=未接続", Player.Shown(output, "Canvas/MainUI/NotConnectedMessageLabel"));
            Assert.Contains(output, line => line.StartsWith("error: Nowhere GameObject SetActive false"));
            Assert.StartsWith("active=True", Player.Shown(output, "Canvas/MainUI/NormalMessageLabel"));
            Assert.Equal("+0042", device.Value("p2Ab"));
            Assert.StartsWith("active=True text= ", Player.Shown(output, "Canvas/MainUI/CommandInputField"));
        }
    }

    // mouse: a click outside the open option popup closes it.
    [Fact]
    public void MouseClickOutsidePopupClosesIt()
    {
        using (var device = new Device())
        {
            var output = Player.Run(device,
                "Canvas/HevOptionPopup HevOptionPopup ActiveByID p1Ab",
                "wait 0.2",
                "show Canvas/HevOptionPopup",
                "mouse 10 10 down",
                "wait 0.2",
                "mouse 10 10 up",
                "show Canvas/HevOptionPopup");

            var shown = Player.ShownAll(output, "Canvas/HevOptionPopup");
            Assert.Equal(2, shown.Length);
            Assert.Contains("active=True", shown[0]);
            Assert.Contains("active=False", shown[1]);
        }
    }

    // The argument test builds the debug scene: TestManage's connect button says not connected,
    // and TimerTest's buttons, wired by its own Awake, count one a second, also after START is
    // pressed twice or again right after STOP.
    [Fact]
    public void TestArgumentBuildsDebugScene()
    {
        using (var device = new Device())
        {
            var output = Player.RunDebugScene(device,
                "show Canvas/TestManage/CanvasSortChanger/HevConnectButton/Text",
                "show Canvas/TestTreeView",
                "Canvas/TimerTest/StartButton Button OnPointerClick",
                "Canvas/TimerTest/StartButton Button OnPointerClick",
                "wait 1.5",
                "show Canvas/TimerTest/CountText",
                "Canvas/TimerTest/StopButton Button OnPointerClick",
                "Canvas/TimerTest/StartButton Button OnPointerClick",
                "wait 1.5",
                "show Canvas/TimerTest/CountText",
                "Canvas/TimerTest/StopButton Button OnPointerClick",
                "Canvas/TimerTest/CountUpButton Button OnPointerClick",
                "show Canvas/TimerTest/CountText");

            Assert.Equal("active=True text=未接続", Player.Shown(output, "Canvas/TestManage/CanvasSortChanger/HevConnectButton/Text"));
            Assert.StartsWith("active=True", Player.Shown(output, "Canvas/TestTreeView"));
            Assert.Equal(2, output.Count(line => line == "show Canvas/TimerTest/CountText: active=True text=0002"));
            Assert.Equal("active=True text=0001", Player.Shown(output, "Canvas/TimerTest/CountText"));
        }
    }
}
