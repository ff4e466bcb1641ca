/*
 * Implements a launcher waypoint that cannot be caught. When the airborne player enters its
 * capsule trigger, the player becomes kinematic and is moved from the entry point to a point one
 * Radius away along the rotator's direction. The player is then released with an impulse along
 * that direction, and the waypoint disables itself. Each coroutine run takes an index, so Enable
 * or a newer run stops an older one. _isPushingPlayer and _movementLerp let OnEnable resume an
 * interrupted move. Radius scaling uses static reference sizes measured once from the idle sprite.
 */
using UnityEngine;
using System;
using System.Collections;


public class WaypointRailway : Waypoint
{
    /// <summary>
    /// Progress added per second, so a full move takes 0.3 seconds.
    /// </summary>
    private const float MoveSpeed = 1 / 0.3f;
    private const float PushForce = 1000f;

    public tk2dSpriteAnimator BoundsInternalAnimator;
    public CapsuleCollider BoundsCollider;
    public WaypointCenterLight CenterLight;
    public WaypointRotator Rotator;
    public ParticleSystem Particles;
    /// <summary>
    /// Maps linear progress to the blend between the start and end positions.
    /// </summary>
    public AnimationCurve SpeedCurve;

    [NonSerialized]
    private int _movementCoroutineIndex;
    [NonSerialized]
    private bool _isPushingPlayer;
    [NonSerialized]
    private float _movementLerp;

    /// <summary>
    /// Static, so these values are shared by every railway waypoint.
    /// </summary>
    [NonSerialized]
    private static Vector2 _initialColliderSize = Vector2.zero;
    [NonSerialized]
    private static float _initialRadius = 0f;

    public override WaypointStyle Style { get { return WaypointStyle.Railway; } }

    public override bool IsCatchable { get { return false; } protected set {} }

    public override int Radius
    {
        get { return base.Radius; }
        set
        {
            base.Radius = value;
            Init();
            // Init runs first so the reference radius exists. For example, an idle sprite 80 high
            // gives 40, so a Radius of 60 gives a scale of 1.5.
            float scale = value / _initialRadius;
            BoundsInternalAnimator.Sprite.scale = new Vector3(scale, scale, 1f);
            UpdateColliderSize(scale);
        }
    }

    public override void Enable(bool immediate)
    {
        base.Enable(immediate);

        // Clearing the flag stops OnEnable from resuming an old move after a reset.
        _isPushingPlayer = false;
        _movementCoroutineIndex++; // In case when coroutine wasn't interrupted, but have to rerun for only visual waypoint changes
        Rotator.Enable();
        CenterLight.Hide();
        BoundsCollider.enabled = true;
        BoundsInternalAnimator.Play("RailwayIdle", true);

        Particles.Clear(); // It could be active after OnTriggerEnter or OnCollisionEnter, needed for waypoint reset after level restart
        Particles.gameObject.SetActive(false);
    }

    public override bool Init()
    {
        if (!base.Init()) { return false; }

        if (_initialColliderSize == Vector2.zero)
        {
            BoundsInternalAnimator.PlayFromFrame("RailwayIdle", 0);
            _initialColliderSize = (Vector2)BoundsInternalAnimator.Sprite.GetBoundsNotScaled().size;
            _initialRadius = _initialColliderSize.y * 0.5f;
            _initialColliderSize.x *= 0.5f;
            // The collider radius is 0.4 of the sprite width, and its height stays the full sprite
            // height.
            _initialColliderSize.x *= 0.8f;
        }

        // Offsets the collider in z to the player's depth so the trigger can meet the player.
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

        _isPushingPlayer = false;
        Rotator.Disable();
        BoundsCollider.enabled = false;
        BoundsInternalAnimator.Play("RailwayDisabled", true);

        // Stops new particles from being emitted without removing those already alive.
        Particles.enableEmission = false;
        return true;
    }

    #region Collider Events

    public void OnTriggerEnter(Collider other)
    {
        // To skip bounds collider
        if (other.attachedRigidbody != Game.Player.rigidbody || Game.Player.State != PlayerState.InAir) { return; }

        // Turned off at once so the trigger fires once per enable.
        BoundsCollider.enabled = false;
        Game.Player.CollideWithPoint(this, 0f, true);
        _isPushingPlayer = true;
        // Runs on this component, so deactivating the object stops it, and OnEnable then resumes
        // the move.
        StartCoroutine(PlayerMovementCoroutine(0f));

        Particles.gameObject.SetActive(true);
        Particles.Clear();
        // The sprite's z angle in degrees is converted to radians and negated to orient the
        // particles.
        Particles.startRotation = -Mathf.Deg2Rad * BoundsInternalAnimator.transform.localEulerAngles.z;
        Particles.enableEmission = true;
        Particles.Simulate(0.2f, true, true); // Game freezes isn't in fullscreen.. so:
        Particles.Play();
    }

    #endregion

    #region Behaviour Functions

    void OnEnable()
    {
        // Resumes from the saved progress. The new run starts from the player's current position
        // and takes a fresh index.
        if (_isPushingPlayer) { StartCoroutine(PlayerMovementCoroutine(_movementLerp)); }
    }

    #endregion

    #region Coroutines

    private IEnumerator PlayerMovementCoroutine(float startLerp)
    {
        // Claims a new index, so any copy already running exits at its next check.
        int coroutineIndex = ++_movementCoroutineIndex;

        yield return null; // For visual waypoint changes, initial blinking effect (before 0.3 seconds), if we move player - we won't see blinking effect on last lines. Remove this if we want to reduce first lines movement

        Game.Player.rigidbody.isKinematic = true;

        Vector2 startPos = (Vector2)Game.Player.transform.localPosition;
        // Without rotation, the end point is fixed once. With rotation, it is recomputed each
        // frame because the rotator's direction keeps changing.
        Vector2 endPos = (RotationSpeed == 0 ? GetPlayerEndPosition() : Vector2.zero);

        _movementLerp = startLerp;
        while (coroutineIndex == _movementCoroutineIndex && _movementLerp < 1f)
        {
            // At 60 frames per second, progress rises by about 0.0167 × 3.33 ≈ 0.056 per frame, so
            // the move takes about 18 frames.
            _movementLerp += (Time.deltaTime * MoveSpeed);

            if (RotationSpeed != 0) { endPos = GetPlayerEndPosition(); }

            Game.Player.transform.ReplaceXYLocal(Vector2.Lerp(startPos, endPos, SpeedCurve.Evaluate(_movementLerp)));

            // There is no yield on the final step, so the release happens in the same frame the
            // player reaches the end.
            if (_movementLerp < 1f) { yield return null; }
        }

        // Only the run that still owns the index releases and launches the player, while
        // superseded runs leave the player alone.
        if (coroutineIndex == _movementCoroutineIndex)
        {
            _isPushingPlayer = false;
            Game.Player.rigidbody.isKinematic = false;
            Game.Player.rigidbody.AddForce(Rotator.GetDirection() * PushForce, ForceMode.Impulse);

            Disable(false);
            CenterLight.Show(Type.LightColor);
        }
    }

    #endregion

    #region Private Functions

    private Vector2 GetPlayerEndPosition()
    {
        // The end point is the centre plus the direction times Radius. For example, a Radius of 50
        // along (1, 0, 0) lands 50 units to the right.
        return (Vector2)(transform.localPosition + Rotator.GetDirection() * Radius);
    }

    private void UpdateColliderSize(float scale)
    {
        BoundsCollider.radius = _initialColliderSize.x * scale;
        BoundsCollider.height = _initialColliderSize.y * scale;
    }

    #endregion
}
