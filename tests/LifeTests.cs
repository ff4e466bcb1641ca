/*
 * Drives whole game sessions through GameRun's text commands and checks what they print: localized
 * labels, settings kept across a quit and a new run, the application pause, the debug console, the
 * FPS label and the completeness of the English text resource. Each test builds its own GameRun,
 * sometimes over a settings folder made by GameRun.Folder, so state passes between runs only
 * through that folder. Commands given to Do run in order, and the waits give windows time to open
 * before the next click.
 */
using System;
using System.Linq;
using Xunit;

/// <summary>Texts, saved progress, application life, debug console and FPS.</summary>
public class LifeTests
{
    [Fact]
    public void AFullSessionReadsEveryTextFromTheEnglishResource()
    {
        // Visits the license, location select, store, level list, the level's tutorial and the
        // pause window, with a look at each stop, so the labels of each of these screens are
        // printed.
        var output = new GameRun().Do("click LicenseWindow/AcceptButton", "wait 1.5", "click MainWindow/Background", "wait 1", "look",
            "click LocationSelectWindow/StoreButton", "key Escape", "click Location0/ShipPart", "wait 1", "look",
            "click LevelSelectWindow/Items/Level 1", "look", "key Escape", "wait 0.2", "key Escape", "look");
        Assert.Contains("label UI/Windows/LevelSelectWindow/Items/Set 3: More levels coming soon!", output);
        Assert.Contains("label UI/Windows/AnimatedTutorialWindow/HeaderLabel: How to play", output);
        Assert.Contains("label UI/Windows/PauseWindow/HeaderLabel: Pause", output);
        Assert.Contains("label UI/Windows/PauseWindow/TaskLabel: ^CBBBBBBFFCatch ^CFFFFFFFF5^CBBBBBBFF waypoints", output);
        // Neither text may appear anywhere in the session's output.
        Assert.DoesNotContain("Missing data", output);
        Assert.DoesNotContain("Exception", output);
    }

    [Fact]
    public void AnotherSystemLanguageWithoutResourceFallsBackToEnglish()
    {
        // French has no resource of its own, so the labels must come out in English.
        var run = new GameRun(systemLanguage: "French");
        var output = run.Do("click LicenseWindow/AcceptButton", "wait 1.5", "click MainWindow/Background", "wait 1", "look");
        Assert.Contains("LocationsScroller/Locations/Location1/Detail/HeaderLabel: Laboratory", output);
        Assert.DoesNotContain("Missing data", output);
    }

    [Fact]
    public void SavedProgressSurvivesQuittingAndStartingAgain()
    {
        // Three, three and two stars give 8 in total; the saved revives and high score must come
        // back unchanged after the second start.
        var folder = GameRun.Folder("s LevelStars 0:3,1:3,2:2", "s LevelHighScores 0:420", "s UnlockedNotPlayedLevelSets 1", "i Revives 5");
        var run = new GameRun(folder);
        // Turning music off, going through the tutorial and dragging to location 1 all change
        // settings that the quit at the end must save.
        run.Do("click LicenseWindow/AcceptButton", "wait 1.5", "click UI/SettingsButton", "wait 0.5", "click SettingsWindow/MusicControl",
            "click SettingsWindow/TutorialButton", "click TutorialWindow/SkipButton", "click MainWindow/Background", "wait 1", "press", "drag -400 0", "release", "wait 1", "quit");

        run = new GameRun(folder);
        // The levels list has ten entries: the three saved star counts, then zeros for unplayed
        // levels.
        Assert.Equal("settings: revives 5 stars 8 bought False music False sfx True vibration True location 1 tutorials Basic levels 3,3,2,0,0,0,0,0,0,0",
            run.Look("settings:"));
        // Called with zeros, the update returns the kept best score of 420.
        Assert.Equal(420, run.Call("Settings", "UpdateHighScore", 0, 0, false));
        run.Do("click LicenseWindow/AcceptButton", "wait 1.5", "click MainWindow/Background", "wait 1");
        // new levels 1 follows from the saved unlocked set, and page 1 from the location left at
        // the quit.
        Assert.StartsWith("locations: ships ShipHull1,ShipLab1,ShipFactory1 new levels 1,0,0 dots 3 page 1", run.Look("locations:"));
    }

