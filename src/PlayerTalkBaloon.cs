/*
 * Init starts it hidden; each Show sets the sprite and restarts the ShowTime countdown, and Update
 * hides the balloon once it reaches zero.
 */
using System;
using UnityEngine;

// The player's talk balloon: shows the sprite "Talk<PlayerTalkEvent>" for ShowTime seconds.
public class PlayerTalkBaloon : CachedBehaviour
{
    private const float ShowTime = 2f;
    private const string SpritePrefix = "Talk";

    public tk2dSprite Sprite;

    [NonSerialized]
    private float _timer;

    public void Init()
    {
        Hide();
    }

    public void Show(PlayerTalkEvent e)
    {
        // The enum name is appended, so Combo6 selects the sprite TalkCombo6.
        Sprite.SetSprite(SpritePrefix + e);
        _timer = ShowTime;
        gameObject.SetActive(true);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    private void Update()
    {
        _timer -= Time.deltaTime;

        if (_timer <= 0)
        {
            Hide();
        }
    }
}
