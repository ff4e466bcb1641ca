/*
 * Negative object that costs 80 health, with a player collision force of -50000 and an object
 * collision force of 9000 before scaling, no score and an active time of 0.2. Its offset radius
 * and its trigger capsule are sized from the sprite's initial half height and the settings scale.
 * Its speed settings are one static instance, built by the first Start to run.
 */
using System;
using UnityEngine;

/// <summary>
/// Class that describe Salamander object behaviour.
/// </summary>
public class Salamander : NegativeObject
{
    [NonSerialized]
    private int _offsetRadius;

    #region NegativeObject implementation

    public override ObjectType Type
    {
        get
        {
            return ObjectType.Salamander;
        }
    }

    public override int HealthDelta
    {
        get
        {
            return -80;
        }
    }

    public override float PlayerCollisionForceNonScaled
    {
        get
        {
            return -50000;
        }
    }

    public override float ObjectCollisionForceNonScaled
    {
        get
        {
            return 9000;
        }
    }

    public override int Score
    {
        get
        {
            return 0;
        }
    }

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

    public override int GetOffsetRadius(ObjectSettings settings)
    {
        UpdateInitialSize();
        // UpdateInitialSize runs first; e.g. initial half height 40 at scale 1.5 gives 60 plus the
        // negative-object offset length.
        return (int)(_initialHalfHeight  * settings.Scale) + Consts.WorldObject.NegativeObjectOffsetLength;
    }

    protected override void UpdateCollider(bool createOnly)
    {
        if (_boundsCollider == null)
        {
            var boundsCollider = gameObject.AddComponent<CapsuleCollider>();
            boundsCollider.isTrigger = true;
            // The center is set only when the capsule is created, so the z offset uses the player
            // and object positions at that moment.
            boundsCollider.center = new Vector3(0, 0, Game.Player.transform.position.z - this.transform.position.z);

            this._boundsCollider = boundsCollider;
        }

        if (!createOnly)
        {
            UpdateInitialSize();

            var capsuleCollider = (CapsuleCollider)this._boundsCollider;
            // Unlike in Jellyfish, radius and height stay floats; e.g. a half width of 50 gives a
            // radius of 30.
            capsuleCollider.radius = GetHalfWidth(this.Settings) * 0.6f;
            capsuleCollider.height = _initialHalfHeight * 2 * 0.85f * this.Settings.Scale;
        }
    }

    #endregion

    #region CachedBehavior implementation

    private static PlayerSpeedSettings _speedSettings = null;

    protected override void Start()
    {
        base.Start();

        if (_speedSettings == null)
        {
            _speedSettings = new PlayerSpeedSettings(true, 2, 0.6f, 0.7f, 0.8f);
        }
    }

    #endregion
}
