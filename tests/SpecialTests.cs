using System;
using System.Linq;
using Xunit;

/// <summary>
/// Special waypoints and world objects, each met where the level data puts it: the droid plays as a
/// person would (reads `look`, swings, lets go, holds to catch), so with seed 0 each level runs the same way.
/// </summary>
public class SpecialTests
{
    // Stars on levels 1-5 open the second level set; known tutorials start the levels without them.
    private static readonly string[] Progress = { "s LevelStars 0:3,1:3,2:3,3:3,4:3", "s KnownTutorials Basic,Dash,Combo,Task,Health", "i IsWatchedBasicTutorial 1" };

    [Fact]
    public void RotatingAndSectorPointsAreCaught()
    {
        var droid = Level(4);
        droid.HopUntilOn("Rotating", 0, 14);
        Assert.Equal("task: CollectRotatingPoints 3 done 1", droid.Look("task:"));
        // A sector point (pointing up or up-left here) is caught only from inside its sector: from above.
        droid.HopUntilOn("Sector", 0, 8);
        // Y grows upward, so above the point means a larger Y.
        Assert.True(droid.Now.Y > droid.Now.PointY, droid.Now.Line);
    }

    [Fact]
    public void StickyPointCatchesFromAfarAndDisappearingPointIsCaught()
    {
        var droid = Level(5);
        droid.HopUntilOn("Sticky", 2, 11);
        // Farther than a hand reaches (radius 80 + catch zone 48): the sticky zone (radius + 150) caught the droid.
        Assert.True(Math.Abs(droid.Now.X - droid.Now.PointX) > 128, droid.Now.Line);
        Assert.Equal("task: CollectStickyPoints 3 done 1", droid.Look("task:"));
        droid.HopUntilOn("Disappearing", 2, 5);
    }

    [Fact]
    public void BlowingOutPointPushesAwayAndBlowingInPointPullsIn()
    {
        var droid = Level(7);
        droid.Hops("11111111");
        Assert.Equal("task: CollectBlowingOutPoints 3 done 0", droid.Look("task:"));
        // Clearing the trace leaves Samples and Pairs holding only the hop that follows.
        droid.Trace.Clear();
        droid.Hops("1");
        // Flying right into it, the droid is blown back left; the point scores and counts, then goes out.
        Assert.Equal("task: CollectBlowingOutPoints 3 done 1", droid.Look("task:"));
        var samples = droid.Samples().Where(s => s.State == "InAir").ToList();
        // Once the droid flies right (Vx of at least 200), a later Vx below -500 shows it was
        // blown back.
        Assert.Contains(samples.SkipWhile(s => s.Vx < 200), s => s.Vx < -500);

        droid = Level(6);
        droid.Hops("11111111111111");
        droid.Trace.Clear();
        droid.Hop(1);
        // Held in its pull the droid loses its health (from 80 to 0) while it stays in one place.
        var held = droid.Samples().SkipWhile(s => s.Health > 80).TakeWhile(s => s.Health > 0).ToList();
        Assert.True(held.Count > 10 && held.All(s => s.State == "InAir"));
        // Over the whole drain it stays inside a 100 by 100 box.
        Assert.True(held.Max(s => s.X) - held.Min(s => s.X) < 100 && held.Max(s => s.Y) - held.Min(s => s.Y) < 100);
    }

    [Fact]
    public void PinballBouncesAndScores()
    {
        var droid = Level(8);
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
        var droid = Level(9);
        droid.Hops("0010");
        Assert.Equal("task: CollectRailwayPoints 2 done 0", droid.Look("task:"));
        droid.Trace.Clear();
        droid.Hops("1");
        Assert.Equal("task: CollectRailwayPoints 2 done 1", droid.Look("task:"));
        // Carried (kinematic: the velocity stands still while the droid moves), then launched faster.
        var samples = droid.Samples();
        // Starts at 1 so each sample has one before it. First throws, and the test fails, if the
        // droid is never carried.
        var carried = Enumerable.Range(1, samples.Count - 2).First(i => samples[i].Vx == samples[i - 1].Vx && samples[i].Vy == samples[i - 1].Vy
            && samples[i].X != samples[i - 1].X && samples[i].State == "InAir");
        // Compares squared speeds: faster than 600.
        Assert.Contains(samples.Skip(carried), s => s.Vx * s.Vx + s.Vy * s.Vy > 600 * 600);

        // Seed 1: a bee flies into a railway point while the droid is in the air far from it; the point leaves the droid be.
        droid = Level(9, 1);
        droid.Hops("11111111");
        // Distances are summed |dx| + |dy|: the droid is over 200 from the point while a bee is
        // within 130 of it.
        Assert.Contains(droid.Samples(), s => s.State == "InAir" && s.Points.Any(p => p.Style == "Railway" && Math.Abs(p.X - s.X) + Math.Abs(p.Y - s.Y) > 200
            && s.Find("Bee", 9999).Any(at => Math.Abs(at[0] - p.X) + Math.Abs(at[1] - p.Y) < 130)));
        Assert.Equal("task: CollectRailwayPoints 2 done 0", droid.Look("task:"));
    }

