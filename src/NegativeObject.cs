/*
 * Shared behaviour for harmful world objects: a black score color, close-line-point generation,
 * and false for CanRandom. Configure places the object and, when its left edge would fall left of
 * the visible x, records a slide from that edge to its target x; it also sets up an optional
 * vertical bob range. OnEnable starts an appearance coroutine for the slide and a movement
 * coroutine for the bob. Each coroutine captures a counter value when it starts and stops once
 * Reset or a player collision bumps that counter, which cancels running animations. When an
 * Explosion particle system is assigned, it replaces the base disappearance, and Update
 * deactivates the object once the particles have finished.
 */
using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Base class for negative objects.
/// </summary>
public abstract class NegativeObject : WorldObject
{
    #region WorldObject implementation

    private static readonly Color _scoreColor = ColorUtility.Rgb(0, 0, 0);

    public override bool IsNegative
    {
        get
        {
            return true;
        }
    }

    public override Color ScoreColor
    {
        get
        {
            return _scoreColor;
        }
    }

    public override ObjectGenerationType GenerationType
    {
        get
        {
            return ObjectGenerationType.CloseLinePoint;
        }
    }

    public override bool CanRandom
    {
        get
        {
            return false;
        }
    }

    public override void Configure(Vector2Int pos, ObjectPosition objPos, ObjectSettings settings, int curVisibleX)
    {
        base.Configure(pos, objPos, settings, curVisibleX);

        int halfWidth = GetHalfWidth(settings);
        // The object then starts half a width right of the visible edge and slides to the
        // requested x; e.g. pos.x 100, half width 30, curVisibleX 90: 70 < 90, so _endX = 100 and
        // _startX = 120.
        if (pos.x - halfWidth < curVisibleX)
        {
            this._endX = pos.x;
            this._startX = curVisibleX + halfWidth;
            pos.x = this._startX;

            // An _xLerp of 0 marks a pending slide; OnEnable starts ApperanceCoroutine only while
            // _xLerp is below 1.
            this._xLerp = 0;
        }
        else
        {
            this._xLerp = 1;
            // No slide is needed, so any tilt left from an earlier slide is cleared.
            this.transform.eulerAngles = Vector3.zero;
        }
        

        if (settings.MovementHeightPercent != 0)
        {
            // Bob half-range is the larger of the two waypoint radii times the percent; e.g. radii
            // 200 and 300 with 0.1 give 30, so y moves between pos.y - 30 and pos.y + 30.
            int delta = (int)(Math.Max(objPos.LeftPoint.Radius, objPos.RightPoint.Radius) * settings.MovementHeightPercent);
            _tmpRange.Min = pos.y - delta;
            _tmpRange.Max = pos.y + delta;
            // _yMovement refers to this object's reused _tmpRange instance rather than to a new
            // range.
            this._yMovement = _tmpRange;

            // A random direction and phase make separate objects start at different points of the
            // bob.
            this._isMovingUp = UnityEngine.Random.Range(0, 2) == 0;
            this._yLerp = UnityEngine.Random.Range(0, 1f);
        }
        else
        {
            this._yMovement = null;
        }
        this.transform.localPosition = pos;

        // OnEnable does not fire again for an object that is already active, so the coroutines are
        // started by hand here.
        if (this.gameObject.activeInHierarchy)
        {
            OnEnable();
        }
    }

    #endregion

    #region CachedBehavior implementation

    protected override void Start()
    {
        base.Start();

        // The kinematic, gravity-free body lets the trigger colliders get physics events without
        // physics moving the object.
        var body = this.gameObject.AddComponent<Rigidbody>();
        body.isKinematic = true;
        body.useGravity = false;

        // These statics are computed once, on the first Start, from the world scale; zero marks
        // them as unset.
        if (_horizontalSpeedDistanceModifier == 0)
        {
            _horizontalSpeedDistanceModifier = 100 * Consts.World.Scale;
            _horizontalSlowdownDistance = 200 * Consts.World.Scale;
        }
    }

    protected virtual void OnEnable()
    {
        // Without Settings, which Configure provides, neither coroutine starts.
        if (this.Settings != null)
        {
            if (this._xLerp < 1)
            {
                this.StartCoroutine(ApperanceCoroutine());
            }

            if (this._yMovement != null && this.Settings.MovementSpeed > 0)
            {
                this.StartCoroutine(MovementCoroutine());
            }
        }
    }

    public override void Reset()
    {
        base.Reset();

        // Bumping both counters ends any running coroutine at its next check, because each
        // coroutine compares its captured value with the current one.
        this._movementCoroutineIndex++;
        this._appearanceCoroutineIndex++;

        this._yMovement = null;
        this._xLerp = 1;

        if (this.rigidbody != null)
        {
            this.rigidbody.isKinematic = true;
            this.rigidbody.Sleep();
        }

        // Shows the sprite again after PlayDisappearance hid it for an explosion.
        this.Animator.gameObject.SetActive(true);

        if (this.Explosion != null)
        {
            this.Explosion.Clear();
            this.Explosion.gameObject.SetActive(false);
        }
    }

    public override void ReturnToPool()
    {
        base.ReturnToPool();

        this._yMovement = null;
    }

    #endregion

    #region WorldObject overrides

    protected override void OnCollideWithPlayer()
    {
        base.OnCollideWithPlayer();

        // Freezes the slide and bob in place once the player hits the object.
        this._movementCoroutineIndex++;
        this._appearanceCoroutineIndex++;
    }

