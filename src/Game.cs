/*
 * Central singleton that starts the game and drives restart, revive, show and hide. Awake
 * publishes the player prefab as the static Player, sets the time scale, frame rate and zero
 * physics gravity, initializes the UI windows and the world in a fixed order, and calls
 * Restart(false). Restart disables the player and restarts World and Background.
 * World_InitializedStartPoint reactivates and places the player when World raises
 * InitializedStartPoint. The static helpers use Instance and Player, so they depend on Awake
 * having run.
 */
using UnityEngine;
using System;

public class Game : SingletonBehaviour<Game>
{
    /// <summary>
    /// int.MinValue marks a layer not looked up yet. A missing layer gives NameToLayer's -1, which
    /// is cached like any other result.
    /// </summary>
    private static int _playerBodyCollisionLayer = int.MinValue;

    public Player PlayerPrefab;

    #region Event handlers

    public event EventHandler ApplicationPaused;
    public event EventHandler ApplicationResumed;

    public event Action<bool> BeforeRestart;
    public event Action<bool> AfterRestart;

    public event Action BeforeRevive;

    #endregion // Event handlers

    #region Properties

    public static Player Player
    {
        get;
        private set;
    }

    public static bool IsInitialized
    {
        get;
        private set;
    }

    public static int PlayerBodyCollisionLayer
    {
        get
        {
            if (_playerBodyCollisionLayer == int.MinValue)
            {
                _playerBodyCollisionLayer = LayerMask.NameToLayer("PlayerBodyCollision");
            }

            return _playerBodyCollisionLayer;
        }
    }

    #endregion // Properties

    public static void Restart(bool isInGame)
    {
        // Events
        if (Instance.BeforeRestart != null)
        {
            Instance.BeforeRestart(isInGame);
        }

        Player.gameObject.SetActive(false);

        // Act
        World.Instance.Restart();
        Background.Instance.Restart();

        // A full collection in Optimized mode, which lets the runtime decide whether collecting
        // now is worthwhile.
        GC.Collect(GC.MaxGeneration, GCCollectionMode.Optimized);

        // Events
        if (Instance.AfterRestart != null)
        {
            Instance.AfterRestart(isInGame);
        }
    }

    public static bool Revive()
    {
        if (!Player.CanRevive())
        {
            return false;
        }

        // The revive count is checked before World.Revive is asked for a point, and it is spent
        // and saved only after the player has been placed.
        if (Settings.Revives <= 0)
        {
            return false;
        }

        var point = Player.GetRevivePoint();

        Player.gameObject.SetActive(false);
        point = World.Instance.Revive(point);

        if (point == null)
        {
            return false;
        }

        // Events
        if (Instance.BeforeRevive != null)
        {
            Instance.BeforeRevive();
        }

        Player.gameObject.SetActive(true);

        Player.Revive(point);

        // Act
        var pos = point.transform.localPosition;
        // The player lands one body radius left of the point and point.Radius above it: a point at
        // (500, 200) with Radius 100 and BodyRadius 30 gives (470, 300). Start placement also adds
        // BodyRadius to y, giving (470, 330).
        pos.x -= Player.BodyRadius;
        pos.y += point.Radius;
        Player.transform.ReplaceXYLocal(pos);
        // Velocity is zeroed and the body put to sleep, so no motion from before the revive
        // carries over.
        Player.rigidbody.velocity = Vector3.zero;
        Player.rigidbody.Sleep();
        Settings.Revives--;
        Settings.Save();

        GC.Collect(GC.MaxGeneration, GCCollectionMode.Optimized);

        return true;
    }

    public static void Hide(bool playMenuMusic, bool hideUI = true, bool stopGenerator = true)
    {
        World.Instance.gameObject.SetActive(false);
        Background.Instance.gameObject.SetActive(false);

        if (hideUI)
        {
            GameUI.Instance.gameObject.SetActive(false);
        }

        if (stopGenerator)
        {
            World.Instance.StopGenerator();
        }

        if (playMenuMusic)
        {
            // Reached only when playMenuMusic is true, so PlayNext always receives true here.
            MusicManager.Instance.PlayNext(playMenuMusic);
        }
    }

