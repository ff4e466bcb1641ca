/*
 * Spatial queries over waypoints that the base list keeps ordered by X. Each query starts at
 * GetStartIndex for the left edge of its search window and walks right, stopping once a point's X
 * passes the right edge, then filters by Y and by catchability or distance. The window corners are
 * kept in reused fields rather than locals.
 */
using System.Collections.Generic;
using UnityEngine;

// This list in guaranteed to be sorted by the X coordinate
// It is optimised and designed to be searched in an order
// of (incr(X), any(Y))
public sealed class WaypointList : SortedUniqueList<Waypoint>
{
    // These are HEAVILY optimized by caching
    Vector2 _startPosCatchable = Vector2.zero;
    Vector2 _endPosCatchable = Vector2.zero;
    Vector2 _radiusMinCloseByOffset = Vector2.zero;
    Vector2 _radiusMaxCloseByOffset = Vector2.zero;
    Vector2 _radiusMinCloseObj = Vector2.zero;
    Vector2 _radiusMaxCloseObj = Vector2.zero;

    public WaypointList()
    {
    }

    public WaypointList(int capacity) : base(capacity)
    {
    }

    /// <summary>
    /// Returns the first point in X order that is catchable, active, inside the square of half-size
    /// radius around pos, and accepted by the point's own CanCatch, which subclasses such as
    /// WaypointSector narrow. Returns null when none qualifies.
    /// </summary>
    public Waypoint GetCatchable(Vector2 pos, int radius)
    {
        _startPosCatchable.Set(pos.x - radius, pos.y - radius);
        _endPosCatchable.Set(pos.x + radius, pos.y + radius);

        for (int pointIndex = GetStartIndex(_startPosCatchable.x); pointIndex < Count; pointIndex++)
        {
            Waypoint point = this[pointIndex];
            if (!point.IsCatchable || !point.gameObject.activeInHierarchy)
            {
                continue;
            }
            Vector2 pointPos = point.transform.localPosition;
            // Because the list is sorted by X, no later point can fall inside the window.
            if (pointPos.x > _endPosCatchable.x)
            {
                break;
            }
            if (!pointPos.y.IsBetween(_startPosCatchable.y, _endPosCatchable.y))
            {
                continue;
            }
            if (point.CanCatch(pos, pointPos))
            {
                return point;
            }
        }
        return null;
    }

    /// <summary>
    /// A lazy query, so the scan runs as the result is enumerated. The window is widened by
    /// maxOffsetRadius because each point's OffsetRadius differs, so points are missed if
    /// maxOffsetRadius is smaller than a point's OffsetRadius.
    /// </summary>
    public IEnumerable<Waypoint> GetCloseByOffset(Vector2 pos, int radius, int maxOffsetRadius)
    {
        float maxX = pos.x + radius + maxOffsetRadius;
        _radiusMinCloseByOffset.Set(pos.x - radius, pos.y - radius);
        _radiusMaxCloseByOffset.Set(pos.x + radius, pos.y + radius);
        for (int pointIndex = GetStartIndex(pos.x - radius - maxOffsetRadius); pointIndex < Count; pointIndex++)
        {
            Waypoint point = this[pointIndex];
            Vector2 pointPos = point.transform.localPosition;
            if (pointPos.x > maxX)
            {
                yield break;
            }
            // A cheap box test, grown by this point's OffsetRadius, runs before the exact circle
            // test.
            if (!pointPos.x.IsBetween(_radiusMinCloseByOffset.x - point.OffsetRadius, _radiusMaxCloseByOffset.x + point.OffsetRadius) ||
                !pointPos.y.IsBetween(_radiusMinCloseByOffset.y - point.OffsetRadius, _radiusMaxCloseByOffset.y + point.OffsetRadius))
            {
                continue;
            }
            int distance = radius + point.OffsetRadius;
            // With radius 10 and OffsetRadius 5, a point 14 away passes (196 < 225) and one
            // exactly 15 away does not (225 is not < 225).
            if ((pos - pointPos).sqrMagnitude < distance * distance)
            {
                yield return point;
            }
        }
    }

    /// <summary>
    /// Same scan as GetCloseByOffset but using each point's Radius, and only the box test, so
    /// points near the corners of the box are returned even when outside the circle.
    /// </summary>
    public IEnumerable<Waypoint> GetCloseByOffsetObject(Vector2 pos, int objRadius, int maxPointRadius)
    {
        float maxX = pos.x + objRadius + maxPointRadius;
        _radiusMinCloseObj.Set(pos.x - objRadius, pos.y - objRadius);
        _radiusMaxCloseObj.Set(pos.x + objRadius, pos.y + objRadius);
        for (int pointIndex = GetStartIndex(pos.x - objRadius - maxPointRadius); pointIndex < Count; pointIndex++)
        {
            Waypoint point = this[pointIndex];
            Vector2 pointPos = point.transform.localPosition;
            if (pointPos.x > maxX)
            {
                yield break;
            }
            if (!pointPos.x.IsBetween(_radiusMinCloseObj.x - point.Radius, _radiusMaxCloseObj.x + point.Radius) ||
                !pointPos.y.IsBetween(_radiusMinCloseObj.y - point.Radius, _radiusMaxCloseObj.y + point.Radius))
            {
                continue;
            }
            yield return point;
        }
    }
}
