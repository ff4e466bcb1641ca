using UnityEngine;

/// <summary>
/// The first screen (Game.Awake activates it last); its button leads to the main menu.
/// </summary>
public class LicenseWindow : SingletonBehaviour<LicenseWindow>
{
    public tk2dUIItem AcceptButton;

    private void Awake()
    {
        AcceptButton.OnClick += AcceptButton_OnClick;
    }

    private void AcceptButton_OnClick()
    {
        SoundManager.Instance.PlayClick();
        gameObject.SetActive(false);
        MainWindow.Instance.Show();
    }
}