    public static void Show()
    {
        World.Instance.gameObject.SetActive(true);
        Background.Instance.gameObject.SetActive(true);
        GameUI.Instance.gameObject.SetActive(true);
    }

    #region Event handlers

    protected void Awake()
    {
        // Scaled time runs at 0.885 of real time for everything that uses Time.deltaTime.
        Time.timeScale = 0.885f;
        Application.targetFrameRate = 60;

        Analytics.setPlayerPref_disableAnalyticsByUserOptOut(false);

        Player = PlayerPrefab;
        Player.gameObject.SetActive(false);
        // With global gravity zeroed, rigidbodies get no built-in Unity gravity.
        Physics.gravity = Vector3.zero;
        World.Levels = Consts.Levels.List;

        // Subscribed before World's Init and Restart, so an InitializedStartPoint raised during
        // those calls reaches the handler.
        World.Instance.InitializedStartPoint += World_InitializedStartPoint;

        ConfigureCameras();
        UI.Instance.Init();
        GameUI.Instance.Init();
        LevelSelectWindow.Instance.Init();
        LocationSelectWindow.Instance.Init();
        World.Instance.Init();
        Background.Instance.Init();
        PauseWindow.Instance.Init();
        TutorialWindow.Instance.Init();
        LevelResultWindow.Instance.Init();
        AnimatedTutorialWindow.Instance.Init();
        RateUsWindow.Instance.Init();
        StoreWindow.Instance.Init();
        OfferWindow.Instance.Init();
        MessageWindow.Instance.Init();

        AdUtility.Init();

        Restart(false);
        SingletonBehaviour<LicenseWindow>.Instance.gameObject.SetActive(true);

        if (Settings.CanRate)
        {
            Settings.RateReminderStartsLeft--;
            Settings.Save();
        }

        IsInitialized = true;
    }

    private void ConfigureCameras()
    {
        float heigth, width;

        // The longer side is treated as height, so portrait and landscape give the same ratio.
        // 1024x768 gives 1.333 and matches 4:3; 1920x1080 gives 1.778 and keeps the default zoom.
        if (Screen.width > Screen.height)
        {
            heigth = Screen.width;
            width = Screen.height;
        }
        else
        {
            heigth = Screen.height;
            width = Screen.width;
        }

        if (Mathf.Approximately(heigth / width, 4f / 3f))
        {
            UICamera.Zoom = 0.8f;
            WorldCamera.Zoom = 0.82f;
        }
    }

    private void World_InitializedStartPoint(object sender, EventArgs e)
    {
        Player.gameObject.SetActive(true);
        Player.Restart();

        // Act
        var point = World.Instance.GetStartPoint();
        var pos = point.transform.localPosition;
        pos.x -= Player.BodyRadius;
        pos.y += point.Radius + Player.BodyRadius;
        Player.transform.ReplaceXYLocal(pos);
        Player.rigidbody.velocity = Vector3.zero;
        Player.rigidbody.Sleep();
    }

    protected void OnApplicationQuit()
    {
        Settings.Save();
        Analytics.TrackStartEnd(false);
    }

    protected void OnApplicationPause(bool isPause)
    {
        if (isPause)
        {
            Settings.Save();

            // Auto-pauses only while the world is showing, no pause, result or store window is
            // open, and the player is active and not dying.
            if (World.Instance.gameObject.activeSelf &&
                !PauseWindow.Instance.gameObject.activeSelf &&
                !LevelResultWindow.Instance.gameObject.activeSelf &&
                !StoreWindow.Instance.gameObject.activeSelf &&
                Player.gameObject.activeSelf &&
                Player.State != PlayerState.Dying
            )
            {
                GameUI.Instance.OnPauseClick();
            }

            ApplicationPaused.InvokeThreadSafe(this, EventArgs.Empty);
        }
        else
        {
            ApplicationResumed.InvokeThreadSafe(this, EventArgs.Empty);
        }
    }

    protected void OnDestroy()
    {
        AdUtility.Destroy();
    }

    #endregion // Event handlers
}
