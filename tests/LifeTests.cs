using System;
using System.Linq;
using Xunit;

/// <summary>Issue 15: texts, saved progress, application life, debug console and FPS.</summary>
public class LifeTests
{
    [Fact]
    public void AFullSessionReadsEveryTextFromTheEnglishResource()
    {
        var run = new GameRun();
        var output = run.Do("click LicenseWindow/AcceptButton", "wait 1.5", "click UI/SettingsButton", "wait 0.5", "click SettingsWindow/TutorialButton");
        var tutorial = Enumerable.Range(0, 8).Select(i => run.Do("look", "click TutorialWindow/NextButton")).ToList();
        output += string.Concat(tutorial) + run.Do("click MainWindow/Background", "wait 1", "look",
            "click LocationSelectWindow/StoreButton", "key Escape", "click Location0/ShipPart", "wait 1", "look",
            "click LevelSelectWindow/Items/Level 1", "look", "key Escape", "wait 0.2", "key Escape", "look");
        Assert.Contains("label UI/Windows/TutorialWindow/DetailLabel: Monsters hurt you. Collect health bonuses and catch warm points to heal.", tutorial.Last());
        Assert.Contains("label UI/Windows/LevelSelectWindow/Items/Set 3: More levels coming soon!", output);
        Assert.Contains("label UI/Windows/AnimatedTutorialWindow/HeaderLabel: How to play", output);
        Assert.Contains("label UI/Windows/PauseWindow/HeaderLabel: Pause", output);
        Assert.Contains("label UI/Windows/PauseWindow/TaskLabel: ^CBBBBBBFFCatch ^CFFFFFFFF5^CBBBBBBFF waypoints", output);
        Assert.DoesNotContain("Missing data", output);
        Assert.DoesNotContain("Exception", output);
    }

    [Fact]
    public void AnotherSystemLanguageWithoutResourceFallsBackToEnglish()
    {
        var run = new GameRun(systemLanguage: "French");
        Assert.Equal("French", run.Call("UnityEngine.Application", "get_systemLanguage").ToString());
        var output = run.Do("click LicenseWindow/AcceptButton", "wait 1.5", "click MainWindow/Background", "wait 1", "look");
        Assert.Contains("LocationsScroller/Locations/Location1/Detail/HeaderLabel: Laboratory", output);
        Assert.DoesNotContain("Missing data", output);
    }

    [Fact]
    public void SavedProgressSurvivesQuittingAndStartingAgain()
    {
        var folder = GameRun.Folder("s LevelStars 0:3,1:3,2:2", "s LevelHighScores 0:420", "s UnlockedNotPlayedLevelSets 1", "i Revives 5");
        var run = new GameRun(folder);
        run.Do("click LicenseWindow/AcceptButton", "wait 1.5", "click UI/SettingsButton", "wait 0.5", "click SettingsWindow/MusicControl",
            "click SettingsWindow/TutorialButton", "click TutorialWindow/SkipButton", "click MainWindow/Background", "wait 1", "press", "drag -400 0", "release", "wait 1", "quit");

        run = new GameRun(folder);
        Assert.Equal("settings: revives 5 stars 8 bought False music False sfx True vibration True location 1 tutorials Basic levels 3,3,2,0,0,0,0,0,0,0",
            run.Look("settings:"));
        Assert.Equal(420, run.Call("Settings", "UpdateHighScore", 0, 0, false));
        run.Do("click LicenseWindow/AcceptButton", "wait 1.5", "click MainWindow/Background", "wait 1");
        Assert.StartsWith("locations: ships ShipHull1,ShipLab1,ShipFactory1 new levels 1,0,0 dots 3 page 1", run.Look("locations:"));
    }

    [Fact]
    public void PausingTheApplicationSavesAndOpensThePauseWindowWhilePlaying()
    {
        var run = new GameRun(GameRun.Folder("i LocationIndex 1"));
        run.Do("click LicenseWindow/AcceptButton", "wait 1.5", "click MainWindow/Background", "wait 1", "press", "drag 400 0", "release", "wait 1",
            "click Location0/ShipPart", "wait 1", "click LevelSelectWindow/Items/Level 1", "key Escape", "wait 0.2");
        Assert.Contains("i LocationIndex 1", run.Prefs());
        run.Do("pause");
        Assert.Contains("i LocationIndex 0", run.Prefs());
        Assert.Equal("windows: PauseWindow", run.Look("windows:"));
        run.Do("resume");
        Assert.Equal("windows: PauseWindow", run.Look("windows:"));
    }

