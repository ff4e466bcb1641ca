/// <summary>
/// A blowing waypoint that reports IsBlowingOut as true. When the base class signals that a
/// collision has ended, it disables itself without the immediate path and then calls Leave.
/// </summary>
public class WaypointBlowingOut : WaypointBlowing
{
    #region Pseudo-Constants

    #endregion

    #region Static Pseudo-Readonly

    #endregion

    #region Vars

    #endregion

    #region Properties

    public override WaypointStyle Style { get { return WaypointStyle.BlowingOut; } }

    protected override bool IsBlowingOut { get { return true; } }

    #endregion

    #region Behaviour Functions

    protected override void OnCollisionEnded()
    {
        base.OnCollisionEnded();
        Disable(false);
        Leave();
    }

    #endregion
}
