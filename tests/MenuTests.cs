/*
 * Checks the path from the license window through the main menu and location select to a level's
 * start, first with fresh settings and then with saved stars, unlocked sets and known tutorials.
 * The ToMainMenu, ToLocations and ToLevels helpers of GameRun bring each run to its starting
 * screen, and looks are compared by line prefix. Star totals drive the shown ship parts, the set
 * locks and the location labels.
 */
using System.Linq;
using Xunit;

/// <summary>Start, menus and choosing a level (fresh settings and saved progress).</summary>
public class MenuTests
{
    /// <summary>
    /// Path prefix shared by the location detail labels in the look output.
    /// </summary>
    private const string Locations = "UI/Windows/LocationSelectWindow/LocationsScroller/Locations/";
    private const string Items = "UI/Windows/LevelSelectWindow/Items/";

    [Fact]
    public void StartShowsTheLicenceWindowThenTheMainMenu()
    {
        var run = new GameRun();
        Assert.Equal("windows: LicenseWindow", run.Look("windows:"));
        run.Do("click LicenseWindow/AcceptButton", "wait 0.3");
        // Input is still blocked 0.3 s after accepting; by 1.5 s the main menu is shown.
        Assert.Contains("input is blocked", run.Do("click MainWindow/Background"));
        run.Do("wait 1.2");
        Assert.Equal("windows: MainWindow", run.Look("windows:"));
        run.Do("click UI/SettingsButton");
        // The settings panel opens over the main menu instead of replacing it.
        Assert.Equal("windows: MainWindow, SettingsWindow", run.Look("windows:"));
    }

    [Fact]
    public void MainMenuGoesToTheLocationSelectAndBackQuits()
    {
        var run = new GameRun().ToMainMenu();
        run.Do("click MainWindow/Background", "wait 1");
        var look = run.Do("look");
        Assert.Contains("windows: LocationSelectWindow", look);
        Assert.Contains("label " + Locations + "Location0/Detail/HeaderLabel: Command Center", look);
        Assert.Contains("label " + Locations + "Location1/Detail/HeaderLabel: Laboratory", look);
        Assert.Contains("label " + Locations + "Location2/Detail/HeaderLabel: Engine Bay", look);
        // With fresh settings no stars are earned; the first location holds 30.
        Assert.Contains("label " + Locations + "Location0/Detail/StarsLabel: 0 / 30", look);
        Assert.Contains("locations: ships ShipHull1,ShipLab1,ShipFactory1 new levels 0,0,0 dots 3 page 0", look);

        run = new GameRun().ToMainMenu();
        // Escape on the main menu ends the session, which analytics logs.
        Assert.Contains("log: Analytics: TrackStartEnd False", run.Do("key Escape"));
    }

    [Fact]
    public void LocationSelectScrollsByDragAndGoesBackOrToTheStore()
    {
        var run = new GameRun().ToLocations();
        // A drag of 400 to the left moves one page on and saves location 1.
        run.Do("press", "drag -400 0", "release", "wait 1");
        Assert.Contains("location 1 ", run.Look("settings:"));
        Assert.EndsWith("page 1", run.Look("locations:"));
        // A drag of 800 back from page 1 stops at page 0, the first location.
        run.Do("press", "drag 800 0", "release", "wait 1");
        Assert.Contains("location 0 ", run.Look("settings:"));
        Assert.EndsWith("page 0", run.Look("locations:"));

        Assert.Contains("log: Analytics: changeScreen StoreWindow", run.Do("click LocationSelectWindow/StoreButton"));
        Assert.Equal("windows: LocationSelectWindow, StoreWindow", run.Look("windows:"));
        run.Do("key Escape", "click LocationSelectWindow/MenuButton", "wait 1");
        Assert.Equal("windows: MainWindow", run.Look("windows:"));
        // Escape from the location select also returns to the main menu.
        run.Do("click MainWindow/Background", "wait 1", "key Escape", "wait 1");
        Assert.Equal("windows: MainWindow", run.Look("windows:"));
    }

    [Fact]
    public void ALocationOpensItsLevelListAndEscapeGoesBack()
    {
        var run = new GameRun().ToLocations();
        run.Do("click Location0/ShipPart", "wait 1");
        var look = run.Do("look");
        Assert.Contains("label UI/Windows/LevelSelectWindow/HeaderLabel: Command Center", look);
        Assert.Contains("label " + Items + "Level 5/IndexLabel: 5", look);
        // The newline ends the line, so level 5 carries no locked or new mark.
        Assert.Contains("level item " + Items + "Level 5: stars 0\n", look);
        Assert.Contains("level item " + Items + "Level 6: stars 0 locked", look);
        // Set 2 needs 6 stars and none are earned, so its levels from 6 on are locked.
        Assert.Contains("label " + Items + "Set 2: 0 / 6", look);
        Assert.Contains("label " + Items + "Set 3: More levels coming soon!", look);
        // Locked items print no index label.
        Assert.DoesNotContain("IndexLabel: 6", look);
        run.Do("key Escape", "wait 1");
        Assert.Equal("windows: LocationSelectWindow", run.Look("windows:"));
    }

