/*
 * Keeps the player's saved settings and progress in static properties: the static constructor
 * loads them from PlayerPrefs on first use, and Save writes every value back and flushes. Lists
 * are stored as comma-separated strings and per-level values as sorted key:value pairs. StarCount
 * is derived from the per-level stars by RecountStars, and per-location totals are rebuilt lazily
 * from the same data. A successful purchase updates the values and saves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class Settings
{
    #region Defaults

    public const int StartRevives = 3;
    public const int RateReminderStarts = 3;

    #endregion

    #region PlayerPrefs keys

    private const string RevivesKey = "Revives";
    private const string IsGameBoughtKey = "IsGameBought";
    private const string CanRateKey = "CanRate";
    private const string RateReminderStartsLeftKey = "RateReminderStartsLeft";
    private const string IsMusicOnKey = "IsMusicOn";
    private const string IsSfxOnKey = "IsSfxOn";
    private const string IsVibrationOnKey = "IsVibrationOn";
    private const string IsWatchedBasicTutorialKey = "IsWatchedBasicTutorial";
    private const string KnownTutorialsKey = "KnownTutorials";
    private const string LocationIndexKey = "LocationIndex";
    private const string VisibleShipStatesKey = "VisibleShipStates";
    private const string UnlockedNotPlayedLevelSetsKey = "UnlockedNotPlayedLevelSets";
    private const string LevelStarsKey = "LevelStars";
    private const string LevelHighScoresKey = "LevelHighScores";

    #endregion

    /// <summary>
    /// Best star count per level index; besides Load, only CompleteLevel changes it, and only by
    /// raising a value.
    /// </summary>
    private static Dictionary<int, int> _levelStars;
    /// <summary>
    /// Cached per-location totals; null means stale, and the next read rebuilds them.
    /// </summary>
    private static int[] _starCountByLocation;
    private static int[] _visibleShipStates;

    /// <summary>
    /// Load must run before any property is read; the static constructor ensures this on first
    /// access to the class.
    /// </summary>
    static Settings()
    {
        Load();
        BillingUtility.PurchaseCompleted += BillingUtility_PurchaseCompleted;
    }

    #region Properties

    public static int Revives { get; set; }

    public static bool IsGameBought { get; private set; }

    public static bool CanRate { get; set; }
    public static int RateReminderStartsLeft { get; set; }

    public static bool IsMusicOn { get; set; }
    public static bool IsSfxOn { get; set; }
    public static bool IsVibrationOn { get; set; }

    public static bool IsWatchedBasicTutorial { get; set; }
    public static List<TutorialType> KnownTutorials { get; private set; }

    /// <summary>
    /// Dash is unlocked once its tutorial was shown (level 1, GameUI.TutorialLevel, or all tutorials from the settings).
    /// </summary>
    public static bool IsDashUnlocked
    {
        get { return KnownTutorials.Contains(TutorialType.Dash); }
    }

    public static int LocationIndex { get; set; }

    public static Dictionary<int, int> LevelHighScores { get; private set; }

    /// <summary>
    /// Level sets unlocked by stars in which no level was completed yet.
    /// </summary>
    public static List<int> UnlockedNotPlayedLevelSets { get; private set; }

    public static int StarCount { get; private set; }

    public static int[] StarCountByLocation
    {
        get
        {
            // Each level's stars are added to the location of its set: 3 stars on a level of a
            // location-1 set add 3 to index 1.
            if (_starCountByLocation == null)
            {
                _starCountByLocation = new int[Consts.LevelSet.StarCountByLocation.Length];
                foreach (var pair in _levelStars)
                {
                    _starCountByLocation[Consts.LevelSet.GetByLevel(pair.Key).LocationIndex] += pair.Value;
                }
            }
            return _starCountByLocation;
        }
    }

    /// <summary>
    /// Ship repair state already shown per location.
    /// </summary>
    public static int[] VisibleShipStates
    {
        get
        {
            var locationCount = Consts.LevelSet.StarCountByLocation.Length;
            // Saved data may hold fewer entries than there are locations; Array.Resize appends
            // zeros for the missing ones.
            if (_visibleShipStates.Length < locationCount)
            {
                Array.Resize(ref _visibleShipStates, locationCount);
            }
            return _visibleShipStates;
        }
    }

    #endregion

    #region Progress

    /// <summary>
    /// Levels without a saved entry have 0 stars.
    /// </summary>
    public static int GetStars(int levelIndex)
    {
        int stars;
        return _levelStars.TryGetValue(levelIndex, out stars) ? stars : 0;
    }

    public static void CompleteLevel(int levelIndex, int starCount, out bool isNewLevelsUnlocked, out bool isReviveReceived)
    {
        isNewLevelsUnlocked = false;
        isReviveReceived = false;

        // StarCount before this completion, needed to tell which thresholds this call crosses.
        var oldStarCount = StarCount;
        // Only a better result is stored, so replaying a level for fewer stars changes nothing.
        if (starCount > GetStars(levelIndex))
        {
            _levelStars[levelIndex] = starCount;
            RecountStars();
        }

        // Completing any level of a set clears that set's new mark.
        UnlockedNotPlayedLevelSets.Remove(Consts.LevelSet.GetIndexByLevel(levelIndex));

        for (var setIndex = 0; setIndex < Consts.LevelSet.List.Length; setIndex++)
        {
            var unlockStarCount = Consts.LevelSet.List[setIndex].UnlockStarCount;
            // A set is added when this call crosses its threshold and it has at least one existing
            // level: old 10, new 13, threshold 12 adds it. A threshold already passed is not added
            // again, since StarCount does not drop.
            if (oldStarCount < unlockStarCount && unlockStarCount <= StarCount
                && setIndex * Consts.LevelSet.LevelCount < Consts.Levels.List.Length)
            {
                isNewLevelsUnlocked = true;
                UnlockedNotPlayedLevelSets.Add(setIndex);
            }
        }

        // the ReviveBonus object picked up in this level
        if (Game.Player != null && Game.Player.HasReviveBonus)
        {
            Revives++;
            isReviveReceived = true;
        }
    }

    public static int UpdateHighScore(int levelIndex, int score, out bool isNewHighScore)
    {
        int highScore;
        // A missing entry leaves highScore at 0, so only a positive score can set the first
        // record.
        LevelHighScores.TryGetValue(levelIndex, out highScore);

        isNewHighScore = score > highScore;
        if (isNewHighScore)
        {
            highScore = score;
            LevelHighScores[levelIndex] = score;
            // Saved at once, but only when the record changed.
            Save();
        }
        // The returned value is the record after this call, new or old.
        return highScore;
    }

    public static void SetRateLater()
    {
        RateReminderStartsLeft = RateReminderStarts;
    }

    private static void RecountStars()
    {
        StarCount = _levelStars.Values.Sum();
        // Invalidates the per-location cache, which StarCountByLocation rebuilds on its next read.
        _starCountByLocation = null;
    }

    #endregion

    #region Load and save

    private static void Load()
    {
        Revives = PlayerPrefs.GetInt(RevivesKey, StartRevives);
        IsGameBought = PlayerPrefs.GetInt(IsGameBoughtKey, 0) != 0;
        CanRate = PlayerPrefs.GetInt(CanRateKey, 1) != 0;
        RateReminderStartsLeft = PlayerPrefs.GetInt(RateReminderStartsLeftKey, RateReminderStarts);
        IsMusicOn = PlayerPrefs.GetInt(IsMusicOnKey, 1) != 0;
        IsSfxOn = PlayerPrefs.GetInt(IsSfxOnKey, 1) != 0;
        IsVibrationOn = PlayerPrefs.GetInt(IsVibrationOnKey, 1) != 0;
        IsWatchedBasicTutorial = PlayerPrefs.GetInt(IsWatchedBasicTutorialKey, 0) != 0;
        // Tutorials are stored by enum name: string.Join writes them through ToString and
        // Enum.Parse reads them back.
        KnownTutorials = GetList(KnownTutorialsKey)
            .Select(name => (TutorialType)Enum.Parse(typeof(TutorialType), name)).ToList();
        LocationIndex = PlayerPrefs.GetInt(LocationIndexKey, 0);
        _visibleShipStates = GetList(VisibleShipStatesKey).Select(int.Parse).ToArray();
        UnlockedNotPlayedLevelSets = GetList(UnlockedNotPlayedLevelSetsKey).Select(int.Parse).ToList();
        _levelStars = GetDictionary(LevelStarsKey);
        LevelHighScores = GetDictionary(LevelHighScoresKey);
        // StarCount is derived, not stored, so it is rebuilt from the loaded level stars.
        RecountStars();
    }

    public static void Save()
    {
        PlayerPrefs.SetInt(RevivesKey, Revives);
        PlayerPrefs.SetInt(IsGameBoughtKey, IsGameBought ? 1 : 0);
        PlayerPrefs.SetInt(CanRateKey, CanRate ? 1 : 0);
        PlayerPrefs.SetInt(RateReminderStartsLeftKey, RateReminderStartsLeft);
        PlayerPrefs.SetInt(IsMusicOnKey, IsMusicOn ? 1 : 0);
        PlayerPrefs.SetInt(IsSfxOnKey, IsSfxOn ? 1 : 0);
        PlayerPrefs.SetInt(IsVibrationOnKey, IsVibrationOn ? 1 : 0);
        PlayerPrefs.SetInt(IsWatchedBasicTutorialKey, IsWatchedBasicTutorial ? 1 : 0);
        PlayerPrefs.SetString(KnownTutorialsKey, string.Join(",", KnownTutorials));
        PlayerPrefs.SetInt(LocationIndexKey, LocationIndex);
        PlayerPrefs.SetString(VisibleShipStatesKey, string.Join(",", _visibleShipStates));
        PlayerPrefs.SetString(UnlockedNotPlayedLevelSetsKey, string.Join(",", UnlockedNotPlayedLevelSets));
        PlayerPrefs.SetString(LevelStarsKey, JoinPairs(_levelStars));
        PlayerPrefs.SetString(LevelHighScoresKey, JoinPairs(LevelHighScores));
        // PlayerPrefs.Save writes all values set above to storage.
        PlayerPrefs.Save();
    }

    private static string[] GetList(string key)
    {
        // A missing key yields an empty array, since empty entries are removed.
        return PlayerPrefs.GetString(key, string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
    }

    // "level:value,level:value"
    private static Dictionary<int, int> GetDictionary(string key)
    {
        // Each entry is split at ':' into key and value, so "4:3,7:2" gives {4: 3, 7: 2}. A
        // repeated key would make ToDictionary throw; JoinPairs writes each key once.
        return GetList(key)
            .Select(pair => pair.Split(':'))
            .ToDictionary(pair => int.Parse(pair[0]), pair => int.Parse(pair[1]));
    }

    private static string JoinPairs(Dictionary<int, int> dictionary)
    {
        // Entries are sorted by key, so the same data always gives the same string.
        return string.Join(",", dictionary.OrderBy(pair => pair.Key).Select(pair => pair.Key + ":" + pair.Value));
    }

    #endregion

    #region Event handlers

    // RestorePurchasesCompleted tells nothing about what was bought, so only PurchaseCompleted grants.
    private static void BillingUtility_PurchaseCompleted(string sku, bool isSuccess)
    {
        if (!isSuccess)
        {
            return;
        }

        // The full-game product only sets IsGameBought; any other product is matched against the
        // revive packs of the live StoreWindow.
        if (sku == StoreWindow.FullGameSku)
        {
            IsGameBought = true;
        }
        else
        {
            var store = SingletonBehaviour<StoreWindow>.Instance;
            if (store != null)
            {
                // Every pack with this product adds its revives; with no StoreWindow instance,
                // none are added.
                foreach (var pack in store.RevivePacks)
                {
                    if (pack.Sku == sku)
                    {
                        Revives += pack.ReviveCount;
                    }
                }
            }
        }

        // Every successful purchase is saved, even one that matched no product.
        Save();
    }

    #endregion
}
