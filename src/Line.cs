/*
 * Tracks one generation line's placed waypoints and its current distance band. UpdateStage must
 * run first: it stores the stage's step count and distance range, sets YOffset to the stage's line
 * spacing times YDirection, and forces a recompute. UpdateDistance then moves the band along the
 * stage step by step. StyleIndex rises on every settings or radius change.
 */
using System.Linq;

public class Line
{
    public readonly int YDirection;
    public int StyleIndex { get; private set; }
    public int YOffset { get; private set; }
    public int MinDistance { get; private set; }
    public int MaxDistance { get; private set; }
    public int MiddleDistance { get; private set; }
    public int HalfDistance { get; private set; }
    public WaypointList Points { get; private set; }
    public int PointRadius { get; private set; }
    public WaypointSettings PointSettings { get; private set; }

    private WaypointDistanceRange _distance;
    private int _stepCount;
    private int _step = -1;

    public Line(int yDirection)
    {
        YDirection = yDirection;
        Points = new WaypointList();
    }

    public void UpdateSettings(WaypointSettings settings)
    {
        PointSettings = settings;
        // A null settings object resets the radius to 0. UpdateRadius also increments StyleIndex,
        // so this call raises it by two.
        UpdateRadius(settings == null ? 0 : settings.Radius);
        StyleIndex++;
    }

    public void UpdateRadius(int radius)
    {
        PointRadius = radius;
        StyleIndex++;
    }

    public void UpdateStage(Stage stage, WaypointDistanceRange distance)
    {
        _stepCount = stage.StepCount;
        _distance = distance;
        YOffset = stage.DistanceBetweenLines * YDirection;
        UpdateDistance(0, true);
    }

    public void UpdateDistance(int step, bool isForced = false)
    {
        // Steps past the end of the stage are clamped, so the band stays at the stage's end
        // values.
        if (step > _stepCount)
        {
            step = _stepCount;
        }
        // Unforced calls for the step already applied return early. _step starts at -1, so nothing
        // matches before the first update.
        if (!isForced && step == _step)
        {
            return;
        }
        _step = step;
        float t = (float)_step / _stepCount;
        MinDistance = (int)Mathfx.Sinerp(_distance.Start.Min, _distance.End.Min, t);
        MaxDistance = (int)Mathfx.Sinerp(_distance.Start.Max, _distance.End.Max, t);
        // Example: step 4 of 10 gives t = 0.4. If the interpolated min is 100 and max is 301,
        // HalfDistance is 100 by integer division and MiddleDistance is 200.
        HalfDistance = (MaxDistance - MinDistance) / 2;
        MiddleDistance = MinDistance + HalfDistance;
    }

    public Waypoint GetPrevPoint()
    {
        if (Points.Count == 0)
        {
            return null;
        }
        return Points[Points.Count - 1];
    }
}
