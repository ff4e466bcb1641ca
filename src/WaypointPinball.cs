/*
 * Implements a bumper waypoint that cannot be caught. When anything collides with its capsule
 * collider, it disables itself, lights its centre, registers a collision with the player and kicks
 * the player onward along their current velocity. Setting Radius rescales the sprite and collider
 * against reference sizes measured once from the idle sprite and kept in static fields shared by
 * every pinball. Enable restores the idle look and the rotator. Disable switches off the collider
 * and shows the hit animation, either snapped to its end or played out.
 */
using UnityEngine;
using System;


public class WaypointPinball : Waypoint
{
    /// <summary>
    /// Impulse magnitude, applied along the player's current direction of travel.
    /// </summary>
    private const float PushForce = 500f;

    public tk2dSpriteAnimator BoundsInternalAnimator;
    public CapsuleCollider BoundsCollider;
    public WaypointCenterLight CenterLight;
    public WaypointRotator Rotator;
    public ParticleSystem CollisionParticles;

    /// <summary>
    /// Static, so the size measured by the first pinball to initialise serves all later ones.
    /// </summary>
    [NonSerialized]
    private static Vector2 _initialColliderSize = Vector2.zero;
    [NonSerialized]
    private static float _initialRadius = 0f;
    
    public override WaypointStyle Style { get { return WaypointStyle.Pinball; } }

    public override bool IsCatchable { get { return false; } protected set {} }

    public override int Radius
    {
        get { return base.Radius; }
        set
        {
            base.Radius = value;
            // Init runs first so the reference radius exists before the division. For example, an
            // idle sprite 64 high gives _initialRadius 32, so a Radius of 48 gives a scale of 1.5.
            Init();
            float scale = value / _initialRadius;
            BoundsInternalAnimator.Sprite.scale = new Vector3(scale, scale, 1f);
            UpdateColliderSize(scale);
        }
    }

    public override void Enable(bool immediate)
    {
        base.Enable(immediate);

        Rotator.Enable();
        CenterLight.Hide();
        BoundsCollider.enabled = true;
        BoundsInternalAnimator.Play("PinballIdle", true);

        CollisionParticles.Clear(); // It could be active after OnTriggerEnter or OnCollisionEnter, needed for waypoint reset after level restart
        CollisionParticles.gameObject.SetActive(false);
    }
    public override bool Init()
    {
        if (!base.Init()) { return false; }

        // A zero vector marks the reference sizes as not yet measured.
        if (_initialColliderSize == Vector2.zero)
        {
            // Showing frame 0 of the idle clip makes the measured bounds those of the idle sprite.
            BoundsInternalAnimator.PlayFromFrame("PinballIdle", 0);
            _initialColliderSize = (Vector2)BoundsInternalAnimator.Sprite.GetBoundsNotScaled().size;
            _initialRadius = _initialColliderSize.y * 0.5f;
            _initialColliderSize.x *= 0.5f;
            _initialColliderSize.x *= 0.64f;
            // For a 100 by 64 sprite, this gives a collider base radius of 100 × 0.5 × 0.64 = 32,
            // a height of 59.52 and an _initialRadius of 32.
            _initialColliderSize.y *= 0.93f;
        }

        // Offsets the collider in z to the player's depth so the player can hit it.
        BoundsCollider.center = new Vector3(0f, 0f, Game.Player.transform.position.z - BoundsCollider.transform.position.z);
        return true;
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

    public override void Catch(Vector2 directionFromPlayer) { }

    public override bool Disable(bool immediate)
    {
        // The base result is ignored, and this method returns true.
        base.Disable(immediate);

        Rotator.Disable();
        BoundsCollider.enabled = false;

        if (immediate)
        {
            BoundsInternalAnimator.Play("PinballHit", true);
            // On the immediate path, the hit clip is jumped to its last frame and stopped, so the
            // end state shows without animating.
            BoundsInternalAnimator.SetFrame(BoundsInternalAnimator.CurrentClip.frames.Length - 1);
            BoundsInternalAnimator.Stop();
        }
        else
        {
            // On the non-immediate path, the hit clip is not restarted if it is already the
            // current clip.
            if (BoundsInternalAnimator.CurrentClip == null || BoundsInternalAnimator.CurrentClip.name != "PinballHit")
            {
                BoundsInternalAnimator.Play("PinballHit", true);
            }
        }
        return true;
    }

    #region Collider Events

    public void OnCollisionEnter(Collision collision)
    {
        // Any collision sets this off, not only the player's.
        Disable(false);
        CenterLight.Show(Type.LightColor);
        Game.Player.CollideWithPoint(this, 0f, true);
        // Normalising the current velocity keeps the push direction, and a zero velocity yields no
        // push.
        Vector3 direction = Game.Player.rigidbody.velocity.normalized;
        Game.Player.rigidbody.AddForce(direction * PushForce, ForceMode.Impulse);

        CollisionParticles.gameObject.SetActive(true);
        // Clearing before Play restarts the burst from nothing.
        CollisionParticles.Clear();
        CollisionParticles.Play();
    }

    #endregion

    #region Private Functions

    private void UpdateColliderSize(float scale)
    {
        BoundsCollider.radius = _initialColliderSize.x * scale;
        BoundsCollider.height = _initialColliderSize.y * scale;
    }

    #endregion
}
