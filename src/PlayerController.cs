/*
 * Turns one mouse or touch press into player actions. While the player hangs on a point, the drag
 * from the press point steers its centre of mass, and release jumps. In the air, quick drags dash,
 * and release ends the catch. A press always starts catching a point. When control is blocked, the
 * press is dropped.
 */
using System;
using UnityEngine;

public class PlayerController : SingletonBehaviour<PlayerController>
{
    [NonSerialized]
    private bool _isPressed;
    [NonSerialized]
    private Vector2 _pressPosition;
    [NonSerialized]
    private Vector2 _direction;
    [NonSerialized]
    private Vector2 _swipeStart;
    [NonSerialized]
    private float _swipeTimer;

    // The pause and tutorial windows hide the world, the animated tutorial hides the player.
    private static bool CanControl
    {
        get
        {
            return Game.Player.gameObject.activeSelf
                && World.Instance.gameObject.activeSelf
                && !LevelResultWindow.Instance.gameObject.activeSelf
                && !UI.Instance.InputBlocker.activeSelf;
        }
    }

    public void RefreshJoystickDirection()
    {
        // Reapplies the last joystick direction to the player, or zero when no press is held.
        Game.Player.ChangeCenterOfMass(_isPressed ? _direction : Vector2.zero);
    }

    private void Update()
    {
        if (!CanControl)
        {
            // With the press dropped, a release during a blocked frame never calls Jump or
            // EndCatchPoint, and control resumes only with a new press.
            _isPressed = false;
            return;
        }

        var player = Game.Player;
        Vector2 position = Input.mousePosition;

        if (Input.GetMouseButtonDown(0))
        {
            _isPressed = true;
            _pressPosition = position;
            _swipeStart = position;
            _swipeTimer = 0;
            player.StartCatchPoint();
        }

        if (!_isPressed)
        {
            return;
        }

        // Joystick: the offset from the press point, 1 at JoystickScreenHeightPercent of the screen height.
        _direction = (position - _pressPosition) / (Screen.height * Consts.UI.JoystickScreenHeightPercent);

        if (player.State == PlayerState.OnPoint)
        {
            player.ChangeCenterOfMass(_direction);
            // Restarting the swipe while on a point means a dash counts only motion made after the
            // player leaves the point.
            _swipeStart = position;
            _swipeTimer = 0;
        }
        else
        {
            UpdateSwipe(player, position);
        }

        if (Input.GetMouseButtonUp(0))
        {
            _isPressed = false;

            if (player.State == PlayerState.OnPoint)
            {
                player.Jump();
            }
            else
            {
                player.EndCatchPoint();
            }
        }
    }

    // A move of DashPixels within DashTime in the air dashes that way.
    private void UpdateSwipe(Player player, Vector2 position)
    {
        var swipe = position - _swipeStart;

        // Too slow: the window restarts at the current position, so only a move of DashPixels
        // within one window dashes.
        if (_swipeTimer > Consts.UI.DashTime)
        {
            _swipeStart = position;
            _swipeTimer = 0;
        }
        else if (swipe.sqrMagnitude >= Consts.UI.DashPixelsSquare)
        {
            player.Dash(swipe);
            _swipeStart = position;
            _swipeTimer = 0;
        }

        _swipeTimer += Time.deltaTime;
    }
}
