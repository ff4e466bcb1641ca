/*
 * Base for pooled waypoint behaviours. Configure places a waypoint and sets its radius, line and
 * stage. Setting Radius recomputes the catch and push-out radii while playing. Setting Stage
 * derives OffsetRadius from the radius plus half the stage's minimum point distance. Init lays out
 * the stand and cord connector sprites once per instance and fills a connector offset that
 * GetConnectorPosition adds to the local position.
 */
using System;
using UnityEngine;

public abstract class Waypoint : CachedSortedBehaviour
{
    public int PresetDirection;
    public int PresetRotationSpeed;

    public int PresetRadius = 100;
    public tk2dSprite Center;
    public tk2dSprite Stand;
    public tk2dSprite CordConnector;

    /// <summary>
    /// Sentinel meaning no connector position is cached; Reset restores it.
    /// </summary>
    private static readonly Vector2 InvalidConnectorPosition = new Vector2(-999, -999);
    [NonSerialized]
    private Vector2 _lastConnectorPosition = InvalidConnectorPosition;
    [NonSerialized]
    private static Vector2 _connectorOffset = Vector2.zero;
    [NonSerialized]
    private int _radius;
    [NonSerialized]
    private int _centerRadius;
    [NonSerialized]
    private Stage _stage;
    [NonSerialized]
    private int _stageIndex = -1;
    [NonSerialized]
    private bool _isInitialized;
    [NonSerialized]
    private int _connectorRadius;

    public abstract WaypointStyle Style { get; }

    private static Vector2 ConnectorOffset { get { return _connectorOffset; } }

    public int ConnectorRadius {
        get
        {
            // Zero means not yet measured. The connector sprite's unscaled half-height is cached
            // after the first non-zero reading.
            if(_connectorRadius == 0)
            {
                _connectorRadius = (int)CordConnector.GetBoundsNotScaled().extents.y;
            }
            return _connectorRadius;
        }
    }

    public virtual int CenterRadius
    {
        get
        {
            if (_centerRadius == 0)
            {
                _centerRadius =  (int)Center.GetBoundsNotScaled().extents.x;
            }
            return _centerRadius;
        }
    }

    public virtual int Radius
    {
        get
        {
            return _radius;
        }
        set
        {
            _radius = value;
            // Outside play mode only the field changes; Start computes the derived radii later.
            if (Application.isPlaying)
            {
                UpdateRelativeRadiuses();
            }
        }
    }

    public int CatchRadius { get; private set; }
    private int CatchRadiusSquare { get; set; }
    public int PushOutForceRadius { get; private set; }
    public int OffsetRadius { get; private set; }
    public int Direction { get; set; }
    public int RotationSpeed { get; set; }
    public int StageIndex
    {
        get
        {
            return _stageIndex;
        }
        private set
        {
            _stageIndex = value;
        }
    }

    public virtual Stage Stage
    {
        get
        {
            return _stage;
        }
        set
        {
            _stage = value;
            if(value != null)
            {
                ApplyStage(value);
            }
        }
    }

    public Line Line { get; private set; }
    public bool[] HasOutputCord { get; set; }
    public bool HasInputCord { get; set; }
    public bool HasElectricity { get; set; }
    public virtual bool IsCatchable { get; protected set; }
    public int LevelIndex { get; private set; }
    public virtual bool CanInputCord { get { return !IsPlateau; } }
    public virtual bool CanOutputCord { get { return true; } }
    public bool IsPlateau { get; private set; }
    public WaypointType Type { get; set; }

    public virtual Vector2 GetConnectorPosition(bool forceRecalculation = false)
    {
        // Moving the transform does not clear this cache. Pass forceRecalculation or call Reset to
        // pick up a new position.
        if (forceRecalculation || _lastConnectorPosition == InvalidConnectorPosition)
        {
            _lastConnectorPosition = (Vector2)transform.localPosition + ConnectorOffset;
        }
        return _lastConnectorPosition;
    }

