/*
 * Plays level 0 or other levels to check the pause window, the application pause, restarts, the
 * settings toggles and the tutorial windows. PlayLevel0 starts play from a saved state in which
 * the basic tutorial is already watched, and DieAndRestart makes the player fail and restarts from
 * the failed-level window, which the tutorial tests use to count deaths. Position reads the
 * player's coordinates from the player line so positions before and after a pause can be compared.
 * Settings pass between runs only through SettingsFolder.
 */
using System;
using System.Globalization;
using Xunit;

/// <summary>Pause, settings and tutorials.</summary>
public class OptionsTests
{
    /// <summary>
    /// Look prefix shared by the tutorial window labels.
    /// </summary>
    private const string Tutorial = "label UI/Windows/TutorialWindow/";

    /// <summary>Level 0 (its tutorial already watched), playing.</summary>
    private static GameRun PlayLevel0()
    {
        // The watched flag makes the animated tutorial's Play button available at once, so
        // clicking it starts level 0.
        var run = new GameRun(GameRun.Folder("i IsWatchedBasicTutorial 1")).ToLevels();
        run.Do("click LevelSelectWindow/Items/Level 1", "click AnimatedTutorialWindow/PlayButton", "wait 1");
        return run;
    }

    /// <summary>Falls from the start point and restarts from the failed-level window.</summary>
    private static string DieAndRestart(GameRun run)
    {
        // A 0.1 s press soon after the start drops the player; 8 s later the failed-level window's
        // restart is clicked, and the state is printed one second after that.
        return run.Do("wait 0.5", "press", "wait 0.1", "release", "wait 8", "click LevelResultWindow/RestartButton", "wait 1", "look");
    }

    private static System.Numerics.Vector2 Position(GameRun run)
    {
        // Takes the token after " at " in the player line, such as -30,120, and splits it into x
        // and y.
        var at = run.Look("player:").Split(" at ")[1].Split(' ')[0].Split(',');
        // The invariant culture keeps the decimal point fixed whatever the machine's culture is.
        return new System.Numerics.Vector2(float.Parse(at[0], CultureInfo.InvariantCulture), float.Parse(at[1], CultureInfo.InvariantCulture));
    }

    [Fact]
    public void PauseButtonPausesAndPlayResumesWhereThePlayerWas()
    {
        var run = PlayLevel0();
        var player = Position(run);
        run.Do("click GameUI/InPauseHidden/PauseButton", "wait 2");
        var look = run.Do("look");
        Assert.Contains("windows: PauseWindow", look);
        Assert.Contains("label UI/Windows/PauseWindow/HeaderLabel: Pause", look);
        Assert.Contains("label UI/Windows/PauseWindow/TaskLabel: ^CBBBBBBFFCatch ^CFFFFFFFF5^CBBBBBBFF waypoints", look);
        // In the pause the music drops to 0.40, game sounds are muted and no player line is
        // printed.
        Assert.Contains("sound: music volume 0.40 mute False ui mute False game mute True", look);
        Assert.DoesNotContain("player:", look);
        // The pause button is hidden with the HUD: a second click reaches nothing.
        run.Do("click GameUI/InPauseHidden/PauseButton", "click PauseWindow/PlayButton");
        Assert.Equal("windows: ", run.Look("windows:"));
        Assert.InRange((Position(run) - player).Length(), 0, 10); // the click's frame may step the physics once
        run.Do("wait 1");
        // A second after resuming, the music is back at full volume and game sounds are on.
        Assert.Equal("sound: music volume 1.00 mute False ui mute False game mute False", run.Look("sound:"));
    }

    [Fact]
    public void EscapePausesThePlayAndTheApplicationPauseNotTheMenus()
    {
        var run = PlayLevel0();
        var player = run.Look("player:");
        run.Do("key Escape");
        Assert.Equal("windows: PauseWindow", run.Look("windows:"));
        run.Do("wait 2", "key Escape");
        // Two seconds in the pause left the player line exactly as it was.
        Assert.Equal(player, run.Look("player:"));

        // the application's pause opens no pause window in the menus (while playing it does: LifeTests)
        run = new GameRun().ToLocations();
        run.Do("pause", "resume");
        Assert.Equal("windows: LocationSelectWindow", run.Look("windows:"));
    }

