/*
 * Implements a blowing waypoint that reports IsBlowingOut as false and switches itself off once
 * the player has stayed in contact long enough. Each frame, while the base class's
 * _collisionEndTimer is positive, the frame time is added to a contact counter, and the counter
 * resets to zero as soon as the timer is not positive. Configure sets the limit from the waypoint
 * type, and Enable clears the counter so a reused waypoint starts fresh.
 */
using UnityEngine;


public class WaypointBlowingIn : WaypointBlowing
{
    #region Pseudo-Constants

    #endregion

    #region Static Pseudo-Readonly

    #endregion

    #region Vars

    private float _collisionTime;
    /// <summary>
    /// Holds 2 seconds only until Configure replaces it with a value derived from the type.
    /// </summary>
    private float _maxCollisionTime = 2f;

    #endregion

    #region Properties

    public override WaypointStyle Style { get { return WaypointStyle.BlowingIn; } }

    protected override bool IsBlowingOut { get { return false; } }

    #endregion

    #region Behaviour Functions

    public override void Enable(bool immediate)
    {
        base.Enable(immediate);
        _collisionTime = 0f;
    }

    public override void Configure(WaypointStyle style,
                                   WaypointType type,
                                   int radius,
                                   Line line,
                                   int lineIndex,
                                   bool isPlateau,
                                   int levelIndex,
                                   Stage stage,
                                   Level level,
                                   Vector3 pos,
                                   int direction,
                                   int rotationSpeed,
                                   WaypointSettings settings)
    {
        base.Configure(style, type, radius, line, lineIndex, isPlateau, levelIndex, stage, level, pos, direction, rotationSpeed, settings);
        // The limit is the time the type's health delta needs to add up to 100. For example, a
        // HealthDeltaPerSecond of -25 gives |100 / -25| = 4 seconds. A delta of 0 yields infinity,
        // so contact alone never disables the waypoint.
        _maxCollisionTime = Mathf.Abs(100f / type.HealthDeltaPerSecond);
    }

    protected override void Update()
    {
        base.Update();

        if (_collisionEndTimer > 0f)
        {
            _collisionTime += Time.deltaTime;
            // Disable(false) takes the non-immediate path.
            if (_collisionTime >= _maxCollisionTime) { Disable(false); }
        }
        else { _collisionTime = 0f; }
    }

    #endregion
}
