/*
 * Drives the store, the full-game offer, the rate-us prompt and message windows through a GameRun
 * built on a prefs folder. The tests click buttons and press keys, then check the window stack,
 * the log lines, and the settings and prefs that were written. By default a billing request
 * answers unpaid; run.Call switches BillingUtility to answer paid or not-supported before the
 * click that needs it. Saving is checked by starting a new GameRun on the same settings folder.
 */
using Xunit;

/// <summary>Store, offer, rate us and messages.</summary>
public class StoreTests
{
    /// <summary>
    /// Prefix of every label printed from the store window; the tests append a child path and its
    /// text.
    /// </summary>
    private const string Store = "label UI/Windows/StoreWindow/";
    private const string Message = "label UI/Windows/MessageWindow/Label: ";

    /// <summary>
    /// The prefs come as one semicolon-separated string, one pref per part.
    /// </summary>
    private static GameRun StoreFromLocations(string prefs = "")
    {
        var run = new GameRun(GameRun.Folder(prefs.Split(';'))).ToLocations();
        run.Do("click LocationSelectWindow/StoreButton");
        return run;
    }

    [Fact]
    public void StoreFromTheLocationSelectShowsPacksPricesAndGoesBack()
    {
        var run = new GameRun().ToLocations();
        Assert.Contains("log: Analytics: changeScreen StoreWindow", run.Do("click LocationSelectWindow/StoreButton"));
        var look = run.Do("look");
        Assert.Contains("windows: LocationSelectWindow, StoreWindow", look);
        // Each revive pack shows its size and its price; the full game has a price of its own.
        Assert.Contains(Store + "RevivesLabel5: 5 revives", look);
        Assert.Contains(Store + "Revives5/Label: 0.99 $", look);
        Assert.Contains(Store + "RevivesMultiplier15: x15", look);
        Assert.Contains(Store + "Revives15/Label: 1.99 $", look);
        Assert.Contains(Store + "RevivesLabel40: 40 revives", look);
        Assert.Contains(Store + "Revives40/Label: 3.99 $", look);
        Assert.Contains(Store + "FullGameDetail/FullGameButton/Label: 1.99 $", look);
        // No original-price label means no sale price is shown.
        Assert.DoesNotContain("OriginalPriceLabel", look); // no sale
        run.Do("click StoreWindow/BackButton");
        Assert.Equal("windows: LocationSelectWindow", run.Look("windows:"));
    }

    [Fact]
    public void UnpaidPurchasesAndRestoreCloseTheWaitScreenAndGrantNothing()
    {
        var run = StoreFromLocations();
        // With the default unpaid answer, all three requests are logged, the store stays open, and
        // revives (3) and bought (False) do not change.
        var output = run.Do("click StoreWindow/Revives5", "click StoreWindow/FullGameDetail/FullGameButton", "click StoreWindow/RestorePurchasesButton");
        Assert.Contains("log: Billing: Purchase aroundthewire.revives5", output);
        Assert.Contains("log: Billing: Purchase aroundthewire.fullgame", output);
        Assert.Contains("log: Billing: RestorePurchases", output);
        Assert.DoesNotContain("blocked", output);
        Assert.Equal("windows: LocationSelectWindow, StoreWindow", run.Look("windows:"));
        Assert.Contains("revives 3 stars 0 bought False ", run.Look("settings:"));
    }

