/*
 * Holds one stage's generation parameters in world units. The public full constructor scales raw
 * distances, forces and radii by Consts.World.Scale. The copy constructor builds a start or end
 * stage from an existing one, reusing its already scaled values and rewriting the per-line
 * settings. Both chain to a private constructor that stores the shared unscaled fields and chooses
 * RegularHealthPointType. Both finish by calling Init to derive MinPointDistanceHalf.
 */
using System;
using System.Collections.Generic;

public class Stage
{
    public readonly int StepCount;
    private readonly WaypointType RegularHealthPointType;
    public readonly WaypointType[] RegularPointTypes;
    public readonly WaypointDistanceRange MainLineDistance;
    public readonly WaypointDistanceRange AuxiliaryLineDistance;
    public readonly WaypointDistanceRange SecureLineDistance;
    public readonly int MinPointDistance;
    public readonly int DistanceBetweenLines;
    public readonly ObjectSettings[] ObjectFrequencies;
    public readonly KeyValuePair<int, int>[] PointRadiusFrequencies;
    public readonly int RegularPointRadius;
    public readonly WaypointSettings[] PointStyleFrequencies;
    public readonly WaypointType StartPointType;
    public readonly int PushOutMinForce;
    public readonly int PushOutMaxForce;
    public readonly Dictionary<int, LineSettings> LineSettings;
    public readonly Range<int> YMovementPerStep;
    public readonly bool IsStartEndStage;

    /// <summary>
    /// The chained constructor runs first, so RegularHealthPointType is ready when the level-end
    /// settings for key 2 are built below. At a level end no point styles or objects are passed on.
    /// </summary>
    public Stage(Stage original, int stepCount, bool isLevelEnd, bool isMainOnly) : this(
        stepCount,
        original.IsMusicBeatOff,
        original.RegularPointTypes,
        isLevelEnd ? new WaypointSettings[0] : original.PointStyleFrequencies,
        isLevelEnd ? new ObjectSettings[0] : original.ObjectFrequencies,
        original.MainLineDistance,
        original.AuxiliaryLineDistance,
        original.SecureLineDistance,
        original.StartPointType
    )
    {
        IsStartEndStage = true;
        // These values come from a stage that already scaled them, so they are copied without
        // scaling again.
        RegularPointRadius = original.RegularPointRadius;
        PointRadiusFrequencies = original.PointRadiusFrequencies;
        MinPointDistance = original.MinPointDistance;
        DistanceBetweenLines = original.DistanceBetweenLines;
        PushOutMinForce = original.PushOutMinForce;
        PushOutMaxForce = original.PushOutMaxForce;
        YMovementPerStep = original.YMovementPerStep;
        LineSettings = new Dictionary<int, LineSettings>();
        if (isLevelEnd)
        {
            LineSettings[2] = new LineSettings(0, WaypointStyle.Regular, RegularHealthPointType, false);
        }
        // Keys 0 and 4 are always emptied, and keys 1 and 3 as well in main-only mode. The
        // global:: prefix is needed because inside Stage the name LineSettings binds to the
        // dictionary field, which has no Empty member.
        LineSettings[0] = global::LineSettings.Empty;
        LineSettings[4] = global::LineSettings.Empty;
        if (isMainOnly)
        {
            LineSettings[1] = global::LineSettings.Empty;
            LineSettings[3] = global::LineSettings.Empty;
        }
        else
        {
            // Keys already set above are skipped. At a level end only Disabled or Empty lines are
            // copied. Otherwise every line is copied except key 2 when it is Disabled or Empty.
            // Example: a normal stage whose key 2 is Disabled ends up with no key 2 entry at all.
            foreach (var line in original.LineSettings)
            {
                if (LineSettings.ContainsKey(line.Key))
                {
                    continue;
                }
                if (isLevelEnd)
                {
                    if (line.Value.Style == WaypointStyle.Disabled ||
                        line.Value.Style == WaypointStyle.Empty)
                    {
                        LineSettings.Add(line.Key, line.Value);
                    }
                }
                else if (line.Key != 2 ||
                    (line.Value.Style != WaypointStyle.Disabled && line.Value.Style != WaypointStyle.Empty))
                {
                    LineSettings.Add(line.Key, line.Value);
                }
            }
        }
        Init();
    }

