/*
 * Shows a text message in a popup that the close item or the back action hides with a click sound;
 * Init must run once to wire the close item.
 */
using UnityEngine;

public class MessageWindow : WindowSingletonBehaviour<MessageWindow>
{
    [SerializeField]
    private tk2dUIItem _closeItem;
    [SerializeField]
    private tk2dTextMesh _label;

    public void Init()
    {
        _closeItem.OnClick += _closeItem_OnClick;
    }

    public void Show(string message)
    {
        gameObject.SetActive(true);
        _label.text = message;
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    public override void OnBackClick()
    {
        SoundManager.Instance.PlayClick();
        Hide();
    }

    private void _closeItem_OnClick()
    {
        OnBackClick();
    }
}
