// World.WaypointPrefabs is indexed by this order.
public enum WaypointStyle
{
    Regular,
    Rotating,
    Sector,
    Sticky,
    Disappearing,
    BlowingOut,
    BlowingOutSector,
    BlowingIn,
    Pinball,
    Railway,
    Disabled,
    Empty,
    Connector,
    Portal,
    LevelCompleteState
}