    [Fact]
    public void PausingTheApplicationSavesAndOpensThePauseWindowWhilePlaying()
    {
        // The run starts on location 1; dragging right returns to location 0, whose level is
        // opened, and Escape then closes its tutorial.
        var run = new GameRun(GameRun.Folder("i LocationIndex 1"));
        run.Do("click LicenseWindow/AcceptButton", "wait 1.5", "click MainWindow/Background", "wait 1", "press", "drag 400 0", "release", "wait 1",
            "click Location0/ShipPart", "wait 1", "click LevelSelectWindow/Items/Level 1", "key Escape", "wait 0.2");
        // The stored location stays 1 until the application pause writes the current one.
        Assert.Contains("i LocationIndex 1", run.Prefs());
        run.Do("pause");
        Assert.Contains("i LocationIndex 0", run.Prefs());
        Assert.Equal("windows: PauseWindow", run.Look("windows:"));
        // Resuming leaves the pause window open, so play goes on only through that window.
        run.Do("resume");
        Assert.Equal("windows: PauseWindow", run.Look("windows:"));
    }

    [Fact]
    public void CtrlBackQuoteTogglesTheConsoleThatGathersTheLogAndAnErrorOpensIt()
    {
        var run = new GameRun();
        run.Do("click LicenseWindow/AcceptButton", "wait 1.5", "click MainWindow/Background", "wait 1");
        // A null look means no console line is printed.
        Assert.Null(run.Look("gui:"));
        run.Do("key LeftControl+BackQuote");
        Assert.Equal("gui: ", run.Look("gui:"));
        run.Do("key LeftControl+BackQuote");
        Assert.Null(run.Look("gui:"));
        // These clicks write log lines but do not open the console.
        run.Do("click LocationSelectWindow/StoreButton", "click StoreWindow/RestorePurchasesButton");
        Assert.Null(run.Look("gui:"));
        // An error opens the console; one frame later it shows the gathered log lines and the
        // error, joined by bars.
        run.Call("DebugUtility", "LogError", "Unknown sku: x");
        run.Do("wait 0.1");
        Assert.Equal("gui: Log: Analytics: changeScreen StoreWindow | Log: Billing: RestorePurchases | Error: Unknown sku: x", run.Look("gui:"));
        run.Do("key LeftControl+BackQuote");
        Assert.Null(run.Look("gui:"));
    }

    [Fact]
    public void HudFpsShowsTheFrameRateAndItsMinimum()
    {
        var run = new GameRun();
        Assert.Null(run.Look("label UI/HUDFPS/FPSLabel:"));
        // No FPS line exists at the start; after 0.6 s it shows the rate with one decimal and the
        // lowest rate seen.
        run.Do("wait 0.6");
        Assert.Equal("label UI/HUDFPS/FPSLabel: 60.0 / 59", run.Look("label UI/HUDFPS/FPSLabel:"));
    }

    [Fact]
    public void TheEnglishResourceHasEveryKeyTheCodeAsksFor()
    {
        var run = new GameRun();
        // Pairs each property of every nested type of Locale with its getter name, addressed as
        // Locale+TypeName and get_Name, so each can be called.
        var getters = typeof(Locale).GetNestedTypes().SelectMany(type => type.GetProperties().Select(p => Tuple.Create("Locale+" + type.Name, "get_" + p.Name)));
        foreach (var getter in getters)
        {
            Assert.False(string.IsNullOrEmpty((string)run.Call(getter.Item1, getter.Item2)), getter.Item2);
        }
        // Keys built at run time from TaskType names and tutorial page names are not reached by
        // the getters, so they are asked for directly.
        var dynamicKeys = Enum.GetNames(typeof(TaskType)).Select(type => "Task." + type)
            .Concat(new[] { "Basic0", "Basic1", "Basic2", "Dash", "Combo", "Task0", "Task1", "Health" }.Select(page => "Tutorial." + page));
        foreach (var key in dynamicKeys)
        {
            Assert.False(string.IsNullOrEmpty((string)run.Call("LanguageManager", "GetValue", key)), key);
        }
        // Stripping the ^B and ^D markers leaves the plain format text with its {0} placeholder.
        Assert.Equal("Make {0} dashes", run.Call("LanguageManager", "GetValue", "Task.DoDashes").ToString().Replace("^B", "").Replace("^D", ""));
        Assert.DoesNotContain("Missing data", run.Do("look"));
    }
}
