/*
 * Asks the player to rate the game. It shows only when rating is still allowed, the reminder
 * countdown has reached zero, and GetStars is positive for 4 or 5. Each answer saves settings and
 * hides the window: yes grants 3 revives, turns prompts off and opens the store listing; skip only
 * turns prompts off; later and back record a reminder through Settings.SetRateLater.
 */
using UnityEngine;

public class RateUsWindow : WindowSingletonBehaviour<RateUsWindow>
{
    [SerializeField]
    private tk2dUIUpDownButton _yesButton;
    [SerializeField]
    private tk2dUIUpDownButton _skipButton;
    [SerializeField]
    private tk2dUIUpDownButton _laterButton;

    bool _isInitialized;

    public void Init()
    {
        if (_isInitialized)
        {
            return;
        }
        _isInitialized = true;

        _yesButton.uiItem.OnClick += _yesButton_OnClick;
        _skipButton.uiItem.OnClick += _skipButton_OnClick;
        _laterButton.uiItem.OnClick += _laterButton_OnClick;
    }

    public void TryShow()
    {
        if (!Settings.CanRate || Settings.RateReminderStartsLeft > 0)
        {
            return;
        }

        if (Settings.GetStars(4) <= 0 && Settings.GetStars(5) <= 0)
        {
            return;
        }

        gameObject.SetActive(true);
        Analytics.changeScreen(GetType().Name);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    public override void OnBackClick()
    {
        RateLater();
    }

    private void RateLater()
    {
        SoundManager.Instance.PlayClick();
        Settings.SetRateLater();
        Settings.Save();

        Hide();
    }
    private void _skipButton_OnClick()
    {
        SoundManager.Instance.PlayClick();
        Settings.CanRate = false;
        Settings.Save();
        Hide();
    }

    private void _yesButton_OnClick()
    {
        SoundManager.Instance.PlayClick();
        Settings.Revives += 3;
        Settings.CanRate = false;
        Settings.Save();
        // Settings are saved before the app hands off to the store listing.
        Application.OpenURL("market://details?id=com.example.aroundthewire");
        Hide();
    }

    private void _laterButton_OnClick()
    {
        RateLater();
    }
}
