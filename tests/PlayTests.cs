using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>Playing level 0 (issue 10): a person's touches through the host, checked against what the game computed.</summary>
public class PlayTests
{
    [Fact]
    public void WorldIsGeneratedAheadOnFiveLinesWithCordsAndPooledBehindTheCamera()
    {
        var me = new Person();
        var world = me.World;
        Assert.Equal(5, world["lines"]);
        Assert.Equal(0, world["from"]);
        Assert.True(world["to"] > world["camera"] + 1280 && world["cords"] > 10, me.Line("world:"));
        Assert.StartsWith("points: Regular 0,0 r90 off, Regular 278,324 r90, Regular 295,-286 r90, Regular 340,24 r90", me.Line("points:"));

        Assert.Equal(14, me.Play(14));
        var later = me.World;
        Assert.InRange(me.X - later["camera"], 250, 650);
        Assert.True(later["from"] > 0 && later["to"] > world["to"] + 2000 && later["cords"] > 10, me.Line("world:"));
    }

    [Fact]
    public void HoldingCatchesDraggingSwingsAndReleasingJumpsOntoTheNextPoint()
    {
        var me = new Person();
        me.Do("wait 0.3");
        Assert.Equal("OnPoint", me.State);
        Assert.Equal("effects: hand, lightning, talk TalkLevelStart", me.Line("effects:"));

        me.Do("press", "drag 100 0");
        while (!(me.Vx > 400 && me.Vy > 150 && me.Vy < me.Vx))
        {
            me.Do("wait 0.017");
        }
        Assert.InRange(Dist(me.X, me.Y), 115, 130);
        var speed = Dist(me.Vx, me.Vy);
        me.Do("release", "press");
        Assert.Equal("InAir", me.State);
        Assert.DoesNotContain("hand", me.Line("effects:"));
        me.Do("wait 0.017");
        Assert.True(Dist(me.Vx, me.Vy) > speed + 50, speed + " " + me.Line("player:"));

        while (me.State == "InAir")
        {
            me.Do("wait 0.017");
        }
        Assert.Equal("OnPoint", me.State);
        Assert.Contains(me.Score, new[] { 10, 15 });
        Assert.Contains("label UI/GameUI/ScoreLabel/Label: ^CFFFFFFFF" + me.Score + "\n", me.Screen);
        Assert.Contains("label World/OnPlaceScoreContainer/OnPlaceScore/Label: " + me.Score + "\n", me.Screen);
        Assert.Contains("Regular 340,24 r90 off", me.Line("points:"));
        Assert.Equal("task: CollectPoints 5 done 1", me.Line("task:"));
    }

    [Fact]
    public void QuickGoodCatchesRaiseTheComboWithBonusAndWaitingOnAPointBreaksIt()
    {
        var me = new Person();
        me.Play(8);
        Assert.Equal(new[] { 1, 2, 1, 2, 3, 4, 5, 6 }, me.Catches.Select(c => c.Combo));
        Assert.All(me.Catches, c => Assert.Equal(c.Score * Math.Max(c.Combo, 1), c.Delta));
        Assert.Contains("label UI/GameUI/UICombo/LabelContainer/ComboLabel/Label: x6", me.Screen);
        Assert.Contains("talk TalkCombo6", me.Line("effects:"));

        me.Do("wait 1.8");
        Assert.Equal("OnPoint", me.State);
        Assert.Equal(0, me.Combo);
    }

    [Fact]
    public void ADashInTheAirCosts20HealthOncePerFlight()
    {
        var me = new Person(dashKnown: true);
        me.Do("press", "wait 0.3", "release", "wait 0.1");
        var vx = me.Vx;
        me.Do("swipe 200 100", "wait 0.05");
        Assert.Equal(80, me.Health);
        Assert.Contains("dash", me.Line("effects:"));
        Assert.True(me.Vx > vx + 300, me.Line("player:"));

        vx = me.Vx;
        me.Do("swipe 200 100", "wait 0.05");
        Assert.Equal(80, me.Health);
        Assert.InRange(me.Vx - vx, -10, 10);
    }

    [Fact]
    public void HealthDrainsOnAPointRisesOnACatchShowsLowAndAtZeroDropsThePlayer()
    {
        var me = new Person();
        me.Play(1);
        var health = me.Health;
        me.Do("wait 10");
        Assert.InRange(me.Health, health - 28, health - 25);
        Assert.DoesNotContain("low hp", me.Line("effects:"));
        me.Do("wait 6");
        Assert.True(me.Health < 60, me.Line("player:"));
        Assert.Contains("low hp", me.Line("effects:"));

        me.Play(1);
        Assert.InRange(me.Catches[1].HealthGain, 29, 31);
        me.Do("wait 1");
        Assert.DoesNotContain("low hp", me.Line("effects:"));

        while (me.State == "OnPoint")
        {
            me.Do("wait 0.5");
        }
        Assert.Equal(0, me.Health);
        Assert.Equal("InAir", me.State);
        Assert.Contains("talk TalkZeroHealth", me.Line("effects:"));
        me.Do("wait 3");
        Assert.Equal("Dying", me.State);
    }