    [Fact]
    public void ALevelStartsOnThePlayersStartPoint()
    {
        var run = new GameRun().ToLocations();
        run.Do("click Location0/ShipPart", "wait 1", "click LevelSelectWindow/Items/Level 1", "wait 0.5");
        // Level 1 opens the animated tutorial first, since the basic tutorial has not been
        // watched.
        Assert.Equal("windows: AnimatedTutorialWindow", run.Look("windows:"));
        run.Do("key Escape", "wait 0.2");
        var look = run.Do("look");
        // An empty window list followed by the newline means play has begun with no window open.
        Assert.Contains("windows: \n", look);
        Assert.Contains("player: OnPoint health 100 score 0 combo 0 level 0 plateau False stars 0", look);
        Assert.Contains("label UI/GameUI/ScoreLabel/Label: ^CFFFFFFFF0", look);
        Assert.Contains("label UI/GameUI/TaskContainer/Detail/Label: ^CBBBBBBFFCatch ^CFFFFFFFF5^CBBBBBBFF waypoints", look);
        Assert.Contains("task: CollectPoints 5 done 0", look);
    }

    [Fact]
    public void SavedProgressShowsStarsNewLevelsRepairedShipAndStartsALevelWithoutTutorial()
    {
        // Six levels at three stars give 18 / 30, which shows the hull as ShipHull2; Dash and
        // Combo are already known.
        var run = new GameRun(GameRun.Folder("s LevelStars 0:3,1:3,2:3,3:3,4:3,5:3", "s UnlockedNotPlayedLevelSets 1", "s KnownTutorials Dash,Combo")).ToLocations();
        Assert.Contains("label " + Locations + "Location0/Detail/StarsLabel: 18 / 30", run.Do("look"));
        Assert.Equal("locations: ships ShipHull2,ShipLab1,ShipFactory1 new levels 1,0,0 dots 3 page 0", run.Look("locations:"));
        // The repaired state is stored as soon as it is shown.
        Assert.Contains("s VisibleShipStates 1,0,0", run.Prefs());

        // With the repaired state not visible before this start, the test waits 3 s before
        // clicking the ship part, while the last case below clicks at once.
        run.Do("wait 3", "click Location0/ShipPart", "wait 1");
        var look = run.Do("look");
        Assert.Contains("level item " + Items + "Level 3: stars 3\n", look);
        // Level 7 belongs to the set unlocked but not yet played, so it is marked new, and no
        // level is locked.
        Assert.Contains("level item " + Items + "Level 7: stars 0 new", look);
        Assert.DoesNotContain("locked", look);
        // Item Level 4 is level index 3 and starts with no tutorial window.
        run.Do("click LevelSelectWindow/Items/Level 4", "wait 0.2");
        Assert.Equal("windows: ", run.Look("windows:"));
        Assert.StartsWith("player: OnPoint health 100 score 0 combo 0 level 3", run.Look("player:"));
    }

    [Fact]
    public void SetsAreLockedUntilTheirStarCount()
    {
        // Three and two stars give 5, one short of the 6 that set 2 needs.
        var run = new GameRun(GameRun.Folder("s LevelStars 0:3,1:2")).ToLevels();
        Assert.Contains("label " + Items + "Set 2: 5 / 6", run.Do("look"));
        Assert.Equal("level item " + Items + "Level 6: stars 0 locked", run.Look("level item " + Items + "Level 6:"));

        run = new GameRun(GameRun.Folder("s LevelStars 0:3,1:3")).ToLevels();
        // With 6 stars the requirement label disappears and level 6 opens.
        Assert.DoesNotContain("Set 2:", run.Do("look"));
        Assert.Equal("level item " + Items + "Level 6: stars 0", run.Look("level item " + Items + "Level 6:"));
    }

    [Fact]
    public void StarsAreShownPerLocationAndRepairTheShipByTheTotal()
    {
        // Five levels at three stars plus one at two give 17, one short of the repaired hull; the
        // second location has no levels, so it shows 0 / 0.
        var run = new GameRun(GameRun.Folder("s LevelStars 0:3,1:3,2:3,3:3,4:3,5:2", "s VisibleShipStates 0,0,0", "i LocationIndex 2")).ToLocations();
        var look = run.Do("look");
        Assert.Contains("StarsLabel: 17 / 30", look);
        Assert.Contains("Location1/Detail/StarsLabel: 0 / 0", look);
        Assert.Equal("locations: ships ShipHull1,ShipLab1,ShipFactory1 new levels 0,0,0 dots 3 page 2", run.Look("locations:"));

        // The star at index 9 still counts for the first location: 6×3+3 = 21. The view shows page
        // 0 first and returns to the saved page 2 after 4 s.
        run = new GameRun(GameRun.Folder("s LevelStars 0:3,1:3,2:3,3:3,4:3,5:3,9:3", "i LocationIndex 2")).ToLocations();
        Assert.Contains("Location0/Detail/StarsLabel: 21 / 30", run.Do("look"));
        Assert.Equal("locations: ships ShipHull2,ShipLab1,ShipFactory1 new levels 0,0,0 dots 3 page 0", run.Look("locations:"));
        run.Do("wait 4");
        Assert.EndsWith("page 2", run.Look("locations:"));
        run.Do("click Location2/ShipPart", "wait 1");
        Assert.Equal("label UI/Windows/LevelSelectWindow/HeaderLabel: Engine Bay", run.Look("label UI/Windows/LevelSelectWindow/HeaderLabel:"));

        // With the repair already visible, the ship part opens the level list at once.
        run = new GameRun(GameRun.Folder("s LevelStars 0:3,1:3,2:3,3:3,4:3,5:3", "s VisibleShipStates 1,0,0")).ToLocations();
        Assert.StartsWith("locations: ships ShipHull2,ShipLab1,ShipFactory1", run.Look("locations:"));
        run.Do("click Location0/ShipPart", "wait 1");
        Assert.Equal("windows: LevelSelectWindow", run.Look("windows:"));
    }
}
