using Xunit;

[Collection("App")]
public class SmokeTests
{
    readonly AppScene app;

    public SmokeTests(AppScene app) { this.app = app; }

    [Fact]
    public void StartsConnected()
    {
        Assert.True(HevConnect.GetInstance().IsConnect);
        Assert.Equal(1, app.Main.selectedInputNumber);
    }

    [Fact]
    public void PlayerShowsVersion()
    {
        using (var device = new Device())
        {
            var output = Player.Run(device, "show Canvas/MainUI/VersionText");
            Assert.Contains("Ver.", Player.Shown(output, "Canvas/MainUI/VersionText"));
        }
    }
}
