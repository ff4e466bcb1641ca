/*
 * Negative object that costs 100 health, with a player collision force of -80000 and an object
 * collision force of 12000 before scaling, no score and an active time of 0.2. It shrinks the base
 * body sphere and shares one speed-settings instance, built by the first Start to run.
 */
using UnityEngine;

public class Swarm : NegativeObject
{
    #region NegativeObject implementation
  
    public override ObjectType Type
    {
        get
        {
            return ObjectType.Swarm;
        }
    }

    public override int HealthDelta
    {
        get
        {
            return -100;
        }
    }

    public override float PlayerCollisionForceNonScaled
    {
        get
        {
            return -80000;
        }
    }

    public override float ObjectCollisionForceNonScaled
    {
        get
        {
            return 12000;
        }
    }

    public override int Score
    {
        get
        {
            return 0;
        }
    }

    protected override void UpdateCollider(bool createOnly)
    {
        base.UpdateCollider(createOnly);

        if (!createOnly)
        {
            var bodyCollider = (SphereCollider)this._boundsCollider;
            // Keeps 80% of the radius the base set; e.g. 50 becomes 40.
            bodyCollider.radius *= 0.8f;
        }
    }

    private static PlayerSpeedSettings _speedSettings = null;

    public override PlayerSpeedSettings SpeedSettings
    {
        get
        {
            return _speedSettings;
        }
    }

    public override float ActiveTime
    {
        get
        {
            return 0.2f;
        }
    }

    #endregion

    #region CachedBehavior implementation

    protected override void Start()
    {
        base.Start();

        if (_speedSettings == null)
        {
            _speedSettings = new PlayerSpeedSettings(true, 2, 0.5f, 0.6f, 0.7f);
        }
    }

    #endregion
}
