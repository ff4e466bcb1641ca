/*
 * Holds start and end integer ranges, each bound multiplied by Consts.World.Scale and truncated to
 * int when constructed.
 */
using System;

public class WaypointDistanceRange
{
    public readonly Range<int> Start;
    public readonly Range<int> End;

    public WaypointDistanceRange(int minStart, int maxStart, int minEnd, int maxEnd)
    {
        Start = new Range<int>((int)(minStart * Consts.World.Scale), (int)(maxStart * Consts.World.Scale));
        End = new Range<int>((int)(minEnd * Consts.World.Scale), (int)(maxEnd * Consts.World.Scale));
    }
}
