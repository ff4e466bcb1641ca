using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using System.Text;
using Xunit;

/// <summary>
/// One start of the game, as `dotnet run --project host` does it, in a load context of its own so that the
/// game's static state starts fresh; driven by the commands a person types.
/// </summary>
public sealed class GameRun
{
    private readonly AssemblyLoadContext _context;
    private readonly object _session;
    private readonly MethodInfo _execute;

    /// <param name="systemLanguage">The phone's language (a UnityEngine.SystemLanguage name) while the scene starts; English if null.</param>
    public GameRun(string settingsFolder = null, string systemLanguage = null, int seed = 0)
    {
        // With no folder given, each run gets a fresh folder under the temp path, so it starts
        // with no saved PlayerPrefs.
        SettingsFolder = settingsFolder ?? Path.Combine(Path.GetTempPath(), "atw-tests", Guid.NewGuid().ToString("N"));
        _context = new Context();
        // Loading Host through the private context makes Game and UnityEngine load there too (see
        // Context.Load), so static state is new for each run.
        var host = _context.LoadFromAssemblyPath(Path.Combine(AppContext.BaseDirectory, "Host.dll"));
        if (systemLanguage != null)
        {
            // This sets the property on the UnityEngine loaded into this run's context, not the
            // test's own copy. It must happen before the Session is created, because the scene
            // starts then.
            var language = _context.LoadFromAssemblyName(new AssemblyName("UnityEngine")).GetType("UnityEngine.Application").GetProperty("systemLanguage");
            language.SetValue(null, Enum.Parse(language.PropertyType, systemLanguage));
        }
        var session = host.GetType("Session");
        _execute = session.GetMethod("Execute");
        _session = Activator.CreateInstance(session, SettingsFolder, seed);
    }

    public string SettingsFolder { get; private set; }

    /// <summary>A new settings folder holding these saved PlayerPrefs lines ("type key value").</summary>
    public static string Folder(params string[] prefs)
    {
        var folder = Path.Combine(Path.GetTempPath(), "atw-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        // Saved lines are tab separated, and every space in a given line becomes a tab, so a value
        // cannot hold a space: "i Revives 0" is written as "i\tRevives\t0".
        File.WriteAllLines(Path.Combine(folder, "PlayerPrefs.txt"), prefs.Select(line => line.Replace(' ', '\t')));
        return folder;
    }

    /// <summary>The saved PlayerPrefs lines ("type key value").</summary>
    public string Prefs()
    {
        // This is the reverse of Folder: tabs come back as spaces, so lines can be matched against
        // "type key value".
        return File.ReadAllText(Path.Combine(SettingsFolder, "PlayerPrefs.txt")).Replace('\t', ' ');
    }

    public GameRun ToMainMenu()
    {
        // Each step waits for its screen transition to finish; ToLocations and ToLevels build on
        // this one.
        Do("click LicenseWindow/AcceptButton", "wait 1.5");
        return this;
    }

    public GameRun ToLocations()
    {
        ToMainMenu().Do("click MainWindow/Background", "wait 2");
        return this;
    }

    public GameRun ToLevels()
    {
        ToLocations().Do("click Location0/ShipPart", "wait 2");
        return this;
    }

    /// <summary>Types the commands, one a line; returns everything printed.</summary>
    public string Do(params string[] commands)
    {
        // Commands run one after another on the same session. Their outputs are joined with
        // nothing between them.
        return string.Concat(commands.Select(command => (string)_execute.Invoke(_session, new object[] { command })));
    }

    /// <summary>The line of `look` that starts with the prefix (e.g. "player:"), or null.</summary>
    public string Look(string prefix)
    {
        // Line ends are stripped of '\r' before matching, and null comes back when no line starts
        // with the prefix.
        return Do("look").Split('\n').Select(line => line.TrimEnd('\r')).FirstOrDefault(line => line.StartsWith(prefix));
    }

    /// <summary>Calls a static method of the game in this run (a test's own call, e.g. the billing stand-in's test hook).</summary>
    public object Call(string type, string method, params object[] args)
    {
        // The method is found by name alone, so the name must not be overloaded.
        return Type(type).GetMethod(method).Invoke(null, args);
    }

    /// <summary>A static field of the game in this run (its data, for a test to change).</summary>
    public object Static(string type, string field)
    {
        return Type(type).GetField(field).GetValue(null);
    }

    private Type Type(string name)
    {
        // The first assembly of this run that defines the type is used. First throws if none does.
        return _context.Assemblies.Select(a => a.GetType(name)).First(t => t != null);
    }

    private sealed class Context : AssemblyLoadContext
    {
        protected override Assembly Load(AssemblyName name)
        {
            var path = Path.Combine(AppContext.BaseDirectory, name.Name + ".dll");
            // Only Host, Game and UnityEngine are loaded from the output folder into this context.
            // Returning null lets every other assembly, such as System and xunit, come from the
            // default context and be shared.
            return new[] { "Host", "Game", "UnityEngine" }.Contains(name.Name) ? LoadFromAssemblyPath(path) : null;
        }
    }
}

/// <summary>One `look`: the player line, the points on the screen and the objects near the player.</summary>
public sealed class Sample
{
    public readonly string Text, Line, State, On, Objects;
    public readonly float Health, Score, Combo, X, Y, Vx, Vy, PointX, PointY;
    public readonly (string Style, float X, float Y, float R, bool Free)[] Points;

