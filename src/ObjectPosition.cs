/*
 * Immutable placement key made of a left x and the two waypoints around it. Equals compares the x
 * and both waypoints with ==, while the hash uses only the x, so positions at the same x share a
 * hash value.
 */
using UnityEngine;

public class ObjectPosition
{
    public readonly Waypoint LeftPoint;
    public readonly Waypoint RightPoint;
    public readonly int LeftX;

    public ObjectPosition(int leftX, Waypoint leftPoint, Waypoint rightPoint)
    {
        this.LeftX = leftX;
        this.LeftPoint = leftPoint;
        this.RightPoint = rightPoint;
    }

    public override bool Equals(object obj)
    {
        var other = obj as ObjectPosition;
        if (other == null)
        {
            return false;
        }

        return other.LeftX == this.LeftX && other.LeftPoint == this.LeftPoint && other.RightPoint == this.RightPoint;
    }

    public override int GetHashCode()
    {
        return this.LeftX;
    }
}