    [Fact]
    public void RestartStartsTheLevelAgain()
    {
        var run = PlayLevel0();
        // After a second of play the player has left the start point.
        Assert.DoesNotContain(" at -30,120 ", run.Look("player:"));
        run.Do("click GameUI/InPauseHidden/PauseButton", "click PauseWindow/RestartButton");
        Assert.Equal("windows: ", run.Look("windows:"));
        // Restart puts the player back at -30,120, in the air, with all counters reset.
        Assert.Contains("InAir health 100 score 0 combo 0 level 0 plateau False stars 0 at -30,120 ", run.Look("player:"));
    }

    [Fact]
    public void LevelsGoesToTheLevelListThroughTheScreenFlash()
    {
        var run = PlayLevel0();
        run.Do("click GameUI/InPauseHidden/PauseButton", "click PauseWindow/LevelsButton");
        // The pause window stays during the flash; the level list replaces it after a second.
        Assert.Equal("windows: PauseWindow", run.Look("windows:"));
        run.Do("wait 1");
        Assert.Equal("windows: LevelSelectWindow", run.Look("windows:"));
    }

    [Fact]
    public void SettingsButtonOpensAndClosesThePanel()
    {
        var run = PlayLevel0();
        run.Do("click GameUI/InPauseHidden/PauseButton", "click UI/SettingsButton", "wait 0.5");
        Assert.Equal("windows: PauseWindow, SettingsWindow", run.Look("windows:"));
        // All three toggles are on by default.
        Assert.Equal("toggles: MusicOn SfxOn VibrationOn", run.Look("toggles:"));
        run.Do("click UI/SettingsButton", "wait 0.5");
        Assert.Equal("windows: PauseWindow", run.Look("windows:"));
    }

    [Fact]
    public void TogglesChangeTheirSpritesTakeEffectAndAreSavedAndReadBack()
    {
        var run = new GameRun();
        run.Do("click LicenseWindow/AcceptButton", "wait 1.5", "click UI/SettingsButton", "wait 0.5");
        run.Do("click SettingsWindow/MusicControl", "click SettingsWindow/SfxControl", "click SettingsWindow/VibrationControl");
        var look = run.Do("look");
        Assert.Contains("toggles: MusicOff SfxOff VibrationOff", look);
        // Within the session, turning music off mutes it but keeps the volume at 1.00.
        Assert.Contains("sound: music volume 1.00 mute True ui mute True game mute True", look);
        Assert.Contains("music False sfx False vibration False", look);

        run = new GameRun(run.SettingsFolder);
        look = run.Do("look");
        // Read back at the next start, the saved setting gives volume 0.00 as well as mute.
        Assert.Contains("sound: music volume 0.00 mute True ui mute True game mute True", look);
        Assert.Contains("music False sfx False vibration False", look);
        run.Do("click LicenseWindow/AcceptButton", "wait 1.5", "click UI/SettingsButton", "wait 0.5", "click SettingsWindow/SfxControl");
        Assert.Equal("toggles: MusicOff SfxOn VibrationOff", run.Look("toggles:"));
        // Turning sfx on unmutes the UI and game sounds only; music stays muted.
        Assert.Equal("sound: music volume 1.00 mute True ui mute False game mute False", run.Look("sound:"));
    }

    [Fact]
    public void TutorialButtonShowsEveryTutorialAndReturnsToTheMainMenu()
    {
        var run = new GameRun();
        run.Do("click LicenseWindow/AcceptButton", "wait 1.5", "click UI/SettingsButton", "wait 0.5", "click SettingsWindow/TutorialButton");
        var look = run.Do("look");
        Assert.Contains("windows: TutorialWindow", look);
        Assert.Contains(Tutorial + "DetailLabel: Touch and hold to catch the nearest waypoint", look);
        Assert.Contains("tutorials Basic ", look);
        // Seven clicks on Next go from page 1 to page 8, the last, whose button reads Play.
        for (var page = 2; page <= 8; page++)
        {
            run.Do("click TutorialWindow/NextButton");
        }
        look = run.Do("look");
        Assert.Contains(Tutorial + "NextButton/Label: Play", look);
        Assert.Contains(Tutorial + "DetailLabel: Monsters hurt you. Collect health bonuses and catch warm points to heal.", look);
        // Each tutorial is recorded as known once its page has been shown.
        Assert.Contains("tutorials Basic,Dash,Combo,Task,Health ", look);
        run.Do("click TutorialWindow/NextButton");
        Assert.Equal("windows: MainWindow", run.Look("windows:"));
    }

