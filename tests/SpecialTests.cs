using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Xunit;

/// <summary>
/// Special waypoints and world objects (issue 11), each met where the level data puts it: the droid plays as a
/// person would (reads `look`, swings, lets go, holds to catch), so with seed 0 each level runs the same way.
/// </summary>
public class SpecialTests
{
    // Stars on levels 1-5 open the second level set; known tutorials start the levels without them.
    private static readonly string[] Progress = { "s LevelStars 0:3,1:3,2:3,3:3,4:3", "s KnownTutorials Basic,Dash,Combo,Task,Health", "i IsWatchedBasicTutorial 1" };

    [Fact]
    public void RotatingAndSectorPointsAreCaught()
    {
        var droid = new Droid(4);
        droid.HopUntilOn("Rotating", 0, 14);
        Assert.Equal("task: CollectRotatingPoints 3 done 1", droid.Look("task:"));
        // A sector point (pointing up or up-left here) is caught only from inside its sector: from above.
        droid.HopUntilOn("Sector", 0, 8);
        Assert.True(droid.Now.Y > droid.Now.PointY, droid.Now.Line);
    }

    [Fact]
    public void StickyPointCatchesFromAfarAndDisappearingPointIsCaught()
    {
        var droid = new Droid(5);
        droid.HopUntilOn("Sticky", 2, 11);
        // Farther than a hand reaches (radius 80 + catch zone 48): the sticky zone (radius + 150) caught the droid.
        Assert.True(Math.Abs(droid.Now.X - droid.Now.PointX) > 128, droid.Now.Line);
        Assert.Equal("task: CollectStickyPoints 3 done 1", droid.Look("task:"));
        droid.HopUntilOn("Disappearing", 2, 5);
    }

    [Fact]
    public void BlowingOutPointPushesAwayAndBlowingInPointPullsIn()
    {
        var droid = new Droid(7);
        droid.Hops("11111111");
        Assert.Equal("task: CollectBlowingOutPoints 3 done 0", droid.Look("task:"));
        droid.Trace.Clear();
        droid.Hops("1");
        // Flying right into it, the droid is blown back left; the point scores and counts, then goes out.
        Assert.Equal("task: CollectBlowingOutPoints 3 done 1", droid.Look("task:"));
        var samples = droid.Samples().Where(s => s.State == "InAir").ToList();
        Assert.Contains(samples.SkipWhile(s => s.Vx < 200), s => s.Vx < -500);

        droid = new Droid(6);
        droid.Hops("11111111111111");
        droid.Trace.Clear();
        droid.Hop(1);
        // Held in its pull the droid loses its health (from 80 to 0) while it stays in one place.
        var held = droid.Samples().SkipWhile(s => s.Health > 80).TakeWhile(s => s.Health > 0).ToList();
        Assert.True(held.Count > 10 && held.All(s => s.State == "InAir"));
        Assert.True(held.Max(s => s.X) - held.Min(s => s.X) < 100 && held.Max(s => s.Y) - held.Min(s => s.Y) < 100);
    }

    [Fact]
    public void PinballBouncesAndScores()
    {
        var droid = new Droid(8);
        droid.Hops("22222");
        Assert.Equal("task: CollectPinballPoints 3 done 0", droid.Look("task:"));
        droid.Trace.Clear();
        droid.Hops("2");
        Assert.Equal("task: CollectPinballPoints 3 done 1", droid.Look("task:"));
        // Falling onto the bumper, the droid is thrown up with its best-quality score.
        Assert.Contains(droid.Pairs(), p => p.Item1.Vy < -300 && p.Item2.Vy > 200 && p.Item2.Score > p.Item1.Score && p.Item2.State == "InAir");
    }

