/*
 * Implements a level-exit waypoint that can be neither caught nor disabled. A trigger sphere it
 * adds to itself detects the player. The player is then frozen, the level is completed, and the
 * player spirals into the portal centre while the result window shows. Radius changes resize that
 * trigger, and Update spins the bounds visuals at a fixed rate. The spiral coroutine runs on the
 * Game instance and takes an increasing index, so a newer pull makes an older one stop.
 */
using UnityEngine;
using System;
using System.Collections;


public class WaypointPortal : WaypointRegular
{
    /// <summary>
    /// Degrees per second, and negative so the angle decreases each frame.
    /// </summary>
    private const int PortalRotationSpeed = -100;

    [NonSerialized]
    private SphereCollider _boundsCollider;
    [NonSerialized]
    private int _pullCoroutineIndex;
    [NonSerialized]
    private float _startVelocity;
    [NonSerialized]
    private bool _isNewLevelsUnlocked;
    [NonSerialized]
    private bool _isReviveReceived;
    [NonSerialized]
    private Vector3 _angle = Vector3.zero;

    public override bool IsCatchable { get { return false; } protected set {} }

    public override int Radius
    {
        get { return base.Radius; }
        set
        {
            base.Radius = value;
            ConfigureBoundsCollider(value);
        }
    }

    public override WaypointStyle Style { get { return WaypointStyle.Portal; } }

    protected override void Start()
    {
        // Activated before base.Start runs.
        BoundsContainer.SetActive(true); // When color swapped, the container could be disabled
        Lightning.gameObject.SetActive(false);
        Center.gameObject.SetActive(false);
        base.Start();
    }

    public override bool Disable(bool immediate)
    {
        return false;
    }

    public override void Enable(bool immediate)
    {
        // Only re-enables a collider that an earlier Radius assignment created.
        if (_boundsCollider != null) { _boundsCollider.enabled = true; } // Used for waypoint reset after level restart
    }

    protected override int GetActualRadius()
    {
        // The radius is half the unscaled sprite width.
        return (int)BoundsInternal.GetBoundsNotScaled().extents.x;
    }

    public override void Catch(Vector2 directionFromPlayer)
    {}

    protected virtual void ConfigureBoundsCollider(int radius)
    {
        // Created lazily on the first Radius assignment as a trigger, with its centre offset in z
        // to the player's depth.
        if (_boundsCollider == null)
        {
            _boundsCollider = gameObject.AddComponent<SphereCollider>();
            _boundsCollider.isTrigger = true;
            _boundsCollider.center = new Vector3(0f, 0f, Game.Player.transform.position.z - transform.position.z);
        }
        _boundsCollider.radius = radius;
    }

    #region Behaviour Functions

    void Update()
    {
        _angle.z += Time.deltaTime * PortalRotationSpeed;
        // Wraps the angle so it stays within -360..0 rather than growing without bound.
        if (_angle.z <= -360f) { _angle.z += 360f; }
        BoundsContainer.transform.localEulerAngles = _angle;
    }

    #endregion

    #region Collider Events

    void OnTriggerEnter(Collider other)
    {
        HandleCollision(other);
    }

    #endregion

    #region Private Functions

    private void HandleCollision(Collider other)
    {
        // The planar speed is saved before the velocity is zeroed, because the pull's angular
        // speed depends on it.
        _startVelocity = ((Vector2)Game.Player.rigidbody.velocity).magnitude;
        _boundsCollider.enabled = false;
        Game.Player.rigidbody.velocity = Vector3.zero;
        // Kinematic stops physics moving the player while the coroutine places them directly, and
        // the collider is already off so the trigger cannot fire again.
        Game.Player.rigidbody.isKinematic = true;

        // The out values are stored in fields for the result window that the coroutine shows.
        Game.Player.CompleteLevel(true, out _isNewLevelsUnlocked, out _isReviveReceived);

        // Runs on Game.Instance, so the pull does not depend on this waypoint's object staying
        // active.
        Game.Instance.StartCoroutine(PlayerPullToCenterCoroutine());
    }

    #endregion

    #region Coroutines

    private IEnumerator PlayerPullToCenterCoroutine()
    {
        // Claims a new index, so any earlier pull quits at its next check.
        int coroutineIndex = ++_pullCoroutineIndex;

        float phase = 0f;
        float radiusLerp = 0f;
        Vector2 pointPos = (Vector2)transform.localPosition;

        Vector2 direction = pointPos - (Vector2)Game.Player.transform.localPosition;
        float startRadius = direction.magnitude;
        // Angular speed is linear speed over radius, in radians per second, scaled by 0.9 with
        // speed floored at 50. For example, a speed of 200 at radius 100 gives 1.8, and a speed of
        // 20 at radius 100 gives 50 / 100 × 0.9 = 0.45.
        float rotationSpeed = Mathf.Max(_startVelocity, 50f) / startRadius * 0.9f;
        float startPhase = direction.Angle(-Vector2.right) * Mathf.Deg2Rad;

        LevelResultWindow.Instance.Show(true, _isNewLevelsUnlocked, _isReviveReceived, 2f);
        while (radiusLerp < 1f && _pullCoroutineIndex == coroutineIndex)
        {
            phase += (Time.deltaTime * rotationSpeed);
            // Radius progress grows by 0.5 per second, so the spiral takes two seconds.
            radiusLerp += (Time.deltaTime * 0.5f);
            // The radius eases from its starting value down to zero as progress runs 0 to 1.
            float radius = Mathfx.Sinerp(startRadius, 0f, radiusLerp);
            // The phase is subtracted from the start angle, so the orbit turns toward decreasing
            // angle while shrinking onto the centre.
            Game.Player.transform.ReplaceXYLocal(pointPos.x + radius * Mathf.Cos(-phase + startPhase), pointPos.y + radius * Mathf.Sin(-phase + startPhase));

            yield return null;
        }

        // The player is hidden only if no newer pull took over.
        if (_pullCoroutineIndex == coroutineIndex) { Game.Player.gameObject.SetActive(false); }
    }

    #endregion
}
