/*
 * Plays level 0 the way a person would, through text commands to the game host, and checks what
 * the game itself computed. Level0 writes the starting prefs and clicks into the level, and
 * returns a Droid wrapped around that run. After sends commands followed by a look and parses the
 * printout into a Sample. Play lets the droid swing until it has made a given number of extra
 * catches. Catches and World read their figures from the droid's samples and from its printed
 * world line, so they only reflect play that has already happened.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>Playing level 0: a person's touches through the host, checked against what the game computed.</summary>
public class PlayTests
{
    [Fact]
    public void WorldIsGeneratedAheadOnFiveLinesWithCordsAndPooledBehindTheCamera()
    {
        var droid = Level0();
        var world = World(droid);
        Assert.Equal(5, world["lines"]);
        Assert.Equal(0, world["from"]);
        // The generated range reaches more than 1280 units past the camera's x, and more than ten
        // cords hang between the points.
        Assert.True(world["to"] > world["camera"] + 1280 && world["cords"] > 10, droid.Look("world:"));
        // The first four points in the list are the same on every run; the start point at 0,0
        // already carries the off marker.
        Assert.StartsWith("points: Regular 0,0 r90 off, Regular 278,324 r90, Regular 295,-286 r90, Regular 340,24 r90", droid.Look("points:"));

        // Play returns 14 only if the droid made all 14 catches without falling.
        Assert.Equal(14, Play(droid, 14));
        var later = World(droid);
        // After a run of catches, the camera trails the droid by 250 to 650 units on x.
        Assert.InRange(droid.Now.X - later["camera"], 250, 650);
        // A from value above zero shows the generated range has moved on behind the camera, and
        // the to value has grown by more than 2000.
        Assert.True(later["from"] > 0 && later["to"] > world["to"] + 2000 && later["cords"] > 10, droid.Look("world:"));
    }

    [Fact]
    public void HoldingCatchesDraggingSwingsAndReleasingJumpsOntoTheNextPoint()
    {
        var droid = Level0();
        // Waiting 0.3 s leaves the droid hanging on its start point, with the level-start hand,
        // lightning and talk effects on.
        var me = After(droid, "wait 0.3");
        Assert.Equal("OnPoint", me.State);
        Assert.Equal("effects: hand, lightning, talk TalkLevelStart", droid.Look("effects:"));

        me = After(droid, "press", "drag 100 0");
        // After pressing and dragging right, the loop steps in 0.017 s slices until the swing
        // moves fast forward and upward, with vy still below vx.
        while (!(me.Vx > 400 && me.Vy > 150 && me.Vy < me.Vx))
        {
            me = After(droid, "wait 0.017");
        }
        // The start point is at 0,0, so the distance from the origin is the swing radius, here 115
        // to 130.
        Assert.InRange(Dist(me.X, me.Y), 115, 130);
        var speed = Dist(me.Vx, me.Vy);
        // A release followed at once by a press puts the droid in the air and drops the hand
        // effect. One step later its speed is more than 50 above the speed it had at release.
        me = After(droid, "release", "press");
        Assert.Equal("InAir", me.State);
        Assert.DoesNotContain("hand", droid.Look("effects:"));
        me = After(droid, "wait 0.017");
        Assert.True(Dist(me.Vx, me.Vy) > speed + 50, speed + " " + me.Line);

        while (me.State == "InAir")
        {
            me = After(droid, "wait 0.017");
        }
        Assert.Equal("OnPoint", me.State);
        // The first catch scores 10 or 15, depending on which quality band the landing fell into.
        Assert.Contains((int)me.Score, new[] { 10, 15 });
        Assert.Contains("label UI/GameUI/ScoreLabel/Label: ^CFFFFFFFF" + me.Score + "\n", me.Text);
        Assert.Contains("label World/OnPlaceScoreContainer/OnPlaceScore/Label: " + me.Score + "\n", me.Text);
        // The caught point at 340,24 is now marked off, and the CollectPoints task counts one of
        // its five.
        Assert.Contains("Regular 340,24 r90 off", droid.Look("points:"));
        Assert.Equal("task: CollectPoints 5 done 1", droid.Look("task:"));
    }

    [Fact]
    public void QuickGoodCatchesRaiseTheComboWithBonusAndWaitingOnAPointBreaksIt()
    {
        var droid = Level0();
        Play(droid, 8);
        var catches = Catches(droid);
        // The third catch drops the combo back to 1; after that, each quick catch adds one to it.
        Assert.Equal(new[] { 1, 2, 1, 2, 3, 4, 5, 6 }, catches.Select(c => c.Combo));
        // Each catch adds its point score times the combo, and a combo of 0 counts as 1. For
        // example, a score of 10 at combo 6 adds 60.
        Assert.All(catches, c => Assert.Equal(c.Score * Math.Max(c.Combo, 1), c.Delta));
        Assert.Contains("label UI/GameUI/UICombo/LabelContainer/ComboLabel/Label: x6", droid.Now.Text);
        Assert.Contains("talk TalkCombo6", droid.Look("effects:"));

        // Hanging on a point for 1.8 s without jumping sets the combo back to 0.
        var me = After(droid, "wait 1.8");
        Assert.Equal("OnPoint", me.State);
        Assert.Equal(0, me.Combo);
    }

    [Fact]
    public void ADashInTheAirCosts20HealthOncePerFlight()
    {
        var droid = Level0(dashKnown: true);
        // vx is the flight speed 0.1 s after releasing, taken as the baseline before the dash.
        var vx = After(droid, "press", "wait 0.3", "release", "wait 0.1").Vx;
        var me = After(droid, "swipe 200 100", "wait 0.05");
        // The first swipe in a flight takes health from 100 down to 80 and adds more than 300 to
        // vx.
        Assert.Equal(80, me.Health);
        Assert.Contains("dash", droid.Look("effects:"));
        Assert.True(me.Vx > vx + 300, me.Line);

        vx = me.Vx;
        // A second swipe in the same flight changes neither health nor vx beyond ±10.
        me = After(droid, "swipe 200 100", "wait 0.05");
        Assert.Equal(80, me.Health);
        Assert.InRange(me.Vx - vx, -10, 10);
    }

    [Fact]
    public void HealthDrainsOnAPointRisesOnACatchShowsLowAndAtZeroDropsThePlayer()
    {
        var droid = Level0();
        Play(droid, 1);
        var health = droid.Now.Health;
        var me = After(droid, "wait 10");
        // Ten seconds on a point drain 25 to 28 health, which is about 2.5 to 2.8 per second.
        Assert.InRange(me.Health, health - 28, health - 25);
        Assert.DoesNotContain("low hp", droid.Look("effects:"));
        me = After(droid, "wait 6");
        // After 16 s in total, health is under 60 and the low hp effect shows.
        Assert.True(me.Health < 60, me.Line);
        Assert.Contains("low hp", droid.Look("effects:"));

        Play(droid, 1);
        // Entry 1 is the catch just made; it restores about 30 health, and the low hp effect goes
        // away.
        Assert.InRange(Catches(droid)[1].HealthGain, 29, 31);
        me = After(droid, "wait 1");
        Assert.DoesNotContain("low hp", droid.Look("effects:"));

        // With no more jumps, the droid stays on the point until health reaches 0. It then drops
        // into the air with the zero-health talk effect and is Dying 3 s later.
        while (me.State == "OnPoint")
        {
            me = After(droid, "wait 0.5");
        }
        Assert.Equal(0, me.Health);
        Assert.Equal("InAir", me.State);
        Assert.Contains("talk TalkZeroHealth", droid.Look("effects:"));
        Assert.Equal("Dying", After(droid, "wait 3").State);
    }

    [Fact]
    public void FallingBelowTheCameraBottomLineKillsAndOpensTheResultWindow()
    {
        var droid = Level0();
        var me = After(droid, "press", "wait 0.3", "release");
        while (me.State == "InAir")
        {
            // While the droid is in flight, its y plus 30 stays at or above the camera's bottom
            // line; the death comes once it goes below.
            Assert.True(me.Y + 30 >= World(droid)["bottom"], droid.Look("world:"));
            me = After(droid, "wait 0.017");
        }
        Assert.Equal("Dying", me.State);
        Assert.True(me.Y + 30 < World(droid)["bottom"], me.Line);
        // The failure is logged and the result window opens. Two seconds later its labels show a
        // score of 0 and 3 revives.
        Assert.Contains("log: Analytics: FailLevel 0 0 False", me.Text);
        Assert.Equal("windows: LevelResultWindow", droid.Look("windows:"));
        me = After(droid, "wait 2");
        Assert.DoesNotContain("Exception", me.Text);
        Assert.Contains("LevelFailedLabel: Level 1 Failed", me.Text);
        Assert.Contains("LevelResultWindow/ScoreLabel: 0\n", me.Text);
        Assert.Contains("LevelResultWindow/ReviveCountLabel: 3\n", me.Text);
    }

    [Fact]
    public void CatchQualityBandsGiveThePointsScoresAndABadCatchBreaksTheCombo()
    {
        var droid = Level0();
        Play(droid, 8);
        Play(droid, 1, late: 45);
        var catches = Catches(droid);
        foreach (var c in catches)
        {
            // d is the distance from the droid's last flight sample to the point's centre.
            float dx = c.Point.X - c.Flight.X, dy = c.Point.Y - c.Flight.Y, d = Dist(dx, dy);
            // Quality averages two terms. The first is 1 minus the absolute cosine between the
            // velocity and the offset to the point. The second is d divided by the point radius
            // plus 48. For example, flying straight at the point (cosine 1) from half of radius
            // plus 48 gives 0.5 × (0 + 0.5) = 0.25, which scores 5.
            var quality = 0.5f * (1 - Math.Abs(c.Flight.Vx * dx + c.Flight.Vy * dy) / (Dist(c.Flight.Vx, c.Flight.Vy) * d) + d / (c.Point.R + 48));
            // Below 0.3 scores 5, below 0.55 scores 10, and anything higher scores 15.
            Assert.Equal(quality < 0.3f ? 5 : quality < 0.55f ? 10 : 15, c.Score);
        }
        Assert.Equal(new[] { 5, 10, 15 }, catches.Select(c => c.Score).Distinct().OrderBy(s => s));
        // A catch taken 45 late lands in the lowest band and sets the combo to 0.
        Assert.Equal(5, catches.Last().Score);
        Assert.Equal(0, droid.Now.Combo);
    }

    [Fact]
    public void ADashIsRefusedWithoutTheDashTutorialOrWith20HealthOrLess()
    {
        var droid = Level0();
        // Without the Dash tutorial known, a swipe costs no health, shows no dash effect and
        // leaves vx within ±10.
        var vx = After(droid, "press", "wait 0.3", "release", "wait 0.1").Vx;
        var me = After(droid, "swipe 200 100", "wait 0.05");
        Assert.Equal(100, me.Health);
        Assert.DoesNotContain("dash", droid.Look("effects:"));
        Assert.InRange(me.Vx - vx, -10, 10);

        droid = Level0(dashKnown: true);
        Play(droid, 1);
        // Waiting 32 s on a point drains health to between 1 and 19, which is under the 20 a dash
        // would cost.
        var health = After(droid, "wait 32").Health;
        Assert.InRange(health, 1, 19);
        vx = After(droid, "release", "wait 0.1").Vx;
        me = After(droid, "swipe 200 100", "wait 0.05");
        Assert.Equal(health, me.Health);
        Assert.DoesNotContain("dash", droid.Look("effects:"));
        Assert.InRange(me.Vx - vx, -10, 10);
    }

    private static float Dist(float x, float y)
    {
        return (float)Math.Sqrt(x * x + y * y);
    }

    /// <summary>Level 0 started, the droid hanging on its start point.</summary>
    private static Droid Level0(bool dashKnown = false)
    {
        // The prefs mark the basic tutorial as watched; dashKnown also records Dash as a known
        // tutorial.
        var run = new GameRun(GameRun.Folder("i IsWatchedBasicTutorial 1", dashKnown ? "s KnownTutorials Dash" : "")).ToLevels();
        // The first level in the list is level 0. The animated tutorial's Play button starts it
        // with the droid on its start point.
        run.Do("click LevelSelectWindow/Items/Level 1", "wait 1", "click AnimatedTutorialWindow/PlayButton");
        return new Droid(run);
    }

    /// <summary>Types the commands and looks: everything printed.</summary>
    private static Sample After(Droid droid, params string[] commands)
    {
        // The final look makes the returned text the state after all the given commands.
        return new Sample(droid.Do(commands.Concat(new[] { "look" }).ToArray()));
    }

    /// <summary>Plays until it has caught that many more points (or fell); returns how many it caught.</summary>
    private static int Play(Droid droid, int catches, float late = 0)
    {
        // The target is an absolute catch count. Subtracting it again gives the number actually
        // caught: a droid that falls after 3 of 5 ends at target − 2, and the method returns 3.
        var caught = droid.Caught + catches;
        droid.Play(look => droid.Caught == caught, late);
        return droid.Caught - caught + catches;
    }

    /// <summary>Each catch while playing: the flight just before it, the point, the score it added, the point's score, the combo and health it gave.</summary>
    private static List<(Sample Flight, (string Style, float X, float Y, float R, bool Free) Point, int Delta, int Score, int Combo, float HealthGain)> Catches(Droid droid)
    {
        // A catch is a pair of consecutive samples where the state turns into OnPoint.
        return droid.Pairs().Where(p => p.Item1.State != "OnPoint" && p.Item2.State == "OnPoint").Select(p =>
        {
            int delta = (int)(p.Item2.Score - p.Item1.Score), combo = (int)p.Item2.Combo;
            // The point is found by exact coordinate match with the sample's current point; First
            // throws if none matches.
            var point = p.Item2.Points.First(q => q.X == p.Item2.PointX && q.Y == p.Item2.PointY);
            // The point score is worked back from the delta. For example, 45 added at combo 3
            // gives 15.
            return (p.Item1, point, delta, delta / Math.Max(combo, 1), combo, p.Item2.Health - p.Item1.Health);
        }).ToList();
    }

    /// <summary>The world line's numbers: camera (x), bottom, points, lines, from, to, cords.</summary>
    private static Dictionary<string, float> World(Droid droid)
    {
        // Only the camera's x is captured; its second coordinate is matched but not kept.
        var m = Regex.Match(droid.Look("world:"), @"camera (\S+),\S+ bottom (\S+) points (\d+) on (\d+) lines from x (\S+) to (\S+) cords (\d+)");
        // Invariant culture makes the decimal points parse the same way on any machine locale.
        return new[] { "camera", "bottom", "points", "lines", "from", "to", "cords" }.Select((k, i) => (k, float.Parse(m.Groups[i + 1].Value, CultureInfo.InvariantCulture)))
            .ToDictionary(p => p.k, p => p.Item2);
    }
}