    [Fact]
    public void PaidPackGrantsRevivesAndPaidFullGameIsBoughtAndSaved()
    {
        var run = StoreFromLocations();
        // From here on, the billing answer is paid.
        run.Call("BillingUtility", "AnswerPaidForTests", true);
        run.Do("click StoreWindow/Revives15");
        var look = run.Do("look");
        Assert.Contains("windows: LocationSelectWindow, StoreWindow, MessageWindow", look);
        Assert.Contains(Message + "Congratulations, you've got 15 revives", look);
        // The 15-revive pack adds to the starting 3, giving 18.
        Assert.Contains("revives 18 stars 0 bought False ", look);
        run.Do("click MessageWindow/CloseItem", "click StoreWindow/FullGameDetail/FullGameButton");
        look = run.Do("look");
        Assert.Contains(Message + "Congratulations, you've got No Ads", look);
        Assert.Contains("revives 18 stars 0 bought True ", look);
        // Once the full game is bought, its button is no longer printed.
        Assert.DoesNotContain("FullGameButton", look);

        // a paid restore grants nothing more; both purchases were saved
        run.Do("key Escape", "click StoreWindow/RestorePurchasesButton");
        // A paid restore opens no message window, so only the two windows remain.
        Assert.Equal("windows: LocationSelectWindow, StoreWindow", run.Look("windows:"));
        // A fresh run reading the same folder shows that both the revives and the purchase were
        // saved.
        Assert.Contains("revives 18 stars 0 bought True ", new GameRun(run.SettingsFolder).Look("settings:"));
    }

    [Fact]
    public void OfferOnALockedLevelShowsCountAndPriceBuysAndNotOnceBought()
    {
        var run = new GameRun().ToLevels();
        // Level 6 is locked without the full game, so clicking it opens the offer instead.
        Assert.Contains("log: Analytics: changeScreen OfferWindow", run.Do("click LevelSelectWindow/Items/Level 6"));
        var look = run.Do("look");
        Assert.Contains("windows: LevelSelectWindow, OfferWindow", look);
        Assert.Contains("label UI/Windows/OfferWindow/DetailLabel: Get the full game: all 10 levels", look);
        Assert.Contains("label UI/Windows/OfferWindow/ActualPriceLabel: 1.99 $", look);
        Assert.DoesNotContain("SalePriceLabel", look);

        Assert.Contains("log: Billing: Purchase aroundthewire.fullgame", run.Do("click OfferWindow/BuyButton"));
        // The first buy is unpaid, and the offer stays open.
        Assert.Equal("windows: LevelSelectWindow, OfferWindow", run.Look("windows:"));
        run.Call("BillingUtility", "AnswerPaidForTests", true);
        run.Do("click OfferWindow/BuyButton");
        look = run.Do("look");
        // A paid buy closes the offer and leaves the store's congratulation message on top.
        Assert.Contains("windows: LevelSelectWindow, MessageWindow", look); // the store's congratulation
        Assert.Contains(Message + "Congratulations, you've got No Ads", look);
        Assert.Contains(" bought True ", look);
        // Once the game is bought, level 6 opens no offer.
        run.Do("key Escape", "click LevelSelectWindow/Items/Level 6");
        Assert.Equal("windows: LevelSelectWindow", run.Look("windows:"));
    }

    [Fact]
    public void OfferBackAndEscapeCloseIt()
    {
        var run = new GameRun().ToLevels();
        run.Do("click LevelSelectWindow/Items/Level 6", "click OfferWindow/BackButton");
        Assert.Equal("windows: LevelSelectWindow", run.Look("windows:"));
        run.Do("click LevelSelectWindow/Items/Level 7", "key Escape");
        Assert.Equal("windows: LevelSelectWindow", run.Look("windows:"));
    }

    /// <summary>
    /// In these cases the prompt shows when the counter reaches 0 at start, rating is allowed, and
    /// stars are recorded past the first four levels.
    /// </summary>
    [Theory]
    [InlineData("i RateReminderStartsLeft 1;s LevelStars 4:1", true)]   // the start counts the reminder down to 0
    [InlineData("i RateReminderStartsLeft 1;s LevelStars 5:3", true)]
    [InlineData("i RateReminderStartsLeft 2;s LevelStars 4:1", false)]
    [InlineData("i RateReminderStartsLeft 1;s LevelStars 0:3,1:3,2:3,3:3", false)]
    [InlineData("i RateReminderStartsLeft 0;i CanRate 0;s LevelStars 4:1", false)]
    public void RateUsShowsAfterTheLocationSelectWhenSettingsAllow(string prefs, bool shown)
    {
        var run = new GameRun(GameRun.Folder(prefs.Split(';'))).ToLocations();
        Assert.Equal(shown ? "windows: LocationSelectWindow, RateUsWindow" : "windows: LocationSelectWindow", run.Look("windows:"));
    }

