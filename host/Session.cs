/*
 * Runs one game session for a text driver. The constructor points saved settings at a folder,
 * fixes the screen at 1280x720, routes log output into a buffer, seeds the loop, builds and starts
 * the scene and runs one frame. Execute hands each line to Run and returns everything buffered
 * since the last call, both command replies and log lines. Input commands feed simulated clicks,
 * keys or pointer moves and step loop frames. _touch carries the pointer position from one command
 * to the next, and Look prints a text snapshot of the visible state.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;

/// <summary>
/// One run of the game: builds the scene, starts it and carries out typed commands, one a line.
/// </summary>
public class Session
{
    /// <summary>
    /// Shared by the log listener and the commands. Execute empties it on each call.
    /// </summary>
    private readonly StringBuilder _output = new StringBuilder();
    /// <summary>
    /// Starts at the centre of the 1280x720 screen.
    /// </summary>
    private Vector3 _touch = new Vector3(640, 360, 0);

    public Session(string settingsFolder, int seed = 0)
    {
        // The folder and listener are set before Build, so settings reads and any log lines during
        // building are already handled.
        PlayerPrefs.Folder = settingsFolder;
        Screen.SetResolution(1280, 720, true);
        // Plain logs get a "log: " prefix and other types their type name. Only exceptions add the
        // stack trace.
        Debug.Listener = (condition, stackTrace, type) => _output.AppendLine(type == LogType.Log ? "log: " + condition
            : type + ": " + condition + (type == LogType.Exception ? " " + stackTrace : ""));
        Loop.Reset(seed);
        Scene.Build();
        Loop.StartScene();
        Loop.Frame();
    }

    public bool IsQuit
    {
        get { return Loop.IsQuit; }
    }

    /// <summary>Carries out one command line; returns what it printed and the log lines written meanwhile.</summary>
    public string Execute(string line)
    {
        // Splits on spaces and drops empty entries, so "  wait   2 " gives "wait" and "2". A blank
        // line runs nothing but still returns buffered logs.
        var words = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length > 0)
        {
            try
            {
                Run(words[0], words.Skip(1).ToArray());
            }
            catch (FormatException)
            {
                _output.AppendLine("bad number in: " + line);
            }
            catch (IndexOutOfRangeException)
            {
                _output.AppendLine("missing argument in: " + line);
            }
        }
        var text = _output.ToString();
        _output.Clear();
        return text;
    }

    private void Run(string command, string[] args)
    {
        switch (command)
        {
            case "click":
                // The arguments are joined back with spaces, so object names containing spaces can
                // be given.
                var target = GameObject.Find(string.Join(" ", args));
                var item = target == null ? null : target.GetComponent<tk2dUIItem>();
                if (item == null)
                {
                    _output.AppendLine("nothing to click at " + string.Join(" ", args));
                    return;
                }
                var ui = SingletonBehaviour<UI>.Instance;
                // The blocker blocks every target except itself. The wait screen blocks all
                // targets.
                if ((ui.InputBlocker.activeInHierarchy && target != ui.InputBlocker) || ui.WaitScreen.activeInHierarchy)
                {
                    _output.AppendLine("input is blocked (full-screen blocker or wait screen shown)");
                    return;
                }
                item.SimulateClick();
                Loop.Frame();
                break;
            case "key":
                // Every name is checked first, case-insensitively, so no key goes down if any name
                // in "LeftShift+A" is unknown.
                if (args[0].Split('+').Any(name => !Enum.TryParse<KeyCode>(name, true, out _)))
                {
                    _output.AppendLine("unknown key: " + args[0]);
                    return;
                }
                var keys = args[0].Split('+').Select(name => (KeyCode)Enum.Parse(typeof(KeyCode), name, true)).ToArray();
                Array.ForEach(keys, key => Input.SimulateKey(key, true));
                Loop.Frame();
                // The keys are held for exactly one frame. The release is applied without stepping
                // another frame.
                Array.ForEach(keys, key => Input.SimulateKey(key, false));
                break;
            case "press":
                // With exactly two arguments the press moves there. Any other count presses at the
                // last pointer position.
                Touch(args.Length == 2 ? new Vector3(Number(args[0]), Number(args[1]), 0) : _touch, true, 1);
                break;
            case "release":
                Touch(_touch, false, 1);
                break;
            case "drag":
                // Moves the pointer over 6 frames without pressing or releasing.
                Move(Number(args[0]), Number(args[1]), 6);
                break;
            case "swipe":
                // Press, 3-step move and release, each one frame: 5 frames in all.
                Touch(_touch, true, 1);
                Move(Number(args[0]), Number(args[1]), 3);
                Touch(_touch, false, 1);
                break;
            case "wait":
                Loop.Run(Number(args[0]));
                break;
            case "pause":
            case "resume":
                // Both commands share Loop.Pause, with true only for "pause", and then step a
                // frame.
                Loop.Pause(command == "pause");
                Loop.Frame();
                break;
            case "look":
                Look();
                break;
            case "quit":
                Loop.Quit();
                break;
            default:
                _output.AppendLine("unknown command: " + command + " (click, key, press, release, drag, swipe, wait, look, pause, resume, quit)");
                break;
        }
    }

    private static float Number(string text)
    {
        // Invariant culture, so "1.5" is always read the same way. "1,5" throws and is reported as
        // a bad number.
        return float.Parse(text, CultureInfo.InvariantCulture);
    }

    private void Touch(Vector3 position, bool held, int frames)
    {
        // Updated first, so later moves and releases continue from here.
        _touch = position;
        Input.SimulateMouse(position, held);
        for (var i = 0; i < frames; i++)
        {
            Loop.Frame();
        }
    }

    private void Move(float dx, float dy, int frames)
    {
        // Each step is an offset from the starting point, not from the last step. With dx 60 over
        // 6 frames the pointer moves 10 per frame and ends exactly 60 away.
        var start = _touch;
        for (var i = 1; i <= frames; i++)
        {
            Touch(start + new Vector3(dx, dy, 0) * i / frames, true, 1);
        }
    }

    private void Look()
    {
        // FindObjectsOfTypeAll also returns inactive objects, hence the activeInHierarchy filters
        // here and below. Windows are matched by a type name ending in "Window".
        var windows = Resources.FindObjectsOfTypeAll(typeof(MonoBehaviour))
            .Where(c => c.GetType().Name.EndsWith("Window") && ((Component)c).gameObject.activeInHierarchy)
            .Select(c => c.GetType().Name);
        _output.AppendLine("windows: " + string.Join(", ", windows));
        foreach (tk2dTextMesh label in Resources.FindObjectsOfTypeAll(typeof(tk2dTextMesh)))
        {
            if (label.gameObject.activeInHierarchy && !string.IsNullOrEmpty(label.text))
            {
                _output.AppendLine("label " + Path(label.transform) + ": " + label.text.Replace("\n", " | "));
            }
        }
        foreach (LevelItem item in Resources.FindObjectsOfTypeAll(typeof(LevelItem)))
        {
            if (item.gameObject.activeInHierarchy)
            {
                _output.AppendLine(string.Format("level item {0}: stars {1}{2}{3}", Path(item.transform), item.Stars.Count(star => star.gameObject.activeSelf),
                    item.LockIcon.activeSelf ? " locked" : "", item.NewIcon.activeSelf ? " new" : ""));
            }
        }
        var locations = SingletonBehaviour<LocationSelectWindow>.Instance;
        if (locations.gameObject.activeInHierarchy)
        {
            // The page is the index of the active dot whose x scale is 1, or -1 when no dot has
            // that scale.
            var dots = locations.Dots.transform.Cast<Transform>().Where(dot => dot.gameObject.activeSelf).Select(dot => dot.GetComponent<tk2dSprite>()).ToList();
            _output.AppendLine(string.Format("locations: ships {0} new levels {1} dots {2} page {3}",
                string.Join(",", locations.ShipPartSprites.Select(ship => ship.CurrentSprite.name)),
                string.Join(",", locations.LocationDetails.Select(detail => detail.NewLevelsIcon.gameObject.activeSelf ? 1 : 0)),
                dots.Count, dots.FindIndex(dot => dot.scale.x == 1)));
        }
        if (GUILayout.Labels.Count > 0)
        {
            _output.AppendLine("gui: " + string.Join(" | ", GUILayout.Labels).TrimEnd().Replace(Environment.NewLine, " | "));
        }
        // The player, world, effects, task and object lines are printed only while the player
        // object is active.
        var player = Game.Player;
        if (player != null && player.gameObject.activeInHierarchy)
        {
            _output.AppendLine(string.Format(CultureInfo.InvariantCulture,
                "player: {0} health {1:0} score {2} combo {3} level {4} plateau {5} stars {6} at {7:0},{8:0} velocity {9:0},{10:0}{11}",
                player.State, player.Health, player.Score, player.Combo, player.LevelIndex, player.IsLevelPlateau, player.StarCount,
                player.transform.position.x, player.transform.position.y, player.rigidbody.velocity.x, player.rigidbody.velocity.y,
                player.Point == null ? "" : string.Format(CultureInfo.InvariantCulture, " on {0} {1:0},{2:0}", player.Point.Style,
                    player.Point.transform.position.x, player.Point.transform.position.y)));
            var world = SingletonBehaviour<World>.Instance;
            var camera = world.Camera.position;
            // Lines counts distinct non-null lines. DefaultIfEmpty makes the x range read 0 to 0
            // when no point is active.
            var points = World.Points.Where(p => p.gameObject.activeInHierarchy).ToList();
            _output.AppendLine(string.Format(CultureInfo.InvariantCulture, "world: camera {0:0},{1:0} bottom {2} points {3} on {4} lines from x {5:0} to {6:0} cords {7}",
                camera.x, camera.y, WorldCamera.Instance.FixedCameraY, points.Count, points.Select(p => p.Line).Where(l => l != null).Distinct().Count(),
                points.Select(p => p.transform.position.x).DefaultIfEmpty().Min(), points.Select(p => p.transform.position.x).DefaultIfEmpty().Max(), world.CordContainer.Cast<Transform>().Count(c => c.gameObject.activeSelf)));
            // Lists non-empty points whose x lies within one radius of the camera's visible width.
            // Points that cannot be caught are marked "off".
            _output.AppendLine("points: " + string.Join(", ", points.Where(p => p.Style != WaypointStyle.Empty
                && p.transform.position.x > camera.x - p.Radius && p.transform.position.x < camera.x + WorldCamera.Width + p.Radius)
                .Select(p => string.Format(CultureInfo.InvariantCulture, "{0} {1:0},{2:0} r{3}{4}", p.Style, p.transform.position.x, p.transform.position.y, p.Radius, p.IsCatchable ? "" : " off"))));
            var low = SingletonBehaviour<LowHpIndicator>.Instance;
            _output.AppendLine("effects: " + string.Join(", ", new[]
            {
                player.Hand.gameObject.activeSelf ? "hand" : null, player.Lightning.gameObject.activeInHierarchy ? "lightning" : null,
                player.TalkBaloon.gameObject.activeInHierarchy ? "talk " + player.TalkBaloon.Sprite.CurrentSprite.name : null,
                low.gameObject.activeInHierarchy ? string.Format(CultureInfo.InvariantCulture, "low hp {0:0.00}", low.GetComponentInChildren<tk2dSprite>().color.a) : null,
                SingletonBehaviour<DashUI>.Instance.gameObject.activeInHierarchy ? "dash" : null,
            }.Where(e => e != null)));
            if (player.Task != null)
            {
                _output.AppendLine(string.Format("task: {0} {1} done {2}", player.Task.Type, player.Task.Count, player.TaskCompleteCount));
            }
            var status = SingletonBehaviour<TaskStatus>.Instance;
            if (status.gameObject.activeInHierarchy)
            {
                _output.AppendLine("task status: " + string.Join(",", status.GetComponentsInChildren<tk2dSprite>().Select(s => s.CurrentSprite.name)));
            }
            // Only active objects with an enabled collider within 1500 units of the player's x are
            // listed.
            var objects = Resources.FindObjectsOfTypeAll(typeof(WorldObject)).Cast<WorldObject>()
                .Where(o => o.gameObject.activeInHierarchy && o.collider != null && o.collider.enabled && Math.Abs(o.transform.position.x - player.transform.position.x) < 1500)
                .Select(o => string.Format(CultureInfo.InvariantCulture, "{0} {1:0},{2:0}", o.Type, o.transform.position.x, o.transform.position.y));
            _output.AppendLine("objects: " + string.Join(" ", objects));
        }
        var toggles = SingletonBehaviour<SettingsWindow>.Instance;
        if (toggles.gameObject.activeInHierarchy)
        {
            _output.AppendLine(string.Format("toggles: {0} {1} {2}", toggles.MusicControlSprite.CurrentSprite.name,
                toggles.SfxControlSprite.CurrentSprite.name, toggles.VibrationControlSprite.CurrentSprite.name));
        }
        // Sound and settings lines are printed on every look, whatever window is shown.
        var music = SingletonBehaviour<MusicManager>.Instance.Source;
        var sound = SingletonBehaviour<SoundManager>.Instance;
        _output.AppendLine(string.Format(CultureInfo.InvariantCulture, "sound: music volume {0:0.00} mute {1} ui mute {2} game mute {3}",
            music.volume, music.mute, sound.UiSource.mute, sound.GameSource.mute));
        _output.AppendLine(string.Format(
            "settings: revives {0} stars {1} bought {2} music {3} sfx {4} vibration {5} location {6} tutorials {7} levels {8}",
            Settings.Revives, Settings.StarCount, Settings.IsGameBought, Settings.IsMusicOn, Settings.IsSfxOn, Settings.IsVibrationOn,
            Settings.LocationIndex, string.Join(",", Settings.KnownTutorials),
            string.Join(",", Enumerable.Range(0, Consts.Levels.List.Length).Select(level => Settings.GetStars(level)))));
    }

    /// <summary>
    /// Builds the full name path from the root down, for example "UI/Windows/MainWindow".
    /// </summary>
    private static string Path(Transform transform)
    {
        return transform.parent == null ? transform.name : Path(transform.parent) + "/" + transform.name;
    }
}