    [Fact]
    public void RailwayCarriesTheDroidThenLaunchesIt()
    {
        var droid = new Droid(9);
        droid.Hops("0010");
        Assert.Equal("task: CollectRailwayPoints 2 done 0", droid.Look("task:"));
        droid.Trace.Clear();
        droid.Hops("1");
        Assert.Equal("task: CollectRailwayPoints 2 done 1", droid.Look("task:"));
        // Carried (kinematic: the velocity stands still while the droid moves), then launched faster.
        var samples = droid.Samples();
        var carried = Enumerable.Range(1, samples.Count - 2).First(i => samples[i].Vx == samples[i - 1].Vx && samples[i].Vy == samples[i - 1].Vy
            && samples[i].X != samples[i - 1].X && samples[i].State == "InAir");
        Assert.Contains(samples.Skip(carried), s => s.Vx * s.Vx + s.Vy * s.Vy > 600 * 600);
    }

    [Fact]
    public void DroidPartCompletesThePlateauTaskAndThePortalEndsTheLevel()
    {
        var droid = new Droid(3);
        droid.Hops("1111111111111111111");
        // On the plateau (the level task done): its droid part waits; the portal's item shows the level number.
        Assert.Contains("plateau True stars 1", droid.Look("player:"));
        Assert.Equal("task: CollectDroidParts 1 done 0", droid.Look("task:"));
        Assert.Equal("objects: Puzzle1 8464,372", droid.Look("objects:"));
        Assert.Contains("LevelCompleteState/LevelItem(Clone)/IndexLabel: 3", droid.Do("look"));
        droid.Hops("1");
        Assert.Contains("plateau True stars 2", droid.Look("player:"));
        Assert.False(droid.Hop(1));
        droid.Do("wait 4");
        Assert.Contains("log: Analytics: CompleteLevel 2 3", droid.Log.ToString());
        Assert.Equal("windows: LevelResultWindow", droid.Look("windows:"));
        Assert.EndsWith("levels 3,3,3,3,3,0,0,0,0,0", droid.Look("settings:"));
    }

    [Fact]
    public void MonsterSlidesInBobsAndItsHitBreaksComboCostsHealthAndKnocksBack()
    {
        var droid = new Droid(10);
        droid.Hops("111111111");
        droid.Hop(1);
        // A jellyfish comes in from the right, then bobs in its place.
        var jellyfish = droid.Samples().Select(s => s.Find("Jellyfish", 1500).FirstOrDefault()).Where(at => at != null).ToList();
        Assert.True(jellyfish[0][0] - jellyfish.Min(at => at[0]) > 30);
        Assert.Contains(jellyfish, at => jellyfish.Any(other => other[0] == at[0] && Math.Abs(other[1] - at[1]) > 30));
        // It swims into the swinging droid: off the point, combo gone, health down, pushed back; the phone vibrates.
        var hit = droid.Pairs().First(p => p.Item2.Health < p.Item1.Health - 30);
        Assert.True(hit.Item1.Combo > 0 && hit.Item2.State == "InAir" && hit.Item2.Combo == 0 && hit.Item2.Vx < 0);
        Assert.Contains("log: Vibrate", droid.Log.ToString());

        // Vibration off: the same hit, nothing vibrates.
        droid = new Droid(10, "i IsVibrationOn 0");
        droid.Hops("111111111");
        droid.Hop(1);
        Assert.Contains(droid.Pairs(), p => p.Item2.Health < p.Item1.Health - 30);
        Assert.DoesNotContain("Vibrate", droid.Log.ToString());
    }

    [Fact]
    public void ShieldMakesAMonsterOnlyDisappear()
    {
        var droid = new Droid(5);
        Assert.True(droid.Chase("Shield", 1, 30));
        droid.Hops("1");
        droid.Trace.Clear();
        droid.Hops("2");
        // A jellyfish close to the droid is gone the next moment, the health never dropped and nothing vibrated.
        Assert.Contains(droid.Pairs(), p => p.Item1.Find("Jellyfish", 120).Any() && !p.Item2.Find("Jellyfish", 200).Any());
        Assert.DoesNotContain(droid.Pairs(), p => p.Item2.Health < p.Item1.Health - 5);
        Assert.DoesNotContain("Vibrate", droid.Log.ToString());
    }