    [Fact]
    public void FallingBelowTheCameraBottomLineKillsAndOpensTheResultWindow()
    {
        var me = new Person();
        me.Do("press", "wait 0.3", "release");
        var output = "";
        while (me.State == "InAir")
        {
            Assert.True(me.Y + 30 >= me.World["bottom"], me.Line("world:"));
            output = me.Do("wait 0.017");
        }
        Assert.Equal("Dying", me.State);
        Assert.True(me.Y + 30 < me.World["bottom"], me.Line("player:"));
        Assert.Contains("log: Analytics: FailLevel 0 0 False", output);
        Assert.Equal("windows: LevelResultWindow", me.Line("windows:"));
        me.Do("wait 2");
        Assert.DoesNotContain("Exception", me.Screen);
        Assert.Contains("LevelFailedLabel: Level 1 Failed", me.Screen);
    }

    [Fact]
    public void CatchQualityBandsGiveThePointsScoresAndABadCatchBreaksTheCombo()
    {
        var me = new Person();
        me.Play(8);
        me.Play(1, late: 45);
        foreach (var c in me.Catches)
        {
            float dx = c.Point.X - c.Flight.X, dy = c.Point.Y - c.Flight.Y, d = Dist(dx, dy);
            var quality = 0.5f * (1 - Math.Abs(c.Flight.Vx * dx + c.Flight.Vy * dy) / (Dist(c.Flight.Vx, c.Flight.Vy) * d) + d / (c.Point.R + 48));
            Assert.Equal(quality < 0.3f ? 5 : quality < 0.55f ? 10 : 15, c.Score);
        }
        Assert.Equal(new[] { 5, 10, 15 }, me.Catches.Select(c => c.Score).Distinct().OrderBy(s => s));
        Assert.Equal(5, me.Catches.Last().Score);
        Assert.Equal(0, me.Combo);
    }

    [Fact]
    public void ADashIsRefusedWithoutTheDashTutorialOrWith20HealthOrLess()
    {
        var me = new Person();
        me.Do("press", "wait 0.3", "release", "wait 0.1");
        var vx = me.Vx;
        me.Do("swipe 200 100", "wait 0.05");
        Assert.Equal(100, me.Health);
        Assert.DoesNotContain("dash", me.Line("effects:"));
        Assert.InRange(me.Vx - vx, -10, 10);

        me = new Person(dashKnown: true);
        me.Play(1);
        me.Do("wait 32");
        Assert.InRange(me.Health, 1, 19);
        var health = me.Health;
        me.Do("release", "wait 0.1");
        vx = me.Vx;
        me.Do("swipe 200 100", "wait 0.05");
        Assert.Equal(health, me.Health);
        Assert.DoesNotContain("dash", me.Line("effects:"));
        Assert.InRange(me.Vx - vx, -10, 10);
    }

    private static float Dist(float x, float y)
    {
        return (float)Math.Sqrt(x * x + y * y);
    }

    /// <summary>
    /// A person playing level 0: reads the screen (`look`) and types touches. Holds the touch to catch; on a point
    /// moves the finger along the swing and lets go when the flight will pass the next point within reach.
    /// </summary>
    private sealed class Person
    {
        private const float Dt = 0.02f, Gravity = 840, Drag = 0.28f, MaxSpeed = 760, Jump = 154, CatchZone = 48;

        public readonly GameRun Run;
        public string Screen, State;
        public float Health, X, Y, Vx, Vy;
        public int Score, Combo;

        public Person(bool dashKnown = false)
        {
            Run = new GameRun(GameRun.Folder("i IsWatchedBasicTutorial 1", dashKnown ? "s KnownTutorials Dash" : "")).ToLevels();
            Run.Do("click LevelSelectWindow/Items/Level 1", "wait 1");
            Do("click AnimatedTutorialWindow/PlayButton");
        }

        public string Do(params string[] commands)
        {
            Screen = Run.Do(commands.Concat(new[] { "look" }).ToArray());
            var m = Regex.Match(Screen, @"player: (\w+) health (\S+) score (\d+) combo (\d+) .* at (\S+),(\S+) velocity (\S+),(\S+)");
            State = m.Groups[1].Value;
            Health = F(m.Groups[2].Value);
            Score = (int)F(m.Groups[3].Value);
            Combo = (int)F(m.Groups[4].Value);
            X = F(m.Groups[5].Value);
            Y = F(m.Groups[6].Value);
            Vx = F(m.Groups[7].Value);
            Vy = F(m.Groups[8].Value);
            return Screen;
        }

        public string Line(string prefix)
        {
            return Screen.Split('\n').First(l => l.StartsWith(prefix)).TrimEnd('\r');
        }

        /// <summary>The world line's numbers: camera (x), bottom, points, lines, from, to, cords.</summary>
        public Dictionary<string, float> World
        {
            get
            {
                var m = Regex.Match(Line("world:"), @"camera (\S+),\S+ bottom (\S+) points (\d+) on (\d+) lines from x (\S+) to (\S+) cords (\d+)");
                return new[] { "camera", "bottom", "points", "lines", "from", "to", "cords" }.Select((k, i) => (k, F(m.Groups[i + 1].Value))).ToDictionary(p => p.k, p => p.Item2);
            }
        }