    [Fact]
    public void QuittingSavesAndTellsAnalytics()
    {
        var run = new GameRun();
        run.Do("click LicenseWindow/AcceptButton", "wait 1.5", "click MainWindow/Background", "wait 1", "press", "drag -400 0", "release", "wait 1");
        Assert.Contains("i LocationIndex 0", run.Prefs());
        Assert.Contains("log: Analytics: TrackStartEnd False", run.Do("quit"));
        Assert.Contains("i LocationIndex 1", run.Prefs());
    }

    [Fact]
    public void CtrlBackQuoteTogglesTheConsoleThatGathersTheLog()
    {
        var run = new GameRun();
        run.Do("click LicenseWindow/AcceptButton", "wait 1.5", "click MainWindow/Background", "wait 1");
        Assert.Null(run.Look("gui:"));
        run.Do("key LeftControl+BackQuote");
        Assert.Equal("gui: ", run.Look("gui:"));
        run.Do("key LeftControl+BackQuote");
        Assert.Null(run.Look("gui:"));
        run.Do("click LocationSelectWindow/StoreButton", "click StoreWindow/RestorePurchasesButton");
        Assert.Equal("gui: Log: Analytics: changeScreen StoreWindow | Log: Billing: RestorePurchases", run.Look("gui:"));
        run.Do("key LeftControl+BackQuote");
        Assert.Null(run.Look("gui:"));
    }

    [Fact]
    public void HudFpsShowsTheFrameRateAndItsMinimum()
    {
        var run = new GameRun();
        Assert.Null(run.Look("label UI/HUDFPS/FPSLabel:"));
        run.Do("wait 0.6");
        Assert.Equal("label UI/HUDFPS/FPSLabel: 60.0 / 59", run.Look("label UI/HUDFPS/FPSLabel:"));
    }

    [Fact]
    public void LanguageManagerHasEveryKeyTheCodeAsksForAndWarnsOfUnknownOnes()
    {
        var run = new GameRun();
        var getters = typeof(Locale).GetNestedTypes().SelectMany(type => type.GetProperties().Select(p => Tuple.Create("Locale+" + type.Name, "get_" + p.Name)));
        foreach (var getter in getters)
        {
            Assert.False(string.IsNullOrEmpty((string)run.Call(getter.Item1, getter.Item2)), getter.Item2);
        }
        var dynamicKeys = Enum.GetNames(typeof(TaskType)).Select(type => "Task." + type)
            .Concat(new[] { "Basic0", "Basic1", "Basic2", "Dash", "Combo", "Task0", "Task1", "Health" }.Select(page => "Tutorial." + page));
        foreach (var key in dynamicKeys)
        {
            Assert.False(string.IsNullOrEmpty((string)run.Call("LanguageManager", "GetValue", key)), key);
        }
        Assert.Equal("Make {0} dashes", run.Call("LanguageManager", "GetValue", "Task.DoDashes").ToString().Replace("^B", "").Replace("^D", ""));
        Assert.DoesNotContain("Missing data", run.Do("look"));

        Assert.Null(run.Call("LanguageManager", "GetValue", "No.Such.Key"));
        Assert.Contains("Warning: Missing data for No.Such.Key", run.Do("look"));
        var language = run.Call("UnityEngine.Application", "get_systemLanguage");
        run.Call("LanguageManager", "ChangeLanguage", Enum.Parse(language.GetType(), "German"));
        Assert.Equal("Engine Bay", run.Call("Locale+LocationSelect", "get_EngineBay"));
    }

    [Fact]
    public void SettingsRoundTripThroughThePrefsFile()
    {
        var run = new GameRun();
        var completed = new object[] { 0, 3, false, false };
        run.Call("Settings", "CompleteLevel", completed);
        Assert.False((bool)completed[2]);
        completed = new object[] { 1, 3, false, false };
        run.Call("Settings", "CompleteLevel", completed);
        Assert.True((bool)completed[2]);
        run.Call("Settings", "UpdateHighScore", 1, 777, false);
        run.Call("Settings", "set_IsSfxOn", false);
        run.Call("Settings", "set_Revives", 9);
        run.Call("Settings", "set_LocationIndex", 2);
        run.Call("Settings", "set_IsWatchedBasicTutorial", true);
        var settings = run.Look("settings:");
        run.Do("quit");

        var again = new GameRun(run.SettingsFolder);
        Assert.Equal(settings, again.Look("settings:"));
        Assert.Equal("settings: revives 9 stars 6 bought False music True sfx False vibration True location 2 tutorials  levels 3,3,0,0,0,0,0,0,0,0", settings);
        Assert.Equal(777, again.Call("Settings", "UpdateHighScore", 1, 0, false));
        Assert.Equal(true, again.Call("Settings", "get_IsWatchedBasicTutorial"));
        Assert.Equal("1", string.Join(",", ((System.Collections.IEnumerable)again.Call("Settings", "get_UnlockedNotPlayedLevelSets")).Cast<object>()));
    }
}
