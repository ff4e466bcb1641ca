/*
 * Describes a plateau: its waypoints in world units, the cord links between them and the positions
 * for objects. The constructor picks the plateau's task: collecting droid parts when object
 * positions exist, and collecting plateau points otherwise. It then scans the points once to find
 * the leftmost edge and the point whose right edge lies furthest right.
 */
using System;
using UnityEngine;

public class Plateau
{
    public readonly Point[] Points;
    public readonly int CordStartPoint;
    public readonly int CordStartDirection;
    public readonly CordDetail[] Cords;
    public readonly Vector2Int[] ObjectPositions;
    public readonly Task Task;

    public int Left;
    public Point RightPoint;

    public Plateau(Point[] points, Vector2Int[] objectPositions, CordDetail[] cords, int cordStartPoint, int cordStartDirection)
    {
        CordStartDirection = cordStartDirection;
        CordStartPoint = cordStartPoint;
        Cords = cords;
        ObjectPositions = objectPositions;
        if (objectPositions.Length > 0)
        {
            // The task count is one per object position. Otherwise it is one less than the point
            // count, so 5 points give 4.
            Task = new Task(TaskType.CollectDroidParts, objectPositions.Length);
        }
        else
        {
            Task = new Task(TaskType.CollectPlateauPoints, points.Length - 1);
        }
        // Points must be assigned before InitFields, which iterates it.
        Points = points;
        InitFields();
    }

    private void InitFields()
    {
        // Left becomes the smallest x minus radius, truncated to int. With no points it stays
        // int.MaxValue and RightPoint stays null.
        Left = int.MaxValue;
        float right = -int.MaxValue;
        foreach (var point in Points)
        {
            var newLeft = point.Position.x - point.Radius;
            if(newLeft < Left)
            {
                Left = (int)newLeft;
            }

            var newRight = point.Position.x + point.Radius;
            // The strict comparison keeps the first of several points that share the largest right
            // edge.
            if (newRight > right)
            {
                right = newRight;
                RightPoint = point;
            }
        }
    }

    public class Point
    {
        public readonly Vector2 Position;
        public readonly WaypointStyle Style;
        public readonly int Radius;
        public readonly WaypointType Type;
        public readonly int Direction;
        public readonly int RotationSpeed;

        public Point(int x, int y, int radius, WaypointStyle style, int direction = 0, int rotationSpeed = 0)
        {
            Direction = direction;
            RotationSpeed = rotationSpeed;
            // Coordinates and radius are scaled to world units and truncated before they are
            // stored.
            Position = new Vector2Int((int)(x * Consts.World.Scale), (int)(y * Consts.World.Scale));
            Style = style;
            Radius = (int)(radius * Consts.World.Scale);
            // Styles missing from PlateauTypeByStyle fall back to PlateauRegularType.
            if (!Consts.Waypoint.PlateauTypeByStyle.TryGetValue(style, out Type))
            {
                Type = Consts.Waypoint.PlateauRegularType;
            }
        }
    }

    public class CordDetail
    {
        public readonly int SourcePoint;
        public readonly int DestPoint;
        public readonly float Distance;

        public CordDetail(int sourcePoint, int destPoint, float distance)
        {
            SourcePoint = sourcePoint;
            DestPoint = destPoint;
            Distance = distance;
        }
    }
}