    public override void Reset()
    {
        base.Reset();
        // Init does its layout only on the first call per instance, so repeated resets keep it.
        Init();
        _lastConnectorPosition = InvalidConnectorPosition;
        OffsetRadius = 0;
        IsPlateau = false;
        LevelIndex = -1;
        HasOutputCord = null;
        HasInputCord = false;
        HasElectricity = false;
        Direction = -1;
        RotationSpeed = 0;
        Line = null;
        // Assigning null skips ApplyStage, which is why OffsetRadius is cleared explicitly above.
        Stage = null;
        Enable(true);
    }

    public override void ReturnToPool()
    {
        base.ReturnToPool();
        Line = null;
        Stage = null;
    }

    public virtual void Configure(
        WaypointStyle style,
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
        // Radius is set before Stage so that ApplyStage uses the new radius when computing
        // OffsetRadius.
        Radius = radius;
        Type = type;
        Line = line;
        Direction = direction;
        RotationSpeed = rotationSpeed;
        // Every configure gets a fresh array of MaxOutputCords flags, all false.
        HasOutputCord = new bool[Consts.Waypoint.MaxOutputCords];
        LevelIndex = levelIndex;
        IsPlateau = isPlateau;
        Stage = stage;
        transform.localPosition = pos;
        SortPosition = pos.x;
        // Array.IndexOf yields -1 when the stage is not among the level's stages.
        StageIndex = Array.IndexOf(level.Stages, stage);
    }

    private void ApplyStage(Stage stage)
    {
        OffsetRadius = Radius + stage.MinPointDistanceHalf;
    }

    private void UpdateRelativeRadiuses()
    {
        // Example: Radius 50 with a catch zone length of 10 gives CatchRadius 60 and a squared
        // value of 3600. CanCatch compares this with the squared distance, so no square root is
        // needed.
        CatchRadius = Radius + Consts.Waypoint.CatchZoneLength;
        CatchRadiusSquare = CatchRadius * CatchRadius;
        PushOutForceRadius = (int)(Radius * Consts.Waypoint.PushOutForceRadiusPercent);
        if (Stage != null)
        {
            ApplyStage(Stage);
        }
    }

    protected virtual void Start()
    {
        UpdateRelativeRadiuses();
    }

    public virtual void Catch(Vector2 directionFromPlayer)
    {
        Disable(false);
    }

    /// <summary>
    /// Returns true only on the change from catchable to not catchable; a second call returns
    /// false.
    /// </summary>
    public virtual bool Disable(bool immediate)
    {
        if (!IsCatchable)
        {
            return false;
        }
        IsCatchable = false;
        return true;
    }

    public virtual void Enable(bool immediate) { }

    public virtual void Leave() { }

    public virtual bool CanCatch(Vector2 playerPos, Vector2 pointPos)
    {
        return IsCatchable && (playerPos - pointPos).sqrMagnitude <= CatchRadiusSquare;
    }

    public virtual bool Init()
    {
        if (_isInitialized)
        {
            return false;
        }
        _isInitialized = true;
        // The stand's local y is minus CenterRadius plus StandInsetToCenterPixels, which places it
        // relative to the center sprite's lower extent.
        var standPos = new Vector2(0, -CenterRadius + Consts.Waypoint.StandInsetToCenterPixels);
        Stand.transform.ReplaceXYLocal(standPos);

        if (_connectorOffset == Vector2.zero)
        {
            _connectorOffset = new Vector2(
                standPos.x,
                standPos.y - Stand.GetHeight() - ConnectorRadius + Consts.Waypoint.ConnectorInsetToStandPixels
            );
        }

        var connectorPos = standPos;
        // The connector is moved down by the stand's height and its own radius, less an inset.
        connectorPos.y = -Stand.GetHeight() - ConnectorRadius + Consts.Waypoint.ConnectorInsetToStandPixels;
        CordConnector.transform.ReplaceXYLocal(connectorPos);
        return true;
    }
}