    [Fact]
    public void DroidPartCompletesThePlateauTaskAndThePortalEndsTheLevel()
    {
        var droid = Level(3);
        droid.Hops("1111111111111111111");
        // On the plateau (the level task done): its droid part waits; the portal's item shows the level number.
        Assert.Contains("plateau True stars 1", droid.Look("player:"));
        Assert.Equal("task: CollectDroidParts 1 done 0", droid.Look("task:"));
        Assert.Equal("objects: Puzzle1 8464,372", droid.Look("objects:"));
        Assert.Contains("LevelCompleteState/LevelItem(Clone)/IndexLabel: 3", droid.Do("look"));
        droid.Hops("1");
        Assert.Contains("plateau True stars 2", droid.Look("player:"));
        // Hop returns false once the portal has ended the level.
        Assert.False(droid.Hop(1));
        droid.Do("wait 4");
        Assert.Contains("log: Analytics: CompleteLevel 2 3", droid.Log.ToString());
        Assert.Equal("windows: LevelResultWindow", droid.Look("windows:"));
        // The first five levels keep their 3 stars, and the rest stay at 0.
        Assert.EndsWith("levels 3,3,3,3,3,0,0,0,0,0", droid.Look("settings:"));
    }

    [Fact]
    public void MonsterSlidesInBobsAndItsHitBreaksComboCostsHealthAndKnocksBack()
    {
        var droid = Level(10);
        droid.Hops("111111111");
        droid.Hop(1);
        // A jellyfish comes in from the right, then bobs in its place.
        var jellyfish = droid.Samples().Select(s => s.Find("Jellyfish", 1500).FirstOrDefault()).Where(at => at != null).ToList();
        // The first sighting lies more than 30 right of the leftmost one, so it came in from the
        // right.
        Assert.True(jellyfish[0][0] - jellyfish.Min(at => at[0]) > 30);
        // Two sightings at the same x but more than 30 apart in y show the bob.
        Assert.Contains(jellyfish, at => jellyfish.Any(other => other[0] == at[0] && Math.Abs(other[1] - at[1]) > 30));
        // It swims into the swinging droid: off the point, combo gone, health down, pushed back; the phone vibrates.
        var hit = droid.Pairs().First(p => p.Item2.Health < p.Item1.Health - 30);
        Assert.True(hit.Item1.Combo > 0 && hit.Item2.State == "InAir" && hit.Item2.Combo == 0 && hit.Item2.Vx < 0);
        Assert.Contains("log: Vibrate", droid.Log.ToString());

        // Vibration off: the same hit, nothing vibrates.
        droid = Level(10, 0, "i IsVibrationOn 0");
        droid.Hops("111111111");
        droid.Hop(1);
        Assert.Contains(droid.Pairs(), p => p.Item2.Health < p.Item1.Health - 30);
        Assert.DoesNotContain("Vibrate", droid.Log.ToString());
    }

    [Fact]
    public void ShieldMakesAMonsterOnlyDisappear()
    {
        var droid = Level(5);
        Assert.True(droid.Chase("Shield", 1, 30));
        droid.Hops("1");
        droid.Trace.Clear();
        droid.Hops("2");
        // A jellyfish close to the droid is gone the next moment, the health never dropped and nothing vibrated.
        Assert.Contains(droid.Pairs(), p => p.Item1.Find("Jellyfish", 120).Any() && !p.Item2.Find("Jellyfish", 200).Any());
        // A tolerance of 5 lets the ordinary drain through.
        Assert.DoesNotContain(droid.Pairs(), p => p.Item2.Health < p.Item1.Health - 5);
        Assert.DoesNotContain("Vibrate", droid.Log.ToString());

        // Object settings that name no generation lines (the constructor's default): shields still come, on any line.
        var run = new GameRun(GameRun.Folder(Progress));
        // Edits the static level list in the same run before Level 5 loads; index 4 is the fifth
        // level. Each entry is rebuilt with the same values but null for its last argument.
        foreach (var stage in ((dynamic)run.Static("Consts+Levels", "List"))[4].Stages)
        {
            for (var i = 0; i < stage.ObjectFrequencies.Length; i++)
            {
                var s = stage.ObjectFrequencies[i];
                stage.ObjectFrequencies[i] = Activator.CreateInstance(((object)s).GetType(), s.Type, s.Frequency, s.Scale, s.MovementSpeed, s.MovementHeightPercent, null);
            }
        }
        droid = Level(run, 5);
        Assert.True(droid.Chase("Shield", 1, 30));
        Assert.DoesNotContain("Exception", droid.Log.ToString());
    }

    [Fact]
    public void BugWindPushesDown()
    {
        var droid = Level(4);
        droid.Hops("11111");
        droid.Trace.Clear();
        droid.Hops("1");
        // Under the bug the droid falls much faster than gravity alone makes it (about 40 per sample).
        Assert.Contains(droid.Pairs(), p => p.Item1.State == "InAir" && p.Item2.State == "InAir" && p.Item2.Vy < p.Item1.Vy - 100
            && p.Item1.Objects.Contains("Bug"));
    }

    // The droid on a level of the list (1-10), its tutorials clicked away.
    private static Droid Level(int level, int seed = 0, params string[] prefs)
    {
        return Level(new GameRun(GameRun.Folder(Progress.Concat(prefs).ToArray()), seed: seed), level);
    }

    private static Droid Level(GameRun run, int level)
    {
        var droid = new Droid(run.ToLevels());
        // Steps through both tutorial pages; the waits let each window open before it is clicked.
        droid.Do("click LevelSelectWindow/Items/Level " + level, "wait 2", "click TutorialWindow/NextButton", "wait 0.5", "click TutorialWindow/NextButton", "wait 1");
        return droid;
    }
}