    [Fact]
    public void BugWindPushesDown()
    {
        var droid = new Droid(4);
        droid.Hops("11111");
        droid.Trace.Clear();
        droid.Hops("1");
        // Under the bug the droid falls much faster than gravity alone makes it (about 40 per sample).
        Assert.Contains(droid.Pairs(), p => p.Item1.State == "InAir" && p.Item2.State == "InAir" && p.Item2.Vy < p.Item1.Vy - 100
            && p.Item1.Objects.Contains("Bug"));
    }

    /// <summary>One `look`: the player line and the objects near it.</summary>
    private sealed class Sample
    {
        public readonly string Line, State, On, Objects;
        public readonly float Health, Score, Combo, X, Y, Vx, Vy, PointX, PointY;

        public Sample(string look)
        {
            var lines = look.Split('\n').Select(l => l.TrimEnd('\r')).ToList();
            Line = lines.FirstOrDefault(l => l.StartsWith("player: "));
            Objects = lines.FirstOrDefault(l => l.StartsWith("objects: ")) ?? "";
            var w = (Line ?? "player: -").Split(' ');
            float N(string word, int part = 0) => Number(w[Array.LastIndexOf(w, word) + 1].Split(',')[part]);
            State = w[1];
            if (Line == null) return;
            Health = N("health");
            Score = N("score");
            Combo = N("combo");
            X = N("at");
            Y = N("at", 1);
            Vx = N("velocity");
            Vy = N("velocity", 1);
            On = w.Contains("on") ? w[Array.IndexOf(w, "on") + 1] : null;
            PointX = On == null ? 0 : N(On);
            PointY = On == null ? 0 : N(On, 1);
        }

        // Live objects of the type within range (x and y) of the droid.
        public IEnumerable<float[]> Find(string type, float range)
        {
            var w = Objects.Split(' ');
            return Enumerable.Range(1, w.Length / 2).Where(i => w[2 * i - 1] == type).Select(i => w[2 * i].Split(',').Select(Number).ToArray())
                .Where(at => Math.Abs(at[0] - X) < range && Math.Abs(at[1] - Y) < range);
        }

        private static float Number(string text) => float.Parse(text, CultureInfo.InvariantCulture);
    }

    /// <summary>The droid on a level of the list (1-10), driven by typed commands as a person plays.</summary>
    private sealed class Droid
    {
        // Release windows of the hop kinds: min and max angle of the velocity, min and max speed.
        private static readonly float[][] Kinds = { new float[] { 30, 60, 400, 9999 }, new float[] { 20, 45, 400, 700 }, new float[] { 25, 50, 400, 750 } };

        private readonly GameRun _run;
        private float _dx, _dy;
        private bool _pressed;

        public readonly StringBuilder Log = new StringBuilder();
        public readonly List<string> Trace = new List<string>();
        public Sample Now;

        public Droid(int level, params string[] prefs)
        {
            _run = new GameRun(GameRun.Folder(Progress.Concat(prefs).ToArray())).ToLevels();
            Do("click LevelSelectWindow/Items/Level " + level, "wait 2", "click TutorialWindow/NextButton", "wait 0.5", "click TutorialWindow/NextButton", "wait 1");
        }

        public string Do(params string[] commands)
        {
            var text = _run.Do(commands);
            Log.Append(text);
            return text;
        }

        public string Look(string prefix) => _run.Look(prefix);

        public List<Sample> Samples() => Trace.Select(look => new Sample(look)).ToList();

        public IEnumerable<Tuple<Sample, Sample>> Pairs() => Samples().Zip(Samples().Skip(1), Tuple.Create);

        // Hops of the given kinds (digits), each from a point to the next one.
        public void Hops(string kinds)
        {
            foreach (var kind in kinds) Assert.True(Hop(kind - '0'), "hop failed: " + Look("player:"));
        }