    public Stage(
        int stepCount,
        bool isMusicBeatOff,
        WaypointType[] regularPointTypes,
        WaypointSettings[] pointStyleFrequencies,
        int regularPointRadius,
        KeyValuePair<int, int>[] pointRadiusFrequencies,
        ObjectSettings[] objectFrequencies,
        WaypointDistanceRange mainLineDistance,
        WaypointDistanceRange auxiliaryLineDistance,
        WaypointDistanceRange secureLineDistance,
        int minPointDistance,
        int distanceBetweenLines,
        int pushOutMinForce,
        int pushOutMaxForce,
        Dictionary<int, LineSettings> lineSettings,
        Range<int> yMovementPerStep,
        WaypointType startPointType = null) : this(
        stepCount,
        isMusicBeatOff,
        regularPointTypes,
        pointStyleFrequencies,
        objectFrequencies,
        mainLineDistance,
        auxiliaryLineDistance,
        secureLineDistance,
        startPointType)
    {
        RegularPointRadius = (int)(regularPointRadius * Consts.World.Scale);
        // Each radius key is scaled to world units, while its frequency value is kept as given.
        PointRadiusFrequencies = new KeyValuePair<int, int>[pointRadiusFrequencies.Length];
        for (int i = 0; i < pointRadiusFrequencies.Length; i++)
        {
            var p = pointRadiusFrequencies[i];
            PointRadiusFrequencies[i] = new KeyValuePair<int, int>((int)(p.Key * Consts.World.Scale), p.Value);
        }
        MinPointDistance = (int)(minPointDistance * Consts.World.Scale);
        DistanceBetweenLines = (int)(distanceBetweenLines * Consts.World.Scale);
        PushOutMinForce = (int)(pushOutMinForce * Consts.World.Scale);
        PushOutMaxForce = (int)(pushOutMaxForce * Consts.World.Scale);
        // A null movement range stays null rather than being scaled.
        if (yMovementPerStep != null)
        {
            YMovementPerStep = new Range<int>((int)(yMovementPerStep.Min * Consts.World.Scale), (int)(yMovementPerStep.Max * Consts.World.Scale));
        }
        else
        {
            YMovementPerStep = null;
        }
        LineSettings = lineSettings;
        // Init runs last because it reads the scaled MinPointDistance.
        Init();
    }

    /// <summary>
    /// The private constructor overwrites this initializer value, and every constructor chains to
    /// it.
    /// </summary>
    public readonly bool IsMusicBeatOff = true;

    private Stage(
        int stepCount,
        bool isMusicBeatOff,
        WaypointType[] regularPointTypes,
        WaypointSettings[] pointStyleFrequencies,
        ObjectSettings[] objectFrequencies,
        WaypointDistanceRange mainLineDistance,
        WaypointDistanceRange auxiliaryLineDistance,
        WaypointDistanceRange secureLineDistance,
        WaypointType startPointType)
    {
        StepCount = stepCount;
        RegularPointTypes = regularPointTypes;
        IsMusicBeatOff = isMusicBeatOff;
        RegularHealthPointType = null;
        // Types are scanned in order. A candidate replaces the current pick when nothing is picked
        // yet, when it is a health point and the pick is not, or when its CatchHealthDelta is
        // larger. An empty array leaves the field null.
        for (int i = 0; i < regularPointTypes.Length; i++)
        {
            if (RegularHealthPointType == null ||
                (regularPointTypes[i].IsHealthPoint && !RegularHealthPointType.IsHealthPoint) ||
                regularPointTypes[i].CatchHealthDelta > RegularHealthPointType.CatchHealthDelta)
            {
                RegularHealthPointType = regularPointTypes[i];
            }
        }
        PointStyleFrequencies = pointStyleFrequencies;
        MainLineDistance = mainLineDistance;
        AuxiliaryLineDistance = auxiliaryLineDistance;
        SecureLineDistance = secureLineDistance;
        ObjectFrequencies = objectFrequencies;
        // A null start type falls back to Consts.Waypoint.StartType.
        StartPointType = startPointType ?? Consts.Waypoint.StartType;
    }

    public int MinPointDistanceHalf { get; private set; }

    private void Init()
    {
        // Integer division: a minimum distance of 25 gives 12.
        MinPointDistanceHalf = MinPointDistance / 2;
    }
}