    protected override bool IsDisappearancePlaying()
    {
        if (this.Explosion == null)
        {
            return base.IsDisappearancePlaying();
        }

        // IsAlive(true) also counts child particle systems, so the disappearance lasts until every
        // part of the explosion is finished.
        return this.Explosion.gameObject.activeSelf && this.Explosion.IsAlive(true);
    }

    protected override void PlayDisappearance()
    {
        if (this.Explosion == null)
        {
            base.PlayDisappearance();
            return;
        }
        
        this.Animator.gameObject.SetActive(false);
        this.Explosion.gameObject.SetActive(true);

        // Clearing before Play(true) restarts the explosion and its children from empty.
        this.Explosion.Clear();
        this.Explosion.Play(true);
    }

    #endregion

    #region MonoBehaviour lifecycle

    protected virtual void Update()
    {
        // Once an explosion has finished but is still active, OnDeactivated is called from Update.
        if (this.Explosion != null && this.Explosion.gameObject.activeSelf && !this.Explosion.IsAlive(true))
        {
            OnDeactivated();
        }
    }

    #endregion

    #region Coroutines

    IEnumerator MovementCoroutine()
    {
        // Pre-incrementing claims a new counter value, which makes any older movement coroutine
        // stop.
        int index = ++this._movementCoroutineIndex;
        yield return null;
        // The loop also stops when the object's collider is disabled; a missing collider does not
        // stop it.
        while (index == this._movementCoroutineIndex && (this.collider == null || this.collider.enabled))
        {
            if (this._isMovingUp)
            {
                // _yLerp ping-pongs between 0 and 1 at MovementSpeed per second; e.g. speed 0.5
                // takes 2 seconds per sweep. SmoothStep clamps it, so a one-frame overshoot past 0
                // or 1 does not move the object outside the range.
                this._yLerp += (Time.deltaTime * this.Settings.MovementSpeed);
                if (this._yLerp >= 1)
                {
                    this._isMovingUp = false;
                }
            }
            else
            {
                this._yLerp -= (Time.deltaTime * this.Settings.MovementSpeed);
                if (this._yLerp <= 0)
                {
                    this._isMovingUp = true;
                }
            }

            var pos = transform.localPosition;
            pos.y = Mathf.SmoothStep(this._yMovement.Min, this._yMovement.Max, this._yLerp);
            transform.localPosition = pos;

            yield return null;
        }
    }

    IEnumerator ApperanceCoroutine()
    {
        int index = ++this._appearanceCoroutineIndex;
        yield return null;
        
        // Gives the lerp speed per second: the movement speed, or 0.4 for static objects, doubled
        // and capped at 0.8; e.g. MovementSpeed 0.3 gives 0.6, and 0 gives 0.8.
        float speed = (this.Settings.MovementSpeed > 0 ? this.Settings.MovementSpeed : StaticObjectAppearanceSpeed) * HorizontalSpeedMultiplier;
        if (speed > MaxHorizontalSpeed)
        {
            speed = MaxHorizontalSpeed;
        }

        // Faster objects start more tilted; e.g. speed 0.6 gives 0.75 of 15, which is 11.25
        // degrees.
        float startAngle = Mathf.Lerp(0, MaxRotationAngle, speed / MaxHorizontalSpeed);
        // Dividing by the slide length keeps the x velocity about the same for short and long
        // slides. When Configure chose the slide, _startX is greater than _endX, so the divisor is
        // positive.
        float speedMultiplier = _horizontalSpeedDistanceModifier / (this._startX - this._endX);
        speed *= speedMultiplier;

        // Small correction to adjust rotation angle with the object speed
        float slowdownDistance = _horizontalSlowdownDistance * (startAngle / MaxRotationAngle);
        // The tilt eases back only within this distance of _endX.
        float slowdownX = this._endX + slowdownDistance;

        _tmpVector3.Set(0, 0, startAngle);
        this.transform.eulerAngles = _tmpVector3;
        while (index == this._appearanceCoroutineIndex && this._xLerp < 1)
        {
            this._xLerp += (Time.deltaTime * speed);

            var pos = transform.localPosition;
            pos.x = Mathf.SmoothStep(this._startX, this._endX, this._xLerp);
            transform.localPosition = pos;

            if (pos.x < slowdownX)
            {
                // The angle goes from startAngle at slowdownX to 0 at _endX.
                _tmpVector3.Set(0, 0, Mathf.SmoothStep(startAngle, 0, (slowdownX - pos.x) / slowdownDistance));
                this.transform.eulerAngles = _tmpVector3;
            }

            yield return null;
        }
    }

    #endregion

    #region Animation consts

    private const int MaxRotationAngle = 15;
    private const float AngleChangeStartLerp = 0.6f;
    private const float HorizontalSpeedMultiplier = 2;
    private const float MaxHorizontalSpeed = 0.8f;
    private const float StaticObjectAppearanceSpeed = 0.4f;

    #endregion

    #region Fields

    public ParticleSystem Explosion;

    /// <summary>
    /// Holds null when the object does not bob.
    /// </summary>
    private Range<int> _yMovement;

    /// <summary>
    /// A coroutine keeps running only while its captured value matches these counters.
    /// </summary>
    private int _movementCoroutineIndex = 0;
    private int _appearanceCoroutineIndex = 0;

    private int _startX, _endX;
    private bool _isMovingUp = true;

    private float _yLerp;
    /// <summary>
    /// A value of 1 means the slide is finished or was not needed.
    /// </summary>
    private float _xLerp;

    private static float _horizontalSpeedDistanceModifier;

    private Range<int> _tmpRange = new Range<int>(0, 10);
    private Vector3 _tmpVector3 = Vector3.zero;
    private static float _horizontalSlowdownDistance;

    #endregion
}
