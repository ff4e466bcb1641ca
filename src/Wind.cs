/*
 * Trigger zone that pushes the player along Direction while the player is inside it. Start adds 2
 * more to each wind's local z than the previous wind got, adds a box trigger sized from the
 * unscaled sprite bounds and a kinematic body, and records the sprite's start color. Every trigger
 * enter or stay pushes the player with a force from the Force range and shows the blow effect;
 * Update hides the effect once 0.2 seconds pass without contact. Disable(false) fades the sprite
 * to transparent over 0.5 seconds and then deactivates the object; Reset restores the color and
 * the collider.
 */
using System;
using UnityEngine;

/// <summary>
/// Class that describe pushing blow efect.
/// </summary>
[RequireComponent(typeof(tk2dSpriteAnimator))]
public class Wind : CachedBehaviour
{
    #region Fields

    public BlowEffect BlowEffect;

    #endregion

    #region Properties

    private tk2dSpriteAnimator _animator;

    public tk2dSpriteAnimator Animator
    {
        get
        {
            // The lookup result is cached, and RequireComponent keeps the animator on the same
            // object.
            if (_animator == null)
            {
                _animator = GetComponent<tk2dSpriteAnimator>();
            }
            return _animator;
        }
    }

    private Vector2 _colliderOffset = Vector2.zero;

    public Vector2 ColliderOffset
    {
        get
        {
            return _colliderOffset;
        }
        set
        {
            _colliderOffset = value;
            if (_boundsCollider != null)
            {
                // The offset is multiplied by the collider scale and the sprite scale, and z moves
                // onto the player's plane; before Start creates the collider, the value is only
                // stored.
                _boundsCollider.center = new Vector3(_colliderOffset.x * _colliderScale.x * this.Scale, _colliderOffset.y * _colliderScale.y * this.Scale, Game.Player.transform.position.z - this.transform.position.z);
            }
        }
    }

    private Vector2 _colliderScale = new Vector2(1, 1);

    public Vector2 ColliderScale
    {
        get
        {
            return _colliderScale;
        }
        set
        {
            _colliderScale = value;
            if (_boundsCollider != null)
            {
                // Size is the unscaled sprite size times the collider scale and sprite scale, with
                // depth 1. The offset is then reapplied because it also depends on the scale.
                _boundsCollider.size = new Vector3(_defaultColliderSize.x * _colliderScale.x * this.Scale, _defaultColliderSize.y * _colliderScale.y * this.Scale, 1);
            }
            this.ColliderOffset = _colliderOffset;
        }
    }
    
    public float Scale
    {
        get
        {
            return this.Animator.Sprite.scale.x;
        }

        set
        {
            this.Animator.Sprite.scale = new Vector3(value, value, value);
            // Reapplying collider scale and direction makes the collider and _zoneSize follow the
            // new sprite scale.
            this.ColliderScale = this._colliderScale;
            this.Direction = this._direction;
        }
    }

    /// <summary>
    /// HandleCollision reads Min and Max from this, so it must be set before the player can enter.
    /// </summary>
    public Range<int> Force { get; set; }

    private Vector2 _direction = Vector2.up;

    public Vector2 Direction 
    {
        get
        {
            return _direction;
        }

        set
        {
            _direction = value;

            // _zoneSize is the scaled sprite extent along the push axis: the height when Direction
            // has a y part, otherwise the width.
            if (_direction.y != 0)
            {
                this._zoneSize = (int)this.Animator.Sprite.GetBounds().size.y;
            }
            else
            {
                this._zoneSize = (int)this.Animator.Sprite.GetBounds().size.x;
            }
        }
    }

    #endregion

    #region CachedBehavior overrides

    public override void Reset()
    {
        base.Reset();
        this.BlowEffect.Reset();
        this.BlowEffect.gameObject.SetActive(false);
        // Setting the timer to its limit stops any fade in progress.
        _disappearanceTimer = DisappearanceTime;

        // The first call records the start color; later calls restore it.
        if (!InitColors())
        {
            this.Animator.Sprite.color = _startColor;
        }
        if (_boundsCollider != null)
        {
            this._boundsCollider.enabled = true;
        }
    }

    #endregion

    /// <summary>
    /// Contact counts as ended once no trigger event arrives for this many seconds.
    /// </summary>
    private const float TimeBetweenCollisionsThreshold = 0.2f;
    private const float DisappearanceTime = 0.5f;
    private const int WindZOffset = 2;

