/*
 * Apply computes a target step from the current health and either snaps to it or sets a speed;
 * Update then moves a fractional state toward the target, and Show rescales the sprite only when
 * the rounded step changes.
 */
using System;
using UnityEngine;

// Shows Game.Player.Health on the player's HealthState sprite: full down to HealthIndicatorDecreaseStart,
// then shrinking in HealthIndicatorStateCount steps.
public class PlayerHealthAnimator : CachedBehaviour
{
    private const float AnimationTime = 0.3f;

    [NonSerialized]
    private bool _isInitialized;
    [NonSerialized]
    private Vector3 _fullScale;
    [NonSerialized]
    private float _state;
    [NonSerialized]
    private float _targetState;
    [NonSerialized]
    private float _speed;
    [NonSerialized]
    private int _shownState = -1;

    public void Init()
    {
        if (_isInitialized)
        {
            return;
        }

        _isInitialized = true;
        // Full scale is read once, on the first Apply, before Show has shrunk the sprite.
        _fullScale = Game.Player.HealthState.scale;
    }

    // Small changes (health drained each frame on a point) show at once, bigger ones over AnimationTime.
    public void Apply(bool immediate, float delta)
    {
        Init();

        var isAnimating = _state != _targetState;
        var health = Game.Player.Health;
        // With 10 steps and a start of 100: health 50 gives 1 + 4 = 5, 200 is capped at 10, any
        // positive health shows at least 1, and 0 or less shows none.
        _targetState = health <= 0 ? 0 : Mathf.Min(Consts.Player.HealthIndicatorStateCount,
            1 + (int)(health / Consts.Player.HealthIndicatorDecreaseStart * (Consts.Player.HealthIndicatorStateCount - 1)));

        if (immediate || (!isAnimating && Mathf.Abs(delta) < 1))
        {
            _state = _targetState;
            Show();
        }
        else if (Mathf.Abs(delta) >= 1)
        {
            // Speed covers the remaining distance in AnimationTime: from 10 to 5 it is 5 / 0.3,
            // about 16.7 steps per second. A small change during an animation only moves the
            // target.
            _speed = Mathf.Abs(_targetState - _state) / AnimationTime;
        }
    }

    private void Update()
    {
        if (_state == _targetState)
        {
            return;
        }

        var step = _speed * Time.deltaTime;
        _state = _state < _targetState ? Mathf.Min(_state + step, _targetState) : Mathf.Max(_state - step, _targetState);
        Show();
    }

    private void Show()
    {
        var state = (int)(_state + 0.5f);
        if (state == _shownState)
        {
            return;
        }

        _shownState = state;
        var part = state / (float)Consts.Player.HealthIndicatorStateCount;
        Game.Player.HealthState.scale = new Vector3(_fullScale.x * part, _fullScale.y * part, _fullScale.z);
    }
}
