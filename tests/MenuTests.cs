using Xunit;

public class MenuTests
{
    [Fact]
    public void StartShowsTheLicenceWindowThenTheMainMenu()
    {
        var run = new GameRun();
        Assert.Equal("windows: LicenseWindow", run.Look("windows:"));
        run.Do("click LicenseWindow/AcceptButton", "wait 1.5");
        Assert.Equal("windows: MainWindow", run.Look("windows:"));
    }
}
