/*
 * Sector waypoint that can be caught only from a 90-degree wedge around the rotator's direction.
 * After the base test passes, the player is accepted if within 45 degrees of that direction, or if
 * within the catch zone of either edge segment of length Radius that bounds the wedge. The edge
 * geometry is recomputed on each test for spinning points and cached for fixed ones until Reset
 * clears the normals.
 */
using UnityEngine;

public class WaypointSector : WaypointRegular
{
    public WaypointRotator Rotator;

    const int SectorHalfAngle = 45;

    Vector2 _lineStart1;
    Vector2 _lineEnd1;
    Vector2 _lineVector1;
    Vector2 _lineStart2;
    Vector2 _lineEnd2;
    Vector2 _lineVector2;

    public override WaypointStyle Style
    {
        get
        {
            return WaypointStyle.Sector;
        }
    }

    [System.NonSerialized]
    Vector2 _lineNormal1 = Vector2.zero;
    [System.NonSerialized]
    Vector2 _lineNormal2 = Vector2.zero;

    public override void Reset()
    {
        base.Reset();
        _lineNormal1 = Vector2.zero;
        _lineNormal2 = Vector2.zero;
    }

    public override void Configure(WaypointStyle style, WaypointType type, int radius, Line line, int lineIndex, bool isPlateau,
                                   int levelIndex, Stage stage, Level level, Vector3 pos, int direction, int rotationSpeed,
                                   WaypointSettings settings)
    {
        base.Configure(style, type, radius, line, lineIndex, isPlateau, levelIndex, stage, level, pos, direction, rotationSpeed, settings);
        Rotator.Configure();
    }

    public override void Enable(bool immediate)
    {
        base.Enable(immediate);
        Rotator.Enable();
    }

    public override bool Disable(bool immediate)
    {
        Rotator.Disable();
        return base.Disable(immediate);
    }

    public override bool CanCatch(Vector2 playerPos, Vector2 pointPos)
    {
        if (!base.CanCatch(playerPos, pointPos))
        {
            return false;
        }
        Vector3 direction = Rotator.GetDirection();
        if (Vector2.Angle(direction, playerPos - pointPos) <= SectorHalfAngle)
        {
            return true;
        }
        // A zero normal marks the cache as empty; a fixed point computes its edges once because
        // its direction does not change.
        if ((RotationSpeed != 0) || (_lineNormal1 == Vector2.zero))
        {
            // Rotating the unit direction by ±45 degrees gives the unit direction of each wedge
            // edge.
            _lineNormal1 = Quaternion.Euler(0, 0, SectorHalfAngle) * direction;
            _lineVector1 = _lineNormal1 * Radius;
            _lineEnd1 = pointPos + _lineVector1;
        }
        if (IntersectCircle(_lineVector1, _lineNormal1, pointPos, _lineEnd1, playerPos))
        {
            return true;
        }
        if ((RotationSpeed != 0) || (_lineNormal2 == Vector2.zero))
        {
            _lineNormal2 = Quaternion.Euler(0, 0, -SectorHalfAngle) * direction;
            _lineVector2 = _lineNormal2 * Radius;
            _lineEnd2 = pointPos + _lineVector2;
        }
        if (IntersectCircle(_lineVector2, _lineNormal2, pointPos, _lineEnd2, playerPos))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Finds the point on the segment nearest the player: lDot is the projection length along the
    /// edge, since lineVector is the normal times Radius, clamped to the segment's ends. With
    /// Radius 100, a player 30 along and 10 off the edge is compared at squared distance 100.
    /// </summary>
    bool IntersectCircle(Vector2 lineVector, Vector2 lineNorm, Vector2 lineStart, Vector2 lineEnd, Vector2 circle)
    {
        Vector2 pointToStart = circle - lineStart;
        float lDot = Vector2.Dot(pointToStart, lineVector) / Radius;
        Vector2 intersection;
        if (lDot < 0)
        {
            intersection = lineStart;
        }
        else if (lDot > Radius)
        {
            intersection = lineEnd;
        }
        else
        {
            intersection = lineStart + (lDot * lineNorm);
        }
        if ((circle - intersection).sqrMagnitude > Consts.Waypoint.CatchZoneLengthSquare)
        {
            return false;
        }
        return true;
    }
}
