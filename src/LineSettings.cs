/*
 * Immutable per-line waypoint settings. The radius is scaled to world units by Consts.World.Scale
 * and truncated. Empty is a shared instance with zero radius, Empty style, the clear type and no
 * objects.
 */
using System;

public class LineSettings
{
    public readonly static LineSettings Empty = new LineSettings(0, WaypointStyle.Empty, Consts.Waypoint.ClearType, false);

    public readonly WaypointStyle Style;
    public readonly WaypointType Type;
    public readonly int Radius;
    public readonly bool CanGenerateObjects;
    public readonly int[] Directions;
    public readonly int RotationSpeed;

    public LineSettings(int radius, WaypointStyle style, WaypointType type, bool canGenerateObjects, int[] directions = null, int rotationSpeed = 0)
    {
        Directions = directions;
        RotationSpeed = rotationSpeed;
        Radius = (int)(radius * Consts.World.Scale);
        Style = style;
        Type = type;
        // Disabled and Empty styles never generate objects, whatever canGenerateObjects says.
        CanGenerateObjects = style != WaypointStyle.Disabled && style != WaypointStyle.Empty && canGenerateObjects;
    }
}
