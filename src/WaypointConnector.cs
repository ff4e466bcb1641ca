/*
 * A non-catchable placeholder waypoint with zero centre radius whose connector point is its own
 * local position. Enable, Disable, Catch and Init do nothing, with Disable and Init reporting
 * false, and Radius is only stored.
 */
using UnityEngine;
using System;


public class WaypointConnector : Waypoint
{
    #region Pseudo-Constants

    #endregion

    #region Static Pseudo-Readonly

    #endregion

    #region Variables

    [NonSerialized]
    private int _radius;

    #endregion

    #region Properties

    public override WaypointStyle Style { get { return WaypointStyle.Connector; } }

    public override int CenterRadius { get { return 0; } }

    /// <summary>
    /// The setter discards its value, so nothing can make this waypoint catchable.
    /// </summary>
    public override bool IsCatchable { get { return false; } protected set {} }

    public override int Radius { get { return _radius; } set { _radius = value; } }

    #endregion

    #region Behaviour Functions

    public override Vector2 GetConnectorPosition(bool forceRecalculation = false)
    {
        return (Vector2)transform.localPosition;
    }

    public override bool Disable(bool immediate)
    {
        return false;
    }

    public override void Enable(bool immediate)
    {}

    public override void Catch(Vector2 directionFromPlayer)
    {}

    public override bool Init()
    {
        return false;
    }

    #endregion
}
