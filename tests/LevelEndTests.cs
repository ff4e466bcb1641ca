/*
 * Checks how a level ends: the HUD task and its count, the plateau bonus stage, the portal's stars
 * and saved totals, the result window's score count-up and its buttons, revives, ads and set
 * unlocking. A single Journey, built once by xUnit, plays levels 1, 2 and 3 in one session and
 * keeps chosen looks by name in Seen, and several facts only assert on those. The other facts
 * start runs of their own through Start, often ending them with Fall to reach the failure window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>
/// Each test gets the same Journey, so its long session runs once and the facts that read _seen all
/// see the same looks.
/// </summary>
public class LevelEndTests : IClassFixture<LevelEndTests.Journey>
{
    private const string Result = "LevelResultWindow/";
    private readonly Dictionary<string, string> _seen;

    public LevelEndTests(Journey journey)
    {
        _seen = journey.Seen;
    }

    // One session, looked at on the way: level 1 through task, plateau and portal, Next, level 2 to its locked portal, Restart; then level 3 failed.
    public sealed class Journey
    {
        public readonly Dictionary<string, string> Seen = new Dictionary<string, string>();

        public Journey()
        {
            // The saved LevelStars line leaves level 2 with 3 stars, so clearing level 1 with 3
            // makes the 6 that unlocks the next set.
            var run = Start("Level 1", "s LevelStars 1:3");
            var droid = new Droid(run);
            Seen["start"] = run.Do("look");
            // Through && the signs are looked for in order, each only after the one before it is
            // stored; Play stops once all three are stored and the result window is up.
            Seen["portal"] = droid.Play(look => See(look, "counted", " done 1") && See(look, "task done", "stars 1 ") && See(look, "plateau", "plateau True")
                && look.Contains("windows: LevelResultWindow"));
            // 3 s into the result window the score label is still counting up; 6 s later it shows
            // the final score.
            Seen["counting"] = run.Do("wait 3", "look");
            Seen["result"] = run.Do("wait 6", "look");
            // Ready's text starts with the look taken while level 2's tutorial window is up and
            // ends with the player on its start point.
            Seen["next"] = Ready(run, "click " + Result + "NextLevelButton");
            Seen["portal 2"] = droid.Play(look => look.Contains("windows: LevelResultWindow"));
            Seen["result 2"] = run.Do("wait 9", "look");
            Seen["restart"] = Ready(run, "click " + Result + "RestartButton");
            // Lets go of any touch Play left held, pauses with Escape and goes back to the level
            // list from the pause window.
            run.Do("release", "key Escape", "click PauseWindow/LevelsButton", "wait 1");
            Ready(run, "click LevelSelectWindow/Items/Level 3");
            Seen["failed 3"] = Fall(run);
        }

        // Keeps the first look that shows the sign; true once seen.
        private bool See(string look, string name, string sign)
        {
            if (!Seen.ContainsKey(name) && look.Contains(sign))
            {
                Seen[name] = look;
            }
            return Seen.ContainsKey(name);
        }
    }

    // A level from the list, the player hanging on its start point; saved settings lines "type key value" first.
    private static GameRun Start(string item, params string[] prefs)
    {
        // Each start also saves the int IsWatchedBasicTutorial as 1; ToLevels then clicks through
        // to the level list.
        var run = new GameRun(GameRun.Folder(prefs.Concat(new[] { "i IsWatchedBasicTutorial 1" }).ToArray())).ToLevels();
        Ready(run, "click LevelSelectWindow/Items/" + item);
        return run;
    }

    // Clicks, then goes past tutorial windows until the player hangs on a point; returns the click's look and the last look.
    private static string Ready(GameRun run, string click)
    {
        var text = run.Do(click, "wait 2", "look");
        // Up to nine rounds, each on a fresh look; a button that is not shown only prints nothing
        // to click, so both are tried every round.
        for (var i = 0; i < 9 && !run.Do("look").Contains("player: OnPoint"); i++)
        {
            run.Do("click AnimatedTutorialWindow/PlayButton", "click TutorialWindow/NextButton", "wait 1");
        }
        return text + run.Do("look");
    }

    // Lets go of the start point with nothing to catch: the droid falls below the bottom line.
    private static string Fall(GameRun run)
    {
        // The short press and release lets go of the start point; 4 s lets the droid fall and the
        // failure window come up.
        return run.Do("press", "wait 0.3", "release", "wait 4", "look");
    }

    private static string Window(string look)
    {
        return Label(look, "windows");
    }

    // The text after the line's start ("windows", a label under UI/Windows/), or null when not shown.
    private static string Label(string look, string start)
    {
        // Example: label UI/Windows/LevelResultWindow/ScoreLabel: 145 gives 145; a bare windows
        // line gives an empty string, which the tests read as no window shown.
        var line = look.Split('\n').FirstOrDefault(l => l.StartsWith(start + ": ") || l.StartsWith("label UI/Windows/" + start + ": "));
        return line == null ? null : line.Substring(line.IndexOf(": ") + 2);
    }

    private static GameRun Failed(params string[] prefs)
    {
        var run = Start("Level 1", prefs);
        Fall(run);
        return run;
    }

    [Fact]
    public void TheTaskShowsOnTheHudWithItsCountAndTextAndCountsDown()
    {
        // The count label shows the points still to catch: 5 at the start, 4 once one is caught.
        Assert.Contains("TaskContainer/CompleteCountLabel/Label: 5", _seen["start"]);
        Assert.Contains("TaskContainer/Detail/Label: ^CBBBBBBFFCatch ^CFFFFFFFF5^CBBBBBBFF waypoints", _seen["start"]);
        Assert.Contains("task: CollectPoints 5 done 0", _seen["start"]);
        Assert.Contains("TaskContainer/CompleteCountLabel/Label: 4", _seen["counted"]);
    }

    [Fact]
    public void CompletingTheTaskGivesAStarFlashesAndUnlocksThePlateau()
    {
        Assert.Contains("task status: Blank,TaskStatusComplete", _seen["task done"]);
        Assert.Contains("TaskContainer/CompleteCountLabel/Label: 0", _seen["task done"]);
        // Unlocked, the plateau's first point is one to catch (locked, it is the portal, as on level 2 below).
        Assert.Matches("player: OnPoint .* plateau True stars 1 ", _seen["plateau"]);
    }

    [Fact]
    public void ThePlateauIsABonusStageWithItsOwnTask()
    {
        // On the plateau the task becomes 3 bonus points, with done 1 counting the plateau point
        // the player hangs on.
        Assert.Contains("task: CollectPlateauPoints 3 done 1", _seen["plateau"]);
        Assert.Contains("TaskContainer/Detail/Label: ^CBBBBBBFFCatch ^CFFFFFFFF3^CBBBBBBFF bonus stage points", _seen["plateau"]);
        Assert.Contains("task status: Blank,TaskStatusBonusStage", _seen["plateau"]);
    }

    [Fact]
    public void ThePortalCompletesTheLevelWithAStarForItAndOneForEachTaskSaved()
    {
        // 3 stars: one for each of the two tasks and one for the portal.
        Assert.Matches("player: .* level 0 plateau True stars 3 ", _seen["portal"]);
        Assert.Contains("log: Analytics: CompleteLevel 0 3", _seen["portal"]);
        // Saved totals: 3 for level 1 plus the 3 seeded for level 2 make 6.
        Assert.Contains("stars 6 bought False", _seen["portal"]);
        Assert.Contains("levels 3,3,0,", _seen["portal"]);
    }

    [Fact]
    public void TheSuccessWindowCountsTheScoreUpAndShowsHighScoreClearAndUnlocked()
    {
        // With a final score of, say, 300, the label 3 s into counting must read from 1 to 299.
        var score = Regex.Match(_seen["portal"], @" score (\d+) ").Groups[1].Value;
        Assert.InRange(int.Parse(Label(_seen["counting"], Result + "ScoreLabel")), 1, int.Parse(score) - 1);
        Assert.Equal(score, Label(_seen["result"], Result + "ScoreLabel"));
        Assert.Equal(score, Label(_seen["result"], Result + "HighScoreHeaderLabel/HighScoreLabel"));
        Assert.Equal("Level 1 clear", Label(_seen["result"], Result + "LevelClearBackground/LevelClearLabel"));
        Assert.Equal("New levels unlocked!", Label(_seen["result"], Result + "LevelsUnlockedBackground/LevelsUnlockedLabel"));
        // Failing level 3, never cleared: no high score, not the one shown last.
        Assert.Equal("Level 3 Failed", Label(_seen["failed 3"], Result + "LevelFailedBackground/LevelFailedLabel"));
        Assert.DoesNotContain("HighScore", _seen["failed 3"]);
    }

    [Fact]
    public void NextPlaysTheNextLevelWhichEndsAtItsLockedPortal()
    {
        Assert.Contains("windows: TutorialWindow", _seen["next"]);
        Assert.Matches("player: OnPoint .* score 0 combo 0 level 1 plateau False stars 0 ", _seen["next"]);
        Assert.Contains("task: DoDashes 3 done 0", _seen["next"]);
        // One star only, the plateau still locked (plateau False) when the portal ends the level.
        Assert.Matches("player: .* level 1 plateau False stars 1 ", _seen["portal 2"]);
        Assert.Contains("log: Analytics: CompleteLevel 1 1", _seen["portal 2"]);
        Assert.Equal("Level 2 clear", Label(_seen["result 2"], Result + "LevelClearBackground/LevelClearLabel"));
        Assert.Null(Label(_seen["result 2"], Result + "LevelsUnlockedBackground/LevelsUnlockedLabel"));
        Assert.Contains("stars 6 bought", _seen["result 2"]); // 1 star does not replace the 3 saved for level 2
    }

    [Fact]
    public void RestartAfterSuccessReplaysTheLevel()
    {
        Assert.Matches("player: OnPoint .* score 0 combo 0 level 1 plateau False stars 0 ", _seen["restart"]);
        Assert.Equal("", Window(_seen["restart"]));
    }

    [Fact]
    public void ReviveSpendsAReviveAndGoesOnFromTheRevivePoint()
    {
        var run = Start("Level 1");
        var x = new Sample(new Droid(run).Play(look => look.Contains(" done 3"))).X;
        // Letting go with no new touch, the droid catches nothing and falls to the failure window.
        run.Do("release", "wait 5");
        var revived = run.Do("click " + Result + "ReviveButton", "wait 1", "look");
        Assert.Contains("log: Analytics: ReviveLevel 0", revived);
        Assert.Contains("settings: revives 2 ", revived);
        Assert.Equal("", Window(revived));
        Assert.Matches("player: OnPoint .* level 0 plateau False stars 0 at ", revived);
        Assert.InRange(new Sample(revived).X, 100, x); // a point passed before, not the start
    }

    [Fact]
    public void RestartAfterFailurePlaysTheLevelAgain()
    {
        // Restart spends no revive and puts the player back on the start point, whose x is
        // negative.
        var look = Failed().Do("click " + Result + "RestartButton", "wait 1", "look");
        Assert.Matches("player: OnPoint .* score 0 combo 0 level 0 plateau False stars 0 at -", look);
        Assert.Contains("settings: revives 3 ", look);
    }

    [Theory]
    [InlineData("TutorialButton", "AnimatedTutorialWindow")] // level 1 has a tutorial
    [InlineData("LevelsButton", "LevelSelectWindow")]
    public void TutorialAndLevelsShowTheirWindows(string button, string window)
    {
        Assert.Equal(window, Window(Failed().Do("click " + Result + button, "wait 2", "look")));
    }

    [Fact]
    public void StoreOpensTheStoreAndBackReturns()
    {
        var run = Failed();
        var look = run.Do("click " + Result + "StoreButton", "wait 1", "look");
        Assert.Equal("StoreWindow", Window(look));
        Assert.Contains("log: Ads: HideBanner", look);
        Assert.Equal("LevelResultWindow", Window(run.Do("key Escape", "wait 1", "look")));
    }

    [Fact]
    public void AFullScreenAdComesWithEveryFourthFailurePastTheFirstLevel()
    {
        // With these tutorials saved as known, no tutorial window comes between the falls.
        var run = Start("Level 4", "s KnownTutorials Basic,Dash,Combo,Task,Health");
        for (var fail = 1; fail <= 4; fail++)
        {
            var look = Fall(run);
            Assert.Contains("log: Ads: ShowBanner", look);
            // Each failure shows the banner; only the fourth also shows a full-screen ad.
            Assert.Equal(fail == 4, look.Contains("log: Ads: ShowFullScreen"));
            // Level 4's result window has no tutorial button, so the click finds nothing.
            Assert.Contains("nothing to click", run.Do("click " + Result + "TutorialButton")); // no tutorial level
            run.Do("click " + Result + "RestartButton", "wait 1");
        }
    }

    [Fact]
    public void ReviveIsRefusedWithoutRevivesOrWithoutAPointToGoOnFrom()
    {
        var look = Failed("i Revives 0").Do("click " + Result + "ReviveButton", "wait 1", "look");
        Assert.Equal("StoreWindow", Window(look));
        Assert.Contains("settings: revives 0 ", look);

        look = Failed().Do("click " + Result + "ReviveButton", "wait 1", "look"); // fell from the start point: starts again
        Assert.DoesNotContain("ReviveLevel", look);
        Assert.Contains("settings: revives 3 ", look);
        Assert.Matches("player: OnPoint .* score 0 combo 0 level 0 plateau False stars 0 at -", look);
    }

    [Fact]
    public void StarsAreKeptAtTheirBestSetsUnlockByTotalStarsAndHighScoresStayAtTheBest()
    {
        var run = new GameRun();
        // Invoke writes by-reference arguments back into args, so the array holds them as the
        // method left them, followed by the return value.
        Func<string, object[], object[]> call = (method, args) => args.Concat(new[] { run.Call("Settings", method, args) }).ToArray();
        // Index 2 is the third argument after the call, true only when a new set unlocks; the
        // totals run 2, 2 (best kept), 5, then 6.
        Func<int, int, bool> complete = (level, stars) => (bool)call("CompleteLevel", new object[] { level, stars, false, false })[2];
        Assert.False(complete(0, 2));
        Assert.False(complete(0, 1));
        Assert.False(complete(1, 3));
        Assert.True(complete(0, 3)); // 6 stars: the second set
        Assert.Contains("levels 3,3,0,0,0,0,0,0,0,0", run.Do("look"));
        Assert.False(complete(2, 3)); // 9 stars
        for (var level = 3; level < 10; level++)
        {
            Assert.False(complete(level, 3)); // the third set (18) lies past the list's 10 levels
        }
        Assert.Equal(30, run.Call("Settings", "get_StarCount"));

        // A first 100 is a new high score (true) and returns 100; a later 50 is not, and 100
        // stays.
        Assert.Equal(new object[] { 0, 100, true, 100 }, call("UpdateHighScore", new object[] { 0, 100, false }));
        Assert.Equal(new object[] { 0, 50, false, 100 }, call("UpdateHighScore", new object[] { 0, 50, false }));
    }

    [Fact]
    public void NextGoesToTheLevelListForALockedSetAndToTheLocationsAfterTheLastLevel()
    {
        Assert.Contains(" level 1 ", _seen["next"]); // an open set: the next level is played
        foreach (var next in new[] { Tuple.Create(4, "LevelSelectWindow"), Tuple.Create(9, "LocationSelectWindow") })
        {
            var run = Start("Level 1");
            new Droid(run).Play(look => look.Contains("windows: LevelResultWindow"));
            // A test's own call: the level just cleared counts as level 5 (the next set needs 6 stars) or as the last
            // level, which the helper cannot play through.
            var player = run.Call("Game", "get_Player");
            // Player is reached through Game's static getter, and its LevelIndex is set by
            // reflection inside this run's load context.
            player.GetType().GetProperty("LevelIndex").SetValue(player, next.Item1);
            // Waits 9 s, as the journey does, before clicking Next on the result window.
            var look = run.Do("wait 9", "click " + Result + "NextLevelButton", "wait 2", "look");
            Assert.Equal(next.Item2, Window(look));
        }
    }
}
