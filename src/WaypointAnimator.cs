/*
 * Animates a waypoint's external and internal bound sprites from one progress value, _lerp, which
 * each Play method resets and Update advances. Regular appearance and disappearance fade both
 * sprites and scale them between endpoints tied to the point's radius, shaped by AppearanceCurve.
 * The disappearing variants fade only the external sprite along DisappearingAlphaCurve and scale
 * the internal one linearly, then hold on a countdown before stopping. Update advances only after
 * at least 1/25 s has built up, and the scale endpoints are recomputed from Point.RadiusScale
 * whenever it changes while the component is enabled. Each finished phase raises its own event.
 */
using System;
using UnityEngine;

public class WaypointAnimator : CachedBehaviour
{
    public AnimationCurve AppearanceCurve;
    public AnimationCurve DisappearingAlphaCurve;
    public WaypointRegular Point;

    /// <summary>
    /// Hold times counted down after disappearing-mode progress reaches 1: 0.8 s after an
    /// appearance, 1.7 s after a disappearance.
    /// </summary>
    const float DisappearingEnabledTime = 0.8f;
    const float DisappearingDisabledTime = 1.7f;
    /// <summary>
    /// Progress per second, so a full 0-to-1 run takes 0.7 s; a 0.04 s step adds about 0.057.
    /// </summary>
    const float DefaultSpeed = 1 / 0.7f;
    const float DisappearingSpeed = 1 / 0.75f;
    const float FrameTime = 1 / 25f; // 25 FPS
    const float VisibleAlpha = 1;
    const float InvisibleAlpha = 0;
    const float VisibleInternalScale = 1;
    const float InvisibleInternalScale = 0.125f;
    const float DisappearingInvisibleInernalScale = 0.2f;
    const float VisibleExternalScale = 1;
    const float InvisibleExternalScale = 1.5f;

    [NonSerialized]
    float _startAlpha;
    [NonSerialized]
    float _endAlpha;
    [NonSerialized]
    float _startExternalScale;
    [NonSerialized]
    float _endExternalScale;
    [NonSerialized]
    float _startInternalScale;
    [NonSerialized]
    float _endInternalScale;
    [NonSerialized]
    bool _isAppearance;
    [NonSerialized]
    bool _isDisappearing;
    [NonSerialized]
    float _disappearingTimer;
    /// <summary>
    /// Starts at 1, so Start disables the component unless a Play method has already reset the
    /// progress.
    /// </summary>
    [NonSerialized]
    float _lerp = 1;
    [NonSerialized]
    bool _isInitialized;
    [NonSerialized]
    float _timeSinceLastFrame;
    [NonSerialized]
    Vector3 _tmpVector3 = Vector3.zero;

    public event EventHandler AppearanceCompleted;
    public event EventHandler DisappearanceCompleted;
    public event EventHandler DisappearingDisappearanceCompleted;
    public event EventHandler DisappearingAppearanceTimerCompleted;
    public event EventHandler DisappearingDisappearanceTimerCompleted;

    /// <summary>
    /// The flags are set before UpdateScales because it picks its endpoints from them. A startLerp
    /// of 0.5 begins the animation halfway through.
    /// </summary>
    public void PlayDisappearingAppearance(float startLerp = 0)
    {
        _isAppearance = true;
        _isDisappearing = true;
        _disappearingTimer = DisappearingEnabledTime;
        _lerp = startLerp;
        UpdateScales();
        // Only the internal alpha is forced to 1; the external alpha is driven by the curve in
        // UpdateDisappearing.
        AppearImmediate(true);
        _timeSinceLastFrame = 0;
        // A zero step draws the pose at startLerp at once instead of waiting for the first
        // throttled Update.
        UpdateDisappearing(0);
        enabled = true;
    }

    public void PlayDisappearingDisappearance(float startLerp = 0)
    {
        _isAppearance = false;
        _isDisappearing = true;
        _disappearingTimer = DisappearingDisabledTime;
        _lerp = startLerp;
        UpdateScales();
        AppearImmediate(true);
        _timeSinceLastFrame = 0;
        UpdateDisappearing(0);
        enabled = true;
    }

