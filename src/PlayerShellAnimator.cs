/*
 * Show resets the timer and Update advances it, fading the color until it reaches the active time,
 * then deactivates the object and raises Completed. Hide either stops at once, without Completed,
 * or shortens what is left.
 */
using System;
using UnityEngine;

// The shield around the player: shown for its active time, fading from ShellStartColor to ShellEndColor.
public class PlayerShellAnimator : CachedBehaviour
{
    private const float HideTime = 0.3f;

    public tk2dSprite Sprite;

    [NonSerialized]
    private float _activeTime;
    [NonSerialized]
    private float _timer;

    public event Action Completed;

    public float Radius
    {
        // Half the sprite's width, taken from its bounds.
        get { return Sprite.GetBounds().extents.x; }
    }

    public void Show(float activeTime)
    {
        _activeTime = activeTime;
        _timer = 0;
        Sprite.color = Consts.Player.ShellStartColor;
        gameObject.SetActive(true);
    }

    // Not immediate: the shell ends after a short fade and raises Completed.
    public void Hide(bool immediate)
    {
        if (immediate)
        {
            _timer = _activeTime;
            gameObject.SetActive(false);
        }
        else if (IsActive())
        {
            // Leaves at most HideTime to run: at 1 s of 5 the shell now ends at 1.3 s, and one
            // already ending sooner keeps its time.
            _activeTime = Mathf.Min(_activeTime, _timer + HideTime);
        }
    }

    public bool IsActive()
    {
        return gameObject.activeSelf && _timer < _activeTime;
    }

    private void Update()
    {
        // Already finished: nothing to do until the next Show.
        if (_timer >= _activeTime)
        {
            return;
        }

        _timer += Time.deltaTime;

        if (_timer < _activeTime)
        {
            Sprite.color = Color.Lerp(Consts.Player.ShellStartColor, Consts.Player.ShellEndColor, _timer / _activeTime);
            return;
        }

        gameObject.SetActive(false);

        if (Completed != null)
        {
            Completed();
        }
    }
}
