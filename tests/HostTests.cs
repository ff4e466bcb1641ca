/*
 * Replays the README's example commands in a fresh run, then checks the player line they reach,
 * how a misspelt key is reported and that Escape opens the pause window.
 */
using System.IO;
using System.Linq;
using Xunit;

public class HostTests
{
    [Fact]
    public void TheReadmeExampleReachesALevelAndPlaysIt()
    {
        var readme = File.ReadAllLines(Path.Combine(System.AppContext.BaseDirectory, "../../../../README.md"));
        // The indented block after the line that opens the example, one command a line, with its
        // leading spaces trimmed.
        var example = readme.SkipWhile(line => !line.StartsWith("same result every time. Example"))
            .SkipWhile(line => !line.StartsWith("    ")).TakeWhile(line => line.StartsWith("    ")).Select(line => line.Trim()).ToArray();

        var run = new GameRun();
        var output = run.Do(example);

        Assert.DoesNotContain("Exception", output);
        Assert.Contains("player: OnPoint health 100 score 145 combo 1 level 0 plateau False stars 1", output);
        Assert.StartsWith("unknown key: Escpae", run.Do("key Escpae"));
        Assert.Contains("windows: PauseWindow", run.Do("key Escape", "look"));
    }
}