    public void AppearImmediate(bool onlyInternal = false)
    {
        Color color;
        // The external sprite is optional and is skipped when absent.
        if (!onlyInternal && Point.BoundsExternal != null)
        {
            color = Point.BoundsExternal.color;
            // The color is written back only when the alpha actually differs.
            if (color.a != 1)
            {
                color.a = 1;
                Point.BoundsExternal.color = color;
            }
        }
        color = Point.BoundsInternal.color;
        if (color.a != 1)
        {
            color.a = 1;
            Point.BoundsInternal.color = color;
        }
    }

    public void PlayAppearance()
    {
        _isAppearance = true;
        _isDisappearing = false;
        _lerp = 0;
        // Only regular mode uses the alpha endpoints; disappearing mode takes its alpha from
        // DisappearingAlphaCurve.
        _startAlpha = InvisibleAlpha;
        _endAlpha = VisibleAlpha;
        UpdateScales();
        _timeSinceLastFrame = 0;
        UpdateRegular(0);
        enabled = true;
    }

    public void PlayDisappearance()
    {
        _isAppearance = false;
        _isDisappearing = false;
        _lerp = 0;
        _startAlpha = VisibleAlpha;
        _endAlpha = InvisibleAlpha;
        UpdateScales();
        _timeSinceLastFrame = 0;
        UpdateRegular(0);
        enabled = true;
    }

    public void Stop()
    {
        enabled = false;
        // Marks the animation as finished, so a later Start leaves the component disabled.
        _lerp = 1;
    }

    public void Init()
    {
        // Guards the subscription so repeated calls, from Start and from WaypointRegular.Enable,
        // attach the handler only once.
        if (_isInitialized)
        {
            return;
        }
        Point.RadiusScaleChanged += Point_RadiusScaleChanged;
        _isInitialized = true;
    }

    void Start()
    {
        Init();
        // If a Play call has already reset the progress before Start runs, the animation keeps
        // going; otherwise the component switches itself off.
        if (_lerp >= 1)
        {
            Stop();
        }
    }

    void Update()
    {
        // With 0.016 s frames, the third frame reaches 0.048 ≥ 0.04, so one step of 0.048 s is
        // applied and the accumulator is cleared.
        _timeSinceLastFrame += Time.deltaTime;
        if (_timeSinceLastFrame < FrameTime)
        {
            return;
        }
        if (_isDisappearing)
        {
            UpdateDisappearing(_timeSinceLastFrame);
        }
        else
        {
            UpdateRegular(_timeSinceLastFrame);
        }
        _timeSinceLastFrame = 0;
    }

    /// <summary>
    /// Disappearing mode sets only the internal endpoints, because the external sprite's scale is
    /// not animated there. With RadiusScale 2, a regular appearance grows the internal sprite from
    /// 0.25 to 2 and shrinks the external one from 3 to 2.
    /// </summary>
    void UpdateScales()
    {
        if (_isDisappearing)
        {
            if (_isAppearance)
            {
                _startInternalScale = Point.RadiusScale * DisappearingInvisibleInernalScale;
                _endInternalScale = Point.RadiusScale * VisibleInternalScale;
            }
            else
            {
                _startInternalScale = Point.RadiusScale * VisibleInternalScale;
                _endInternalScale = Point.RadiusScale * DisappearingInvisibleInernalScale;
            }
        }
        else
        {
            if (_isAppearance)
            {
                _startExternalScale = Point.RadiusScale * InvisibleExternalScale;
                _endExternalScale = Point.RadiusScale * VisibleExternalScale;
                _startInternalScale = Point.RadiusScale * InvisibleInternalScale;
                _endInternalScale = Point.RadiusScale * VisibleInternalScale;
            }
            else
            {
                _startExternalScale = Point.RadiusScale * VisibleExternalScale;
                _endExternalScale = Point.RadiusScale * InvisibleExternalScale;
                _startInternalScale = Point.RadiusScale * VisibleInternalScale;
                _endInternalScale = Point.RadiusScale * InvisibleInternalScale;
            }
        }
    }

