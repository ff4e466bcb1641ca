/*
 * Rotating waypoint whose internal bound is split into left and right halves, each colored from a
 * different waypoint type chosen during Configure. Enable always shows the halves without an
 * appearance animation and starts the rotator. On Catch, the point's Type becomes the half on
 * whose side of HalfBoundsContainer the player lies.
 */
using UnityEngine;

public class WaypointRotating : WaypointRegular
{
    public WaypointRotator Rotator;
    public Transform HalfBoundsContainer;
    public tk2dSprite BoundsInternalLeft;
    public tk2dSprite BoundsInternalRight;

    WaypointType _leftType;
    WaypointType _rightType;
    Vector3 _tmpVector3 = Vector3.zero;

    public override WaypointStyle Style
    {
        get
        {
            return WaypointStyle.Rotating;
        }
    }

    public override int Radius
    {
        get
        {
            return base.Radius;
        }
        set
        {
            // The base setter computes RadiusScale. The right half is mirrored on X, so
            // RadiusScale 1.5 gives the left half (1.5, 1.5, 1) and the right half (-1.5, 1.5, 1).
            base.Radius = value;
            _tmpVector3.Set(RadiusScale, RadiusScale, 1);
            BoundsInternalLeft.scale = _tmpVector3;
            _tmpVector3.x = -_tmpVector3.x;
            BoundsInternalRight.scale = _tmpVector3;
        }
    }

    public override void Configure(WaypointStyle style, WaypointType type, int radius, Line line, int lineIndex, bool isPlateau,
                                   int levelIndex, Stage stage, Level level, Vector3 pos, int direction, int rotationSpeed,
                                   WaypointSettings settings)
    {
        base.Configure(style, type, radius, line, lineIndex, isPlateau, levelIndex,
                       stage, level, pos, direction, rotationSpeed, settings);
        // Rotator.Configure reads Point.Type, RotationSpeed and Direction, so it follows
        // base.Configure.
        Rotator.Configure();

        // The settings' types are used when present and non-empty; otherwise the stage's regular
        // point types are used.
        WaypointType[] types = settings != null && !settings.Types.IsNullOrEmpty() ? settings.Types : stage.RegularPointTypes;
        _leftType = null;
        _rightType = null;
        // The first health-point type becomes the right half and the first other type becomes the
        // left half; later types of either kind are ignored.
        for (int i = 0; i < types.Length; i++)
        {
            WaypointType pointType = types[i];
            if (pointType.IsHealthPoint)
            {
                if (_rightType == null)
                {
                    _rightType = pointType;
                }
            }
            else
            {
                if (_leftType == null)
                {
                    _leftType = pointType;
                }
            }
        }
        // If only one kind is present, both halves share it; with only health-point types, both
        // halves use the right type.
        if (_leftType == null || _rightType == null)
        {
            if (_leftType == null)
            {
                _leftType = _rightType;
            }
            if (_rightType == null)
            {
                _rightType = _leftType;
            }
        }
        BoundsInternalLeft.color = _leftType.Color;
        BoundsInternalRight.color = _rightType.Color;
    }

    public override void Reset()
    {
        base.Reset();
        // Restores the random spin direction for the next use.
        Rotator.RandomRotationDirection = true;
        _leftType = null;
        _rightType = null;
    }

    public override void Enable(bool immediate)
    {
        // Always passes true, so the bounds appear without an animation; the full internal bound
        // is hidden in favour of the halves.
        base.Enable(true);
        BoundsInternal.gameObject.SetActive(false);
        HalfBoundsContainer.gameObject.SetActive(true);
        Rotator.Enable();
    }

    public override bool Disable(bool immediate)
    {
        // This guard uses IsCatchable rather than the base class's disabling flag.
        if (!IsCatchable)
        {
            return false;
        }
        HalfBoundsContainer.gameObject.SetActive(false);
        if (!immediate)
        {
            // For an animated disappearance, the full internal bound is shown again so that the
            // animator has an internal sprite to shrink.
            BoundsInternal.gameObject.SetActive(true);
        }
        Rotator.Disable();
        return base.Disable(immediate);
    }

    public override void Catch(Vector2 directionFromPlayer)
    {
        base.Catch(directionFromPlayer);
        // The negated direction points from the point toward the player; a positive dot with the
        // container's local +X means the player is on the right side.
        if (Vector2.Dot(-directionFromPlayer, HalfBoundsContainer.right) > 0)
        {
            Type = _rightType;
        }
        else
        {
            Type = _leftType;
        }
    }
}