    public Sample(string look)
    {
        Text = look;
        var lines = look.Split('\n').Select(l => l.TrimEnd('\r')).ToList();
        Line = lines.FirstOrDefault(l => l.StartsWith("player: "));
        Objects = lines.FirstOrDefault(l => l.StartsWith("objects: ")) ?? "";
        // Entries are separated by ", " and each is "Style x,y" followed by a radius word whose
        // first character is dropped. An entry of exactly three words is free, and a fourth word
        // makes it not free.
        Points = (lines.FirstOrDefault(l => l.StartsWith("points: ")) ?? "points: ").Substring(8).Split(", ", StringSplitOptions.RemoveEmptyEntries)
            .Select(p => p.Split(' ')).Select(p => (p[0], Number(p[1].Split(',')[0]), Number(p[1].Split(',')[1]), Number(p[2].Substring(1)), p.Length == 3)).ToArray();
        // With no player line, State is "-" and every number stays 0.
        var w = (Line ?? "player: -").Split(' ');
        // N reads the word after the last occurrence of a label; part 1 takes the y of an "x,y"
        // pair. Every label read below must be on the line.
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
        // On holds the style of the point hung on, and the "x,y" after that word is the point's
        // place.
        PointX = On == null ? 0 : N(On);
        PointY = On == null ? 0 : N(On, 1);
    }

    // Live objects of the type within range (x and y) of the droid.
    public IEnumerable<float[]> Find(string type, float range)
    {
        var w = Objects.Split(' ');
        // The words after "objects:" come in pairs, type then "x,y". Range is a square half-width
        // around the droid, not a distance.
        return Enumerable.Range(1, w.Length / 2).Where(i => w[2 * i - 1] == type).Select(i => w[2 * i].Split(',').Select(Number).ToArray())
            .Where(at => Math.Abs(at[0] - X) < range && Math.Abs(at[1] - Y) < range);
    }

    /// <summary>
    /// The invariant culture makes "1.5" parse the same on every machine locale.
    /// </summary>
    private static float Number(string text) => float.Parse(text, CultureInfo.InvariantCulture);
}

/// <summary>The droid on a level, driven by typed commands as a person plays.</summary>
public sealed class Droid
{
    // Release windows of the hop kinds: min and max angle of the velocity, min and max speed.
    private static readonly float[][] Kinds = { new float[] { 30, 60, 400, 9999 }, new float[] { 20, 45, 400, 700 }, new float[] { 25, 50, 400, 750 } };

    private readonly GameRun _run;
    private float _dx, _dy;
    private bool _pressed;

    public readonly StringBuilder Log = new StringBuilder();
    public readonly List<string> Trace = new List<string>();
    public Sample Now;

    /// <summary>The points caught while playing (Play).</summary>
    public int Caught;

