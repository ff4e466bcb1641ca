using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;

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
    public GameRun(string settingsFolder = null, string systemLanguage = null)
    {
        SettingsFolder = settingsFolder ?? Path.Combine(Path.GetTempPath(), "atw-tests", Guid.NewGuid().ToString("N"));
        _context = new Context();
        var host = _context.LoadFromAssemblyPath(Path.Combine(AppContext.BaseDirectory, "Host.dll"));
        if (systemLanguage != null)
        {
            var language = _context.LoadFromAssemblyName(new AssemblyName("UnityEngine")).GetType("UnityEngine.Application").GetProperty("systemLanguage");
            language.SetValue(null, Enum.Parse(language.PropertyType, systemLanguage));
        }
        var session = host.GetType("Session");
        _execute = session.GetMethod("Execute");
        _session = Activator.CreateInstance(session, SettingsFolder, 0);
    }

    public string SettingsFolder { get; private set; }

    /// <summary>A new settings folder holding these saved PlayerPrefs lines ("type key value").</summary>
    public static string Folder(params string[] prefs)
    {
        var folder = Path.Combine(Path.GetTempPath(), "atw-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        File.WriteAllLines(Path.Combine(folder, "PlayerPrefs.txt"), prefs.Select(line => line.Replace(' ', '\t')));
        return folder;
    }

    /// <summary>The saved PlayerPrefs lines ("type key value").</summary>
    public string Prefs()
    {
        return File.ReadAllText(Path.Combine(SettingsFolder, "PlayerPrefs.txt")).Replace('\t', ' ');
    }

    public GameRun ToMainMenu()
    {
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
        return string.Concat(commands.Select(command => (string)_execute.Invoke(_session, new object[] { command })));
    }

    /// <summary>The line of `look` that starts with the prefix (e.g. "player:"), or null.</summary>
    public string Look(string prefix)
    {
        return Do("look").Split('\n').Select(line => line.TrimEnd('\r')).FirstOrDefault(line => line.StartsWith(prefix));
    }

    /// <summary>Calls a static method of the game in this run (a test's own call, e.g. the billing stand-in's test hook).</summary>
    public object Call(string type, string method, params object[] args)
    {
        return _context.Assemblies.Select(a => a.GetType(type)).First(t => t != null).GetMethod(method).Invoke(null, args);
    }

    private sealed class Context : AssemblyLoadContext
    {
        protected override Assembly Load(AssemblyName name)
        {
            var path = Path.Combine(AppContext.BaseDirectory, name.Name + ".dll");
            return new[] { "Host", "Game", "UnityEngine" }.Contains(name.Name) ? LoadFromAssemblyPath(path) : null;
        }
    }
}