    private static GameRun RateUs()
    {
        // Counter 1 with stars on a later level makes the start show the prompt at once.
        var run = new GameRun(GameRun.Folder("i RateReminderStartsLeft 1", "s LevelStars 4:1")).ToLocations();
        Assert.Equal("windows: LocationSelectWindow, RateUsWindow", run.Look("windows:"));
        return run;
    }

    [Fact]
    public void RateUsYesGivesThreeRevivesAndOpensTheStorePage()
    {
        var run = RateUs();
        // Yes logs the store-page URL, closes the prompt, adds 3 revives to the starting 3, and
        // saves CanRate 0 so the prompt is not shown again.
        Assert.Contains("log: OpenURL: market://details?id=com.example.aroundthewire", run.Do("click RateUsWindow/YesButton"));
        Assert.Equal("windows: LocationSelectWindow", run.Look("windows:"));
        Assert.Contains("revives 6 ", run.Look("settings:"));
        Assert.Contains("i CanRate 0", run.Prefs());
        Assert.Contains("i Revives 6", run.Prefs());
    }

    [Fact]
    public void RateUsSkipStopsAsking()
    {
        var run = RateUs();
        // Skip also saves CanRate 0 but gives no revives.
        run.Do("click RateUsWindow/SkipButton");
        Assert.Equal("windows: LocationSelectWindow", run.Look("windows:"));
        Assert.Contains("i CanRate 0", run.Prefs());
        Assert.Contains("revives 3 ", run.Look("settings:"));
    }

    [Fact]
    public void RateUsLaterAsksAgainThreeStartsLater()
    {
        var run = RateUs();
        run.Do("click RateUsWindow/LaterButton");
        Assert.Equal("windows: LocationSelectWindow", run.Look("windows:"));
        // Later resets the counter to 3.
        Assert.Contains("i RateReminderStartsLeft 3", run.Prefs());
        // Going back to the location select in the same run does not bring the prompt back.
        run.Do("click LocationSelectWindow/MenuButton", "wait 1.5", "click MainWindow/Background", "wait 2");
        Assert.Equal("windows: LocationSelectWindow", run.Look("windows:"));
        // Each start on the folder counts the reminder down by one: 3 to 2 here, 2 to 1 on the
        // next line, and 1 to 0 on the third, which shows it.
        new GameRun(run.SettingsFolder);
        new GameRun(run.SettingsFolder);
        run = new GameRun(run.SettingsFolder).ToLocations();
        Assert.Equal("windows: LocationSelectWindow, RateUsWindow", run.Look("windows:"));
        run.Do("key Escape"); // Back is Later
        Assert.Equal("windows: LocationSelectWindow", run.Look("windows:"));
        // Escape acts as Later and resets the counter to 3 again.
        Assert.Contains("i RateReminderStartsLeft 3", run.Prefs());
    }

    [Fact]
    public void MessageWindowShowsItsTextAndItsCloseItemOrEscapeClosesIt()
    {
        var run = StoreFromLocations();
        // The not-supported answer is set again before each billing click.
        run.Call("BillingUtility", "AnswerNotSupportedForTests");
        run.Do("click StoreWindow/FullGameDetail/FullGameButton");
        // A full-game click while unsupported opens a message window with that text on top of the
        // store.
        Assert.Contains(Message + "Purchases are not available on this device.", run.Do("look"));
        run.Do("click MessageWindow/CloseItem");
        Assert.Equal("windows: LocationSelectWindow, StoreWindow", run.Look("windows:"));
        run.Call("BillingUtility", "AnswerNotSupportedForTests");
        run.Do("click StoreWindow/RestorePurchasesButton");
        Assert.Equal("windows: LocationSelectWindow, StoreWindow, MessageWindow", run.Look("windows:"));
        run.Do("key Escape");
        Assert.Equal("windows: LocationSelectWindow, StoreWindow", run.Look("windows:"));
    }
}