    public Droid(GameRun run)
    {
        _run = run;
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
        // kind - '0' turns the digit into an index into Kinds, so only the digits 0 to 2 are
        // valid.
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
            // Objects are searched only while hanging on a point, because FlyThrough needs a swing
            // to aim.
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
        // If the droid is already in the air, any point reached counts. Otherwise the point it
        // starts on does not count until it has let go.
        var left = Read() && Now.State == "InAir";
        // Hop gives up with false after 300 looks.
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
                // The droid presses again at once so the held touch catches the next point. A new
                // press starts the joystick at the centre, hence the zeroed offsets.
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

    // Plays until the look (with what was printed since the one before) meets the condition, or the droid dies or is gone,
    // and returns it: holds the touch to catch; on a point moves the finger along the swing and, the hand held at its length,
    // lets go when the flight will take it well into the reach of a point ahead (or into the portal, with or without the
    // jump's push), less well after a while, after 5 s into any point's reach. With late > 0 it lets the finger go in the
    // air and only touches again when that near a point's centre.
    public string Play(Func<string, bool> until, float late = 0)
    {
        // onPoint counts the looks on the current point and is reset in the air. The thresholds
        // below depend on it.
        var onPoint = 0;
        var lastHand = 0f;
        var text = Do("press 640 360");
        _pressed = true;
        for (var frame = 0; frame < 6000; frame++)
        {
            var before = Now;
            Read();
            text += Now.Text;
            // A catch is counted at the first look on a point, but not at frame 0, where the droid
            // hangs on the start point.
            if (Now.State == "OnPoint" && onPoint++ == 0 && frame > 0)
            {
                Caught++;
            }
            if (until(text) || Now.Line == null || Now.State == "Dying")
            {
                return text;
            }
            if (Now.State != "OnPoint")
            {
                onPoint = 0;
                // With late > 0, the finger stays up in the air and presses only when a free
                // point's centre is within late. Otherwise it waits about one frame.
                text = Do(late > 0 && Now.Points.Any(p => p.Free && Length(p.X - Now.X, p.Y - Now.Y) < late) ? "press 640 360" : "wait 0.017");
                continue;
            }
            // The point hung on is taken as the nearest non-free point, so the look must show at
            // least one.
            var point = Now.Points.Where(p => !p.Free).OrderBy(p => Length(p.X - Now.X, p.Y - Now.Y)).First();
            var hand = Length(Now.X - point.X, Now.Y - point.Y);
            var turned = Turned(point.X, point.Y);
            // Candidates lie 100 right of the current point, with that margin dropped after 300
            // looks. The flight must qualify both from now and from one step later. The quality
            // needed is 0.55 for 200 looks, 0.35 until 300, and 0.01 after that or with late. The
            // portal must also be reached without the jump's push.
            var next = Now.Points.Where(p => (p.Free || p.Style == "Portal") && p.X > point.X + (onPoint < 300 ? 100 : 0)).FirstOrDefault(p =>
                Math.Min(Quality(turned, p, late), Quality((Now.X, Now.Y, Now.Vx, Now.Vy), p, late)) >= (late > 0 || onPoint >= 300 ? 0.01f : onPoint < 200 ? 0.55f : 0.35f)
                && (p.Style != "Portal" || Quality(turned, p, late, 0) > 0));
            // A look with no physics step since the one before tells nothing.
            var steady = Math.Abs(hand - lastHand) < 1.5f && hand > point.R - 3 && before != null && (Now.X, Now.Y) != (before.X, before.Y);
            lastHand = hand;
            // next.R > 0 tests that a candidate was found, because the default tuple has R 0.
            if (next.R > 0 && onPoint > 3 && steady && Now.Vx > 0)
            {
                text = Do(late > 0 ? new[] { "release" } : new[] { "release", "press 640 360" });
                continue;
            }
            var speed = Math.Max(1, Length(Now.Vx, Now.Vy));
            // The finger goes 100 pixels from the screen centre along the velocity: velocity (300,
            // 400) gives speed 500 and "press 700 440". Max(1, ...) avoids dividing by zero when
            // the droid is still.
            text = Do(string.Format(CultureInfo.InvariantCulture, "press {0:0} {1:0}", 640 + 100 * Now.Vx / speed, 360 + 100 * Now.Vy / speed));
        }
        return text;
    }

    // Swings until the free flight (without the jump's push) passes within 35 of (x, y), lets go, catches nothing till past it.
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
            // Take(75) checks 1.5 s of flight, with no push.
            if (Flight(Now.X, Now.Y, Now.Vx, Now.Vy, 0).Take(75).Min(at => Length(at.X - x, at.Y - y)) < 35)
            {
                Do("release");
                _pressed = false;
                // The droid waits while it is in the air and its distance to the place grows by no
                // more than 1 per look. _pressed is false, so the next Press sends a fresh touch.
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
        // Only looks with a player line are traced, so Samples and Pairs never see the others.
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
        // The target is 108 pixels along the velocity, or straight right when speed is 1 or less.
        // Drag is relative, so only the difference from the last target is sent. Velocity (0,
        // -200) gives the target (0, -108).
        float speed = Length(Now.Vx, Now.Vy), tx = speed > 1 ? Now.Vx / speed * 108 : 108, ty = speed > 1 ? Now.Vy / speed * 108 : 0;
        Do(string.Format(CultureInfo.InvariantCulture, "drag {0:0} {1:0}", tx - _dx, ty - _dy));
        // The target is rounded as the drag command was formatted, so _dx and _dy track what was
        // really sent.
        _dx = (float)Math.Round(tx);
        _dy = (float)Math.Round(ty);
    }

    // Where the swing round the point will be one physics step later.
    private (float, float, float, float) Turned(float px, float py)
    {
        // a is the angular velocity (cross product over r²) times the 0.02 s step. Offset (100, 0)
        // with velocity (0, 200) gives 100·200/10000·0.02 = 0.04 rad.
        float ox = Now.X - px, oy = Now.Y - py, a = (ox * Now.Vy - oy * Now.Vx) / (ox * ox + oy * oy) * 0.02f;
        float c = (float)Math.Cos(a), s = (float)Math.Sin(a);
        return (px + ox * c - oy * s, py + ox * s + oy * c, Now.Vx * c - Now.Vy * s, Now.Vx * s + Now.Vy * c);
    }

    // About the catch quality the game gives if the flight from there (the finger lifted) gets well into the point's reach
    // (with late > 0: that near its centre), else 0.
    private static float Quality((float X, float Y, float Vx, float Vy) from, (string Style, float X, float Y, float R, bool Free) point, float late, float push = 154)
    {
        // A flight counts once it comes within reach - 20 (or late - 20). The quality is 0.5·(1 -
        // |cos| between velocity and the way to the centre + d/reach). With R 52, reach is 100 and
        // d is 80: crossing sideways gives 0.9, flying head-on gives 0.4.
        var reach = point.R + 48;
        foreach (var at in Flight(from.X, from.Y, from.Vx, from.Vy, push))
        {
            float dx = point.X - at.X, dy = point.Y - at.Y, d = Length(dx, dy);
            if (d <= (late > 0 ? late : reach) - 20)
            {
                return 0.5f * (1 - Math.Abs(at.Vx * dx + at.Vy * dy) / (Length(at.Vx, at.Vy) * d) + d / reach);
            }
        }
        return 0;
    }

    // The free flight from (x, y) once the finger is lifted, the jump pushing it on by `push` (up to the top speed, 760): its
    // places and velocities 0.02 s apart for 3 s (gravity 840, air drag 0.28).
    private static IEnumerable<(float X, float Y, float Vx, float Vy)> Flight(float x, float y, float vx, float vy, float push)
    {
        var speed = Math.Max(1, Length(vx, vy));
        // The push raises the speed to min(760, speed + push). Speed 500 with push 154 becomes
        // 654, a boost of about 1.31. Max(1, ...) avoids dividing by zero.
        var boost = Math.Min(760, speed + push) / speed;
        vx *= boost;
        vy *= boost;
        for (var t = 0; t < 150; t++)
        {
            // Gravity is applied first, then drag, then the move, so each place uses the new
            // velocity. 150 steps of 0.02 s make 3 s.
            vy -= 840 * 0.02f;
            vx *= 1 - 0.28f * 0.02f;
            vy *= 1 - 0.28f * 0.02f;
            x += vx * 0.02f;
            y += vy * 0.02f;
            yield return (x, y, vx, vy);
        }
    }

    private static float Length(float x, float y) => (float)Math.Sqrt(x * x + y * y);
}
