/*
 * Negative object that costs 60 health, pushes the player with a force of -9000 before scaling,
 * gives no score and has an active time of 8. It adds one trigger capsule the first time
 * UpdateCollider runs and resizes that capsule on later calls where createOnly is false. Every
 * jellyfish shares one speed-settings instance, built by the first Start to run.
 */
using UnityEngine;

/// <summary>
/// Class that describes Jellyfish behaviour.
/// </summary>
public class Jellyfish : NegativeObject
{
    #region NegativeObject implementation
  
    public override ObjectType Type
    {
        get
        {
            return ObjectType.Jellyfish;
        }
    }

    public override int HealthDelta
    {
        get
        {
            return -60;
        }
    }

    public override float PlayerCollisionForceNonScaled
    {
        get
        {
            return -9000;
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
        if (_boundsCollider == null)
        {
            var boundsCollider = gameObject.AddComponent<CapsuleCollider>();
            boundsCollider.isTrigger = true;

            this._boundsCollider = boundsCollider;
        }

        if (!createOnly)
        {
            // UpdateInitialSize runs first so that the sizes below use a current
            // _initialHalfHeight.
            UpdateInitialSize();

            var capsuleCollider = (CapsuleCollider)this._boundsCollider;
            // The center moves left by three world-scale units per settings scale, and in z onto
            // the player's plane; e.g. world scale 2 and settings scale 1.5 give x = -9.
            capsuleCollider.center = new Vector3((int)(-Consts.World.Scale * 3 * this.Settings.Scale), 0, Game.Player.transform.position.z - this.transform.position.z);
            capsuleCollider.radius = (int)(GetHalfWidth(this.Settings) * 0.95f);
            // All three values are truncated to int; e.g. an initial half height of 40 at scale 1
            // gives a height of 68.
            capsuleCollider.height = (int)(_initialHalfHeight * 2 * 0.85f * this.Settings.Scale);
        }
    }

    /// <summary>
    /// Stays null until the first Jellyfish Start runs, so SpeedSettings returns null before that.
    /// </summary>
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
            return 8;
        }
    }

    #endregion

    #region CachedBehavior implementation

    protected override void Start()
    {
        base.Start();

        if (_speedSettings == null)
        {
            _speedSettings = new PlayerSpeedSettings(true, 1, 0.5f, 0.6f, 0.7f);
        }
    }

    #endregion
}
