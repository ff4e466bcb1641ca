/*
 * A waypoint that cannot be caught and instead pushes the player while the player is inside its
 * trigger sphere: away from the center when IsBlowingOut, toward it otherwise. Radius changes also
 * resize the sphere collider. Trigger callbacks, arriving directly or through a redirector, lead
 * to a force that grows toward the center and to contact reports to the player. Each contact
 * restarts a short timer, and Update counts it down to hide the blow effect once contacts stop.
 */
using System;
using System.Linq;
using UnityEngine;

public abstract class WaypointBlowing: WaypointRegular
{
    /// <summary>
    /// Window in seconds: contacts closer together than this count as one continuing collision.
    /// </summary>
    protected const float TimeBetweenCollisionsThreshold = 0.1f;

    public Transform BlowEffectContainer;
    public BlowEffect BlowEffect;
    public tk2dSpriteAnimator BoundsInternalAnimator;

    [NonSerialized]
    private SphereCollider _boundsCollider;
    [NonSerialized]
    private float _lastCollisionTime;
    protected abstract bool IsBlowingOut { get; }
    [NonSerialized]
    protected float _collisionEndTimer;

    /// <summary>
    /// Always reports false and ignores writes.
    /// </summary>
    public override bool IsCatchable { get { return false; } protected set { } }
    public override int Radius {
        get
        {
            return base.Radius;
        }
        set
        {
            base.Radius = value;
            if(Application.isPlaying)
            {
                ConfigureBoundsCollider(value);
            }
        }
    }

    protected override void Start()
    {
        // The blow effect is placed CenterRadius above the center before base.Start computes the
        // radii.
        BlowEffect.transform.ReplaceXYLocal(0, CenterRadius);
        base.Start();
    }

    public override void Configure(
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
        base.Configure(style, type, radius, line, lineIndex, isPlateau, levelIndex, stage, level, pos, direction, rotationSpeed, settings);
        // Runs after base.Configure because Type is assigned there.
        BoundsInternalAnimator.ClipFps = Type.BlowFps;
    }

    public override void Enable(bool immediate)
    {
        base.Enable(immediate);
        BlowEffect.Reset();
        BlowEffect.gameObject.SetActive(false);
        // -1 marks that no contact has happened since enabling, so the next contact is reported as
        // a first hit.
        _lastCollisionTime = -1;
        if (_boundsCollider != null)
        {
            _boundsCollider.enabled = true;
        }
        BoundsContainer.SetActive(true);
        BoundsInternalAnimator.Play(IsBlowingOut ? "BlowingOutIdle" : "BlowingInIdle", true);
        BlowEffect.IsForward = IsBlowingOut;
        Lightning.gameObject.SetActive(true);
        Lightning.Play("Idle", true);
        _collisionEndTimer = 0;
    }

    public override void Catch(Vector2 directionFromPlayer) { }

    public override bool Disable(bool immediate)
    {
        bool disabled = base.Disable(immediate);
        // The collider and lightning are switched off only when the base Disable reports a change
        // and the bounds are still shown.
        if(!disabled || !BoundsContainer.activeSelf)
        {
            return disabled;
        }
        DisableCollider();
        if (immediate)
        {
            Lightning.gameObject.SetActive(false);
        }
        else
        {
            StopLightning();
        }

        return disabled;
    }

    public void OnTriggerEnter(Collider other)
    {
        HandleCollision(other);
    }

    public void OnTriggerStay(Collider other)
    {
        HandleCollision(other);
    }

    protected override int GetActualRadius()
    {
        return (int)BoundsInternal.GetBoundsNotScaled().extents.x;
    }

    protected virtual void DisableCollider()
    {
        if (_boundsCollider != null)
        {
            _boundsCollider.enabled = false;
        }
    }

    protected virtual void ConfigureBoundsCollider(int radius)
    {
        if (_boundsCollider == null)
        {
            _boundsCollider = gameObject.AddComponent<SphereCollider>();
            _boundsCollider.isTrigger = true;
            // Created once. The center is shifted along z by the depth difference to the player at
            // creation time, so the sphere lies in the player's plane.
            _boundsCollider.center = new Vector3(0, 0, Game.Player.transform.position.z - transform.position.z);
        }
        _boundsCollider.radius = radius;
    }

    private void HandleCollision(Collider other)
    {
        // Only the player's own rigidbody triggers the push.
        if (other.attachedRigidbody != Game.Player.rigidbody)
        {
            return;
        }
        HandleCollisionWithPlayer();
    }

    protected virtual void HandleCollisionWithPlayer()
    {
        var directedVector = IsBlowingOut ? 
            (Vector2)Game.Player.transform.localPosition - (Vector2)transform.localPosition
            : (Vector2)transform.localPosition - (Vector2)Game.Player.transform.localPosition;
        // Distance is capped at Radius, so distanceRelation runs from 1 at the center to 0 at the
        // edge. Example: Radius 200 and the player 50 away give 0.75, and a BlowForce of 10 to 30
        // then gives a force of 25.
        var distanceToPlayer = Math.Min(directedVector.magnitude, Radius);
        var distanceRelation = 1 - distanceToPlayer / Radius;
        var force = Mathf.Lerp(Type.BlowForce.Min, Type.BlowForce.Max, distanceRelation);
        // The direction is normalized by the distance. At exactly zero distance no force is
        // applied, which avoids dividing by zero.
        Game.Player.rigidbody.AddForce(distanceToPlayer > 0 ? directedVector / distanceToPlayer * force : Vector2.zero);
        AffectPlayer(distanceRelation);
    }

    protected virtual void AffectPlayer(float forcePrecent)
    {
        _collisionEndTimer = TimeBetweenCollisionsThreshold;

        float now = Time.realtimeSinceStartup;
        // The first contact is reported with zero time and the first-hit flag. Later contacts are
        // reported with the gap in seconds only when it is positive and under the threshold.
        // Contacts at 5.00 and 5.02 report 0.02, while a gap of 0.3 only updates the timestamp.
        if (_lastCollisionTime == -1)
        {
            Game.Player.CollideWithPoint(this, 0, true);
        }
        else
        {
            var difference = now - _lastCollisionTime;
            if (difference > 0 && difference < TimeBetweenCollisionsThreshold)
            {
                Game.Player.CollideWithPoint(this, difference, false);
            }
        }
        _lastCollisionTime = now;

        var vector = (Vector2)(Game.Player.transform.localPosition - transform.localPosition);
        BlowEffect.Show(forcePrecent);
        // Turns the effect container to point along the vector from the waypoint to the player.
        BlowEffectContainer.LookAt(BlowEffectContainer.position + Vector3.forward, vector);
    }
    

    protected virtual void Update()
    {
        if(_collisionEndTimer > 0)
        {
            // Once no contact has refreshed the timer for the threshold time, the collision counts
            // as ended.
            _collisionEndTimer -= Time.deltaTime;
            if (_collisionEndTimer <= 0)
            {
                OnCollisionEnded();
            }
        }
        
    }

    protected virtual void OnCollisionEnded()
    {
        BlowEffect.Hide();
    }
    
}
