/*
 * Wind-blowing negative object that costs 70 health, with a player collision force of -6000 before
 * scaling and no score. Besides the base body sphere, it adds a horizontal trigger capsule near
 * its top. UpdateCollider sizes both colliders, then places and scales its Wind child. Start
 * points the wind downward with a force range scaled by the world scale, and the capsule is
 * switched together with the other colliders.
 */
using UnityEngine;

/// <summary>
/// Class that describes spider behaviour.
/// </summary>
public class Spider : WindObject
{
    #region NegativeObject implementation
  
    private CapsuleCollider _propellerCollider;

    public override ObjectType Type
    {
        get
        {
            return ObjectType.Spider;
        }
    }

    public override int HealthDelta
    {
        get
        {
            return -70;
        }
    }

    public override float PlayerCollisionForceNonScaled
    {
        get
        {
            return -6000;
        }
    }

    public override int Score
    {
        get
        {
            return 0;
        }
    }

    protected override void DisableColliders()
    {
        base.DisableColliders();

        // Relies on UpdateCollider having already created the capsule.
        this._propellerCollider.enabled = false;
    }

    protected override void EnableColliders()
    {
        base.EnableColliders();

        if (this._propellerCollider != null)
        {
            this._propellerCollider.enabled = true;
        }
    }

    protected override void UpdateCollider(bool createOnly)
    {
        base.UpdateCollider(createOnly);

        if (_propellerCollider == null)
        {
            _propellerCollider = gameObject.AddComponent<CapsuleCollider>();
            _propellerCollider.isTrigger = true;
            // X axis
            _propellerCollider.direction = 0;
        }

        if (!createOnly)
        {
            UpdateInitialSize();

            var halfWidth = GetHalfWidth(this.Settings);
            var halfHeight = (int)(this._initialHalfHeight * this.Settings.Scale);
           
            // E.g. with world and settings scale 1, the radius is 15; with a half height of 60,
            // yCenter is 60 - 15 - 7 = 38, so the capsule top sits 7 units below the sprite top.
            this._propellerCollider.radius = (int)(Consts.World.Scale * 15 * this.Settings.Scale);
            this._propellerCollider.height = 2 * halfWidth;
            var yCenter = (int)(halfHeight - _propellerCollider.radius - Consts.World.Scale * 7 * this.Settings.Scale);
            this._propellerCollider.center = new Vector3(0, yCenter, Game.Player.transform.position.z - this.transform.position.z);

            var bodyCollider = (SphereCollider)this._boundsCollider;
            // Shrinks the radius that base.UpdateCollider left to 40%, and moves the sphere 18
            // scaled units down.
            bodyCollider.radius *= 0.4f;
            bodyCollider.center = new Vector3(0, (int)(-18 * Consts.World.Scale * this.Settings.Scale), Game.Player.transform.position.z - this.transform.position.z);

            this.Wind.transform.ReplaceXYLocal((int)(halfWidth * 0.025f), (int)(halfHeight * 0.53f));
            this.Wind.BlowEffect.transform.ReplaceXYLocal(0, (int)(30 * Consts.World.Scale * this.Settings.Scale));
            // Setting Wind.Scale last also reapplies the wind's collider scale and recomputes its
            // zone size.
            this.Wind.Scale = this.Settings.Scale;
        }
    }

    #endregion

    #region CachedBehavior implementation

    protected override void Start()
    {
        base.Start();

        this.Wind.Direction = -Vector2.up;
        // If Wind's own Start has not run yet, the offset is only stored; Wind.Start applies it
        // when it sets ColliderScale.
        this.Wind.ColliderOffset = new Vector2(0, this.Wind.Animator.Sprite.GetBoundsNotScaled().extents.y);
        // E.g. world scale 1 gives a force range of 1000 to 3500.
        this.Wind.Force = new Range<int>((int)(1000 * Consts.World.Scale), (int)(3500 * Consts.World.Scale));
        this.Wind.BlowEffect.IsForward = false;
    }

    #endregion
}
