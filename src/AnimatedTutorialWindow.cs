/*
 * Shows a full-screen animated tutorial after the player has restarted enough times on the first
 * level, and closes it from the back or play button. Init subscribes once to the play button and
 * the game's after-restart event. Each restart bumps a counter, and Show runs when the player is
 * on level index 0, not on the plateau, and the counter has reached GameUI.TutorialRepeatDies.
 * Show pauses the music, fills the localized labels, restarts the animation, hides the pause
 * button and the player, and resets the counter.
 */
using UnityEngine;

public class AnimatedTutorialWindow : WindowSingletonBehaviour<AnimatedTutorialWindow>
{
    [SerializeField]
    private Animator _animator;
    [SerializeField]
    private tk2dTextMesh _headerLabel;
    [SerializeField]
    private tk2dTextMesh _detailLabel;
    [SerializeField]
    private tk2dUIUpDownButton _playButton;

    [System.NonSerialized]
    private bool _isInitialized = false;
    [System.NonSerialized]
    private int _tutorialDies = 0;

    public void Init()
    {
        // Without this guard a second Init would attach the handlers again, so each restart would
        // bump the counter twice.
        if (_isInitialized)
        {
            return;
        }

        _isInitialized = true;

        _playButton.uiItem.OnClick += _playButton_OnClick;
        Game.Instance.AfterRestart += Game_AfterRestart;
    }

    public void RequireShow()
    {
        // Sets the counter to the threshold so the next restart's increment still passes the
        // check: with a threshold of 3 the counter becomes 3, then 4 after the restart, and 4 >=
        // 3.
        _tutorialDies = GameUI.TutorialRepeatDies;
    }

    public void Show()
    {
        gameObject.SetActive(true);

        MusicManager.Instance.FadeOutToPause();
        _headerLabel.text = Locale.Tutorial.Header;
        _detailLabel.text = Locale.Tutorial.BasicsAnimation;
        _playButton.Label.text = Locale.Tutorial.Play;

        _animator.Play("AnimatedTutorial", 0, 0f);
        // A zero-time update applies the clip's first frame now instead of on the animator's next
        // tick.
        _animator.Update(0f);

        // Players who have already watched the tutorial get the play button at once.
        _playButton.gameObject.SetActive(Settings.IsWatchedBasicTutorial);

        GameUI.Instance.PauseButton.gameObject.SetActive(false);

        Game.Player.gameObject.SetActive(false);

        if (!Settings.IsWatchedBasicTutorial)
        {
            // On a first viewing the button appears only after 12 seconds, and ShowPlayButton also
            // records the tutorial as watched.
            SingletonBehaviour<AnimatedTutorialWindow>.DelayForSeconds(ShowPlayButton, 12f);
        }

        _tutorialDies = 0;
    }

    public void Hide()
    {
        gameObject.SetActive(false);
        GameUI.Instance.PauseButton.gameObject.SetActive(true);
        Game.Player.gameObject.SetActive(true);
    }

    public override void OnBackClick()
    {
        SoundManager.Instance.PlayClick();

        Hide();

        MusicManager.Instance.BeforeRestart(false);
    }

    private void ShowPlayButton()
    {
        _playButton.gameObject.SetActive(true);
        Settings.IsWatchedBasicTutorial = true;
        Settings.Save();
    }

    private void _playButton_OnClick()
    {
        OnBackClick();
    }

    private void Game_AfterRestart(bool isInGame)
    {
        _tutorialDies++;
        if (Game.IsInitialized && Game.Player.LevelIndex == 0 && !Game.Player.IsLevelPlateau && _tutorialDies >= GameUI.TutorialRepeatDies)
        {
            Show();
        }
    }
}
