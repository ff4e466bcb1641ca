using System;
using System.IO;

/// <summary>
/// The start: builds the scene Unity would load and runs it with commands typed on standard input.
/// Options: --settings DIR (where the saved settings go; default ~/.aroundthewire), --seed N.
/// </summary>
public static class Program
{
    public static void Main(string[] args)
    {
        var settings = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".aroundthewire");
        var seed = 0;
        for (var i = 0; i + 1 < args.Length; i += 2)
        {
            if (args[i] == "--settings")
            {
                settings = args[i + 1];
            }
            else if (args[i] == "--seed")
            {
                seed = int.Parse(args[i + 1]);
            }
        }

        var session = new Session(settings, seed);
        System.Console.Write(session.Execute("look"));
        string line;
        while (!session.IsQuit && (line = System.Console.ReadLine()) != null)
        {
            System.Console.Write(session.Execute(line));
        }
    }
}