    [NonSerialized]
    private float _collisionEndTimer;

    private int _zoneSize;
    private BoxCollider _boundsCollider;

    private Vector2 _defaultColliderSize;

    public void Disable(bool isImmediate)
    {
        // The collider goes off at once; a zero timer starts the fade in Update.
        this._boundsCollider.enabled = false;
        if (isImmediate)
        {
            gameObject.SetActive(false);
        }
        else
        {
            _disappearanceTimer = 0;
        }
    }

    float _disappearanceTimer = 0;
    Color _invisibleColor;

    /// <summary>
    /// Color.clear means the start color has not been recorded yet.
    /// </summary>
    private Color _startColor = Color.clear;

    #region CachedBehavior

    protected virtual void Update()
    {
        if (_disappearanceTimer < DisappearanceTime)
        {
            _disappearanceTimer += Time.deltaTime;
            // E.g. 0.25 seconds into the fade, the color is halfway to transparent.
            Animator.Sprite.color = Color.Lerp(_startColor, _invisibleColor, _disappearanceTimer / DisappearanceTime);
            if (_disappearanceTimer >= DisappearanceTime)
            {
                Disable(true);
            }
        }

        // Each trigger event resets this timer, so it runs out only 0.2 seconds after the last
        // contact.
        if (_collisionEndTimer > 0)
        {
            _collisionEndTimer -= Time.deltaTime;
            if (_collisionEndTimer <= 0)
            {
                OnCollisionEnded();
            }
        }
    }

    /// <summary>
    /// Shared by all winds and only ever increased, so each wind started later sits 2 units further
    /// in z.
    /// </summary>
    private static int _currentZOffset = 0;

    private void Start()
    {
        _currentZOffset += WindZOffset;

        var localPos = this.transform.localPosition;
        localPos.z += _currentZOffset;
        this.transform.localPosition = localPos;

        this._boundsCollider = gameObject.AddComponent<BoxCollider>();
        this._boundsCollider.isTrigger = true;
        // Sets the layer of this whole game object, not only of the collider.
        this._boundsCollider.gameObject.layer = Game.PlayerBodyCollisionLayer;

        this._defaultColliderSize = (Vector2)Animator.Sprite.GetBoundsNotScaled().size;
        this.ColliderScale = this._colliderScale;
        
        var body = gameObject.AddComponent<Rigidbody>();
        body.isKinematic = true;
        body.useGravity = false;

        InitColors();
    }

    private bool InitColors()
    {
        if (_startColor != Color.clear)
        {
            return false;
        }

        _startColor = Animator.Sprite.color;
        _invisibleColor = _startColor;

        _invisibleColor.a = 0;

        return true;
    }

    private void HandleCollision(Collider other)
    {
        this._collisionEndTimer = TimeBetweenCollisionsThreshold;

        float yoffset;
        if (Direction.y != 0)
        {
            // Player offset along the push axis as a fraction of the zone size; forceLerp is 1
            // when the player is level with the wind and 0 at a full zone size or more away. E.g.
            // 50 units off in a 200 zone gives 0.25, so forceLerp is 0.75.
            yoffset = (Game.Player.transform.position.y - transform.position.y) / _zoneSize;
        }
        else
        {
            yoffset = (Game.Player.transform.position.x - transform.position.x) / _zoneSize;
        }

        float forceLerp = 1f - Mathf.Clamp01(Math.Abs(yoffset));
        float force = MathS.Lerp(Force.Min, Force.Max, forceLerp);
        // The force is applied on every enter and stay event.
        Game.Player.rigidbody.AddForce(Direction * force);
        this.BlowEffect.Show(forceLerp);

        var direction = (Vector2)(Game.Player.transform.position - this.BlowEffect.transform.position);
        // Turns the blow effect about z so that its up axis points toward the player in the XY
        // plane.
        this.BlowEffect.transform.LookAt(this.BlowEffect.transform.position + Vector3.forward, direction);
    }

    private void OnTriggerEnter(Collider other)
    {
        HandleCollision(other);
    }

    private void OnTriggerStay(Collider other)
    {
        HandleCollision(other);
    }

    protected virtual void OnCollisionEnded()
    {
        this.BlowEffect.Hide();
    }

    #endregion
}