        /// <summary>The points on the screen: x, y, radius, catchable.</summary>
        public (float X, float Y, float R, bool Free)[] Points
        {
            get
            {
                return Regex.Matches(Screen.Split('\n').First(l => l.StartsWith("points:")), @"(\w+) (-?\d+),(-?\d+) r(\d+)( off)?")
                    .Cast<Match>().Select(m => (F(m.Groups[2].Value), F(m.Groups[3].Value), F(m.Groups[4].Value), m.Groups[5].Value == "")).ToArray();
            }
        }

        /// <summary>Each catch while playing: the flight just before it, the point, the score it added, the point's score, the combo and health after.</summary>
        public readonly List<((float X, float Y, float Vx, float Vy) Flight, (float X, float Y, float R, bool Free) Point, int Delta, int Score, int Combo, float HealthGain)> Catches =
            new List<((float, float, float, float), (float, float, float, bool), int, int, int, float)>();

        /// <summary>
        /// Plays until it has caught that many points (or fell); returns how many it caught. With late > 0 it lets the
        /// finger go in the air and only touches again when that near a point's centre.
        /// </summary>
        public int Play(int catches, float late = 0)
        {
            var onPoint = 0;
            var lastHand = 0f;
            var flight = (X, Y, Vx, Vy);
            var health = Health;
            var score = Score;
            var caught = Catches.Count + catches;
            Do("press 640 360");
            for (var frame = 0; frame < 6000 && State != "Dying"; frame++)
            {
                if (State != "OnPoint")
                {
                    onPoint = 0;
                    flight = (X, Y, Vx, Vy);
                    health = Health;
                    Do(late > 0 && Points.Any(p => p.Free && Dist(p.X - X, p.Y - Y) < late) ? "press 640 360" : "wait 0.017");
                    continue;
                }
                var point = Points.Where(p => !p.Free).OrderBy(p => Dist(p.X - X, p.Y - Y)).First();
                if (onPoint++ == 0 && frame > 0)
                {
                    Catches.Add((flight, point, Score - score, (Score - score) / Math.Max(Combo, 1), Combo, Health - health));
                    score = Score;
                    if (Catches.Count == caught)
                    {
                        break;
                    }
                }
                var hand = Dist(X - point.X, Y - point.Y);
                var turned = Turned(point.X, point.Y);
                var next = Points.Where(p => p.Free && p.X > point.X + 100)
                    .FirstOrDefault(p => Math.Min(Quality(turned, p, late), Quality((X, Y, Vx, Vy), p, late)) >= (late > 0 ? 0.01f : onPoint < 200 ? 0.55f : 0.35f));
                var steady = Math.Abs(hand - lastHand) < 1.5f && hand > point.R - 3;
                lastHand = hand;
                if (next.R > 0 && onPoint > 3 && steady && Vx > 0)
                {
                    Do(late > 0 ? new[] { "release" } : new[] { "release", "press 640 360" });
                    continue;
                }
                var speed = Math.Max(1, Dist(Vx, Vy));
                Do(string.Format(CultureInfo.InvariantCulture, "press {0:0} {1:0}", 640 + 100 * Vx / speed, 360 + 100 * Vy / speed));
            }
            return Catches.Count - caught + catches;
        }

        /// <summary>Where the swing round the point will be one physics step later.</summary>
        private (float, float, float, float) Turned(float px, float py)
        {
            float ox = X - px, oy = Y - py, a = (ox * Vy - oy * Vx) / (ox * ox + oy * oy) * Dt;
            float c = (float)Math.Cos(a), s = (float)Math.Sin(a);
            return (px + ox * c - oy * s, py + ox * s + oy * c, Vx * c - Vy * s, Vx * s + Vy * c);
        }

        /// <summary>About the catch quality the game gives if the flight from there gets well into the point's reach, else 0.</summary>
        private static float Quality((float X, float Y, float Vx, float Vy) s, (float X, float Y, float R, bool Free) point, float late)
        {
            var speed = Dist(s.Vx, s.Vy);
            var boost = Math.Min(MaxSpeed, speed + Jump) / speed;
            float x = s.X, y = s.Y, vx = s.Vx * boost, vy = s.Vy * boost, reach = point.R + CatchZone;
            for (var i = 0; i < 150; i++)
            {
                var d = Dist(point.X - x, point.Y - y);
                if (d <= (late > 0 ? late - 20 : reach - 20))
                {
                    return 0.5f * (1 - Math.Abs(vx * (point.X - x) + vy * (point.Y - y)) / (Dist(vx, vy) * d) + d / reach);
                }
                vy -= Gravity * Dt;
                vx *= 1 - Drag * Dt;
                vy *= 1 - Drag * Dt;
                x += vx * Dt;
                y += vy * Dt;
            }
            return 0;
        }

        private static float F(string text)
        {
            return float.Parse(text, CultureInfo.InvariantCulture);
        }
    }
}
