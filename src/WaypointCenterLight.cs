/*
 * Fades a sprite from transparent up to a given color after Show activates it, then turns off its
 * own Update; Hide deactivates the whole object.
 */
using System;
using UnityEngine;

public class WaypointCenterLight : CachedBehaviour
{
    /// <summary>
    /// At 2 per second, the fade takes 0.5 s.
    /// </summary>
    const float AlphaChangingSpeed = 2;

    [SerializeField]
    tk2dSprite _sprite;

    [NonSerialized]
    float _lerp;
    [NonSerialized]
    Color _startColor;
    [NonSerialized]
    Color _endColor;

    public void Show(Color color)
    {
        gameObject.SetActive(true);
        enabled = true;
        _lerp = 0;
        _startColor = color;
        _startColor.a = 0;
        _endColor = color;
        Update(0);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    void Update()
    {
        Update(Time.deltaTime);
    }

    void Update(float deltaTime)
    {
        _lerp += deltaTime * AlphaChangingSpeed;
        // Color.Lerp clamps its parameter, so overshoot on the last step still gives exactly the
        // end color.
        _sprite.color = Color.Lerp(_startColor, _endColor, _lerp);
        if (_lerp >= 1)
        {
            enabled = false;
        }
    }
}
