/*
 * Implements a blowing-out waypoint whose push acts along the direction supplied by Rotator. It
 * uses a separate Colliders child that Enable switches on and DisableCollider switches off.
 * Configure, Enable and Disable forward to the rotator in step with the base lifecycle. On player
 * contact, both the push strength and the value passed to AffectPlayer grow as the player gets
 * closer to the centre.
 */
using UnityEngine;
using System;


public class WaypointBlowingOutSector : WaypointBlowingOut
{
    #region Pseudo-Constants

    #endregion

    #region Static Pseudo-Readonly

    #endregion

    #region Editor Vars

    public Transform Colliders;
    public SphereCollider CenterCollider;
    public WaypointRotator Rotator;

    #endregion

    #region Variables

    [NonSerialized]
    private int _centerColliderInitialRadius;
    [NonSerialized]
    private float _lastCollisionTime;

    #endregion

    #region Properties

    public override WaypointStyle Style { get { return WaypointStyle.BlowingOutSector; } }

    #endregion

    #region Behaviour Functions

    protected override void Start()
    {
        base.Start();

        // Moves the collider root onto the player's depth so its 3D colliders can meet the player
        // even though the waypoint sits at another z.
        Vector3 v = Colliders.position;
        v.z = Game.Player.transform.position.z;
        Colliders.position = v;
    }

    public override void Enable(bool immediate)
    {
        base.Enable(immediate);

        Colliders.gameObject.SetActive(true);
        BoundsInternalAnimator.Play("BlowingOutSectorIdle", true);
        Rotator.Enable();
    }

    public override void Configure(WaypointStyle style,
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
        base.Configure(style, type, radius, line, lineIndex, isPlateau, levelIndex, stage, level, pos, direction, rotationSpeed, settings);
        Rotator.Configure();
    }

    public override bool Disable(bool immediate)
    {
        // Stops the rotator before the base disable runs.
        Rotator.Disable();
        return base.Disable(immediate);
    }

    protected override int GetActualRadius()
    {
        // Radius is taken as the full unscaled sprite height, not half of it.
        return (int)BoundsInternal.GetBoundsNotScaled().size.y;
    }

    protected override void ConfigureBoundsCollider(int radius)
    {
        // Only x and y are scaled, and z stays 1, so the depth alignment made in Start is kept.
        float scale = RadiusScale * Consts.World.Scale;
        Colliders.localScale = new Vector3(scale, scale, 1f);

        // Zero means not yet captured, so the prefab radius is recorded once on the first
        // configure and later calls leave it alone.
        if (_centerColliderInitialRadius == 0) { _centerColliderInitialRadius = (int)CenterCollider.radius; }
    }

    protected override void DisableCollider()
    {
        Colliders.gameObject.SetActive(false);
    }

    protected override void HandleCollisionWithPlayer()
    {
        float realTime = Time.realtimeSinceStartup;
        // Uses real time so the time scale has no effect, and allows at most one push per fixed
        // step even if contact is reported more often.
        if (realTime - _lastCollisionTime < Time.fixedDeltaTime) { return; }

        _lastCollisionTime = realTime;
        // Clamping the distance to Radius keeps distanceLerp within 0..1. With Radius 100, a
        // player 25 away gives 0.75, and at 100 or beyond gives 0.
        float distance = Math.Min(((Vector2)Game.Player.transform.localPosition - (Vector2)transform.localPosition).magnitude, Radius);
        float distanceLerp = 1f - (distance / Radius);
        // For example, with BlowForce Min 10 and Max 50, a distanceLerp of 0.75 gives a force of
        // 40. At the edge the force is 10, and near the centre it approaches 50.
        float forceLerp = Mathf.Lerp(Type.BlowForce.Min, Type.BlowForce.Max, distanceLerp);

        Game.Player.rigidbody.AddForce(Rotator.GetDirection() * forceLerp);
        AffectPlayer(distanceLerp);
    }

    #endregion
}