    [Fact]
    public void TutorialButtonFromThePauseReturnsToThePause()
    {
        var run = PlayLevel0();
        run.Do("click GameUI/InPauseHidden/PauseButton", "click UI/SettingsButton", "wait 0.5", "click SettingsWindow/TutorialButton");
        Assert.Equal("windows: TutorialWindow", run.Look("windows:"));
        run.Do("click TutorialWindow/SkipButton");
        Assert.Equal("windows: PauseWindow", run.Look("windows:"));
    }

    [Fact]
    public void Level1ShowsTheDashTutorialAndMarksItKnown()
    {
        var run = new GameRun().ToLevels();
        // Item Level 2 is level index 1, which brings the Dash tutorial with Play on its only
        // page.
        run.Do("click LevelSelectWindow/Items/Level 2");
        var look = run.Do("look");
        Assert.Contains("windows: TutorialWindow", look);
        Assert.Contains(Tutorial + "DetailLabel: Swipe in the air to dash.", look);
        Assert.Contains(Tutorial + "NextButton/Label: Play", look);
        Assert.Contains("tutorials Dash ", look);
        run.Do("click TutorialWindow/NextButton");
        Assert.Equal("windows: ", run.Look("windows:"));
        Assert.Contains("level 1 ", run.Look("player:"));
    }

    [Fact]
    public void TutorialsShowAgainAfterTwoDeathsAndEarlierUnknownOnesFirst()
    {
        var run = new GameRun().ToLevels();
        run.Do("click LevelSelectWindow/Items/Level 2", "click TutorialWindow/NextButton");
        // The first death does not bring the tutorial back; carriage returns are removed so the
        // newline check holds.
        Assert.Contains("windows: \n", DieAndRestart(run).Replace("\r", ""));
        run.Do("click GameUI/InPauseHidden/PauseButton", "click PauseWindow/RestartButton");
        Assert.Equal("windows: ", run.Look("windows:"));
        // After a restart from the pause, the next death's restart shows the Dash tutorial again.
        var look = DieAndRestart(run);
        Assert.Contains("windows: TutorialWindow", look);
        Assert.Contains(Tutorial + "DetailLabel: Swipe in the air to dash.", look);

        // level 5 (index 5), with 6 stars and Dash and Combo known: the unknown Task first, then its own Health
        run = new GameRun(GameRun.Folder("s LevelStars 0:3,1:3", "s KnownTutorials Dash,Combo")).ToLevels();
        run.Do("click LevelSelectWindow/Items/Level 6");
        Assert.Contains(Tutorial + "DetailLabel: Every level has a task.", run.Do("look"));
        // Two clicks on Next lead from the first Task text to the Health text.
        run.Do("click TutorialWindow/NextButton", "click TutorialWindow/NextButton");
        look = run.Do("look");
        Assert.Contains(Tutorial + "DetailLabel: Monsters hurt you.", look);
        Assert.Contains("tutorials Dash,Combo,Task,Health ", look);
        run.Do("click TutorialWindow/NextButton");
        // The last Next starts level index 5.
        Assert.Contains("level 5 ", run.Look("player:"));
    }

    [Fact]
    public void AnimatedTutorialShowsPlayAfter12SecondsOrAtOnceWhenWatched()
    {
        var run = new GameRun().ToLevels();
        // 13 s after the click the Play button is still absent; 0.7 s later it is shown.
        run.Do("click LevelSelectWindow/Items/Level 1", "wait 13");
        Assert.Equal("windows: AnimatedTutorialWindow", run.Look("windows:"));
        Assert.DoesNotContain("PlayButton", run.Do("look"));
        run.Do("wait 0.7");
        Assert.Contains("label UI/Windows/AnimatedTutorialWindow/PlayButton/Label: Play", run.Do("look"));
        run.Do("click AnimatedTutorialWindow/PlayButton");
        Assert.Equal("windows: ", run.Look("windows:"));

        // watched (saved): shown again after two restarts, its Play button at once
        run = new GameRun(run.SettingsFolder);
        run.ToLevels().Do("click LevelSelectWindow/Items/Level 1");
        Assert.Contains("PlayButton/Label: Play", run.Do("look"));
        // The first restart from the pause shows no tutorial; the second shows it again with Play
        // ready.
        run.Do("click AnimatedTutorialWindow/PlayButton", "click GameUI/InPauseHidden/PauseButton", "click PauseWindow/RestartButton");
        Assert.Equal("windows: ", run.Look("windows:"));
        run.Do("click GameUI/InPauseHidden/PauseButton", "click PauseWindow/RestartButton");
        Assert.Contains("PlayButton/Label: Play", run.Do("look"));
    }
}
