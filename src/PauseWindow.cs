/*
 * Shows the pause screen over the game. Show mutes game sounds, fades music to pause, hides
 * in-game UI, and fills in the task text and tiled background. Hide reverses this and either
 * resumes the game or leaves it hidden. Init sizes the background and runs Show then Hide(false)
 * once, so the window starts hidden. The levels button leaves through a screen flash to
 * LevelSelectWindow, and restart calls Game.Restart and then resumes.
 */
using System;
using UnityEngine;

public class PauseWindow : WindowSingletonBehaviour<PauseWindow>
{
    public tk2dTextMesh HeaderLabel;
    public tk2dTextMesh TaskLabel;
    public tk2dSprite Background;
    public tk2dUIUpDownButton LevelsButton;
    public tk2dUIUpDownButton RestartButton;
    public tk2dUIUpDownButton PlayButton;

    bool isInitialized;
    bool wasMusicFadeOut;

    public void Init()
    {
        if (isInitialized)
        {
            return;
        }

        HeaderLabel.SetText(Locale.Pause.Header);

        LevelsButton.uiItem.OnClick += LevelsButton_OnClick;
        RestartButton.uiItem.OnClick += RestartButton_OnClick;
        PlayButton.uiItem.OnClick += PlayButton_OnClick;

        Vector2Int backgroundPrefabSize = global::Background.Instance.TilePrefabs[0].Size;
        // Cover scaling with centring; for example, a 512 × 512 tile on 1280 × 720 gets scale 2.5
        // and offset (0, -280).
        float backgroundScale = Mathf.Max((float)UICamera.Width / backgroundPrefabSize.x, (float)UICamera.Height / backgroundPrefabSize.y);
        Background.scale = new Vector3(backgroundScale, backgroundScale, 1);
        Background.transform.ReplaceXYLocal((int)((UICamera.Width - backgroundPrefabSize.x * backgroundScale) * 0.5f), (int)((UICamera.Height - backgroundPrefabSize.y * backgroundScale) * 0.5f));

        Show();
        Hide(false);

        isInitialized = true;
    }

    void Start()
    {
        Init();
    }

    #region WindowSingletonBehaviour implementation

    public override void OnBackClick()
    {
        SoundManager.Instance.PlayClick();
        Hide(true);
    }

    #endregion

    public void Show()
    {
        // Records whether music was already fading before the pause, so resuming does not fade it
        // back in.
        wasMusicFadeOut = MusicManager.Instance.IsFadeOut;
        MusicManager.Instance.FadeOutToPause();
        gameObject.SetActive(true);
        Game.Hide(false, false, false);

        GameUI.Instance.InPauseHidden.SetActive(false);

        SettingsWindow.Instance.Hide(true);
        UI.Instance.SettingsButton.gameObject.SetActive(true);

        TaskContainer.Instance.Detail.Hide(true);

        if (Game.Player.Task == null)
        {
            TaskDetail.UpdateTaskLabelText(TaskLabel, Locale.Pause.NoTask);
        }
        else
        {
            TaskDetail.UpdateTaskLabelText(TaskLabel, Locale.Task.Get(Game.Player.Task));
        }

        var background = global::Background.Instance;

        // A negative TileIndex falls back to the first tile prefab.
        int backgroundIndex = (background.TileIndex < 0 ? 0 : background.TileIndex);

        tk2dSpriteCollectionData collection = background.TilePrefabs[backgroundIndex].Sprite.Collection;

        // The backdrop uses the sprite named after its collection followed by Tile.
        this.Background.SetSprite(collection, string.Format("{0}Tile", collection.name));

        SoundManager.Instance.MuteGameSounds();
    }

    public void Hide(bool showGame)
    {
        gameObject.SetActive(false);
        GameUI.Instance.InPauseHidden.SetActive(true);
        UI.Instance.SettingsButton.gameObject.SetActive(false);
        SettingsWindow.Instance.Hide(true);
        SoundManager.Instance.UnmuteGameSounds();

        if (showGame)
        {
            if (!wasMusicFadeOut)
            {
                MusicManager.Instance.FadeInFromPause();
            }

            Game.Show();
        }
        else
        {
            // Leaving without resuming always brings the music back from its paused fade.
            MusicManager.Instance.FadeInFromPause();
        }
    }

    public void ReturnToLevelsList(Action onMiddle, int actualLevelIndexToShow)
    {
        SoundManager.Instance.PlayLocationOut();
        SoundManager.Instance.StopGameSounds();
        // onMiddle, if given, runs at the flash's midpoint before the level list is shown;
        // LevelSelectWindow.OnExchangeComplete is handed to the flash as its second callback.
        ScreenFlash.Instance.Show(() =>
        {
            if (onMiddle != null)
            {
                onMiddle();
            }
            LevelSelectWindow.Instance.Show(Settings.LocationIndex, actualLevelIndexToShow);
        }
        , LevelSelectWindow.Instance.OnExchangeComplete);        
    }

    void LevelsButton_OnClick()
    {
        ReturnToLevelsList(() =>
        {
            // Hides the pause without resuming, and the level list opens at the current level.
            Hide(false);
        }
        , Game.Player.LevelIndex);
    }

    void RestartButton_OnClick()
    {
        SoundManager.Instance.PlayClick();
        // Restarts the level, then resumes through Hide(true).
        Game.Restart(false);
        Hide(true);
    }

    void PlayButton_OnClick()
    {
        OnBackClick();
    }
}