        public void HopUntilOn(string style, int kind, int maxHops)
        {
            for (var i = 0; i < maxHops && Now?.On != style; i++) Hops(kind.ToString());
            Assert.True(Now.On == style, Now.Line);
        }

        // Hops until an object of the type is near, then flies through its place.
        public bool Chase(string type, int kind, int maxHops)
        {
            for (var i = 0; i < maxHops && Read(); i++)
            {
                var target = Now.State == "OnPoint" ? Now.Find(type, 700).FirstOrDefault() : null;
                if (target != null)
                {
                    return FlyThrough(target[0], target[1]);
                }
                if (!Hop(kind))
                {
                    return false;
                }
            }
            return false;
        }

        // Swings until flying up-right inside the kind's window, lets go and holds to catch; true on the next point.
        public bool Hop(int kind)
        {
            var window = Kinds[kind];
            var left = Read() && Now.State == "InAir";
            for (int step = 0, onPoint = 0; step < 300 && Read(); step++)
            {
                if (Now.State == "Dying" || (Now.State == "OnPoint" && left))
                {
                    return Now.State == "OnPoint";
                }
                Press();
                float speed = Length(Now.Vx, Now.Vy), angle = (float)(Math.Atan2(Now.Vy, Now.Vx) * 180 / Math.PI);
                if (Now.State != "OnPoint")
                {
                    Do("wait 0.05");
                }
                else if ((speed > window[2] && speed < window[3] && angle > window[0] && angle < window[1]) || (++onPoint > 15 && speed > 350 && angle > 10 && angle < 70))
                {
                    Do("release", "press");
                    _dx = _dy = 0;
                    left = true;
                }
                else
                {
                    Swing();
                }
            }
            return false;
        }

        // Swings until a free flight (gravity 840, drag 0.28) passes within 35 of (x, y), lets go, catches nothing till past it.
        private bool FlyThrough(float x, float y)
        {
            for (var step = 0; step < 200 && Read() && Now.State != "Dying"; step++)
            {
                if (Now.State != "OnPoint")
                {
                    Do("wait 0.05");
                    continue;
                }
                Press();
                if (Miss(x, y) < 35)
                {
                    Do("release");
                    _pressed = false;
                    for (float last = float.MaxValue, d; Read() && Now.State == "InAir" && (d = Length(Now.X - x, Now.Y - y)) <= last + 1; last = d) Do("wait 0.05");
                    return true;
                }
                Swing();
            }
            return false;
        }

        private bool Read()
        {
            var look = _run.Do("look");
            Now = new Sample(look);
            if (Now.Line != null) Trace.Add(look);
            return Now.Line != null;
        }

        private void Press()
        {
            if (!_pressed)
            {
                Do("press");
                _pressed = true;
                _dx = _dy = 0;
            }
        }

        // The joystick (108 pixels: a full push) follows the swing, which pumps it up.
        private void Swing()
        {
            float speed = Length(Now.Vx, Now.Vy), tx = speed > 1 ? Now.Vx / speed * 108 : 108, ty = speed > 1 ? Now.Vy / speed * 108 : 0;
            Do(string.Format(CultureInfo.InvariantCulture, "drag {0:0} {1:0}", tx - _dx, ty - _dy));
            _dx = (float)Math.Round(tx);
            _dy = (float)Math.Round(ty);
        }

        private float Miss(float tx, float ty)
        {
            float x = Now.X, y = Now.Y, vx = Now.Vx, vy = Now.Vy, best = float.MaxValue;
            for (var t = 0; t < 75; t++)
            {
                vy -= 840 * 0.02f;
                vx *= 1 - 0.28f * 0.02f;
                vy *= 1 - 0.28f * 0.02f;
                x += vx * 0.02f;
                y += vy * 0.02f;
                best = Math.Min(best, Length(x - tx, y - ty));
            }
            return best;
        }

        private static float Length(float x, float y) => (float)Math.Sqrt(x * x + y * y);
    }
}