    void UpdateRegular(float deltaTime)
    {
        _lerp += deltaTime * DefaultSpeed;
        // Progress is clamped before the curve is evaluated, but the curve's output is not
        // clamped, so a curve that overshoots makes alpha and scale overshoot too.
        float lerpValue = AppearanceCurve.Evaluate(Mathf.Clamp01(_lerp));
        float alpha = MathS.LerpUnclamped(_startAlpha, _endAlpha, lerpValue);
        if (Point.BoundsExternal != null)
        {
            Color color = Point.BoundsExternal.color;
            color.a = alpha;
            Point.BoundsExternal.color = color;

            float scale = MathS.LerpUnclamped(_startExternalScale, _endExternalScale, lerpValue);
            // Only X and Y are scaled; Z stays 1.
            _tmpVector3.Set(scale, scale, 1);
            Point.BoundsExternal.scale = _tmpVector3;
        }
        if (Point.BoundsInternal != null)
        {
            Color color = Point.BoundsInternal.color;
            color.a = alpha;
            Point.BoundsInternal.color = color;

            float scale = MathS.LerpUnclamped(_startInternalScale, _endInternalScale, lerpValue);
            _tmpVector3.Set(scale, scale, 1);
            Point.BoundsInternal.scale = _tmpVector3;
        }
        if (_lerp >= 1)
        {
            // Stop runs before the event, so a handler that starts another animation is not undone
            // afterwards.
            Stop();
            if (_isAppearance)
            {
                AppearanceCompleted.InvokeThreadSafe(this, EventArgs.Empty);
            }
            else
            {
                DisappearanceCompleted.InvokeThreadSafe(this, EventArgs.Empty);
            }
        }
    }

    /// <summary>
    /// Works in two phases. While progress is below 1 it animates; after that it counts down
    /// _disappearingTimer, and the countdown starts only on the step after progress reaches 1.
    /// </summary>
    void UpdateDisappearing(float deltaTime)
    {
        if (_lerp < 1)
        {
            _lerp += deltaTime * DisappearingSpeed;
            Color color = Point.BoundsExternal.color;
            float lerpValue;
            if (_isAppearance)
            {
                // An appearance runs the same alpha curve backwards: at _lerp 0.25 the curve is
                // read at 0.75.
                lerpValue = 1 - Mathf.Clamp01(_lerp);
            }
            else
            {
                lerpValue = Mathf.Clamp01(_lerp);
            }
            color.a = Mathf.Clamp01(DisappearingAlphaCurve.Evaluate(lerpValue));
            Point.BoundsExternal.color = color;

            // The internal scale follows raw linear progress rather than a curve.
            float scale = MathS.Lerp(_startInternalScale, _endInternalScale, _lerp);
            _tmpVector3.Set(scale, scale, 1);
            Point.BoundsInternal.scale = _tmpVector3;

            // Only a disappearance reports the end of this phase; an appearance reports only when
            // its timer ends.
            if (_lerp >= 1 && !_isAppearance)
            {
                DisappearingDisappearanceCompleted.InvokeThreadSafe(this, EventArgs.Empty);
            }
        }
        else
        {
            _disappearingTimer -= deltaTime;
            if (_disappearingTimer <= 0)
            {
                Stop();
                if (_isAppearance)
                {
                    DisappearingAppearanceTimerCompleted.InvokeThreadSafe(this, EventArgs.Empty);
                }
                else
                {
                    DisappearingDisappearanceTimerCompleted.InvokeThreadSafe(this, EventArgs.Empty);
                }
            }
        }
    }

    void Point_RadiusScaleChanged(object sender, EventArgs e)
    {
        // A stopped animator skips the update here; the next Play call runs UpdateScales anyway.
        if (enabled)
        {
            UpdateScales();
        }
    }
}
