/*
 * Regular waypoint that drives its bound sprites, lightning animator, optional center light and
 * sparks through the Waypoint lifecycle. Radius is stored by the base and also turned into
 * RadiusScale, relative to the external sprite's unscaled half-width. That scale is applied to
 * both bound sprites and broadcast to WaypointAnimator through RadiusScaleChanged. Fading in and
 * out is left to the animator, which hides the bounds container when a disappearance finishes. The
 * lightning clips run Appearance, Idle, Disappearance, advanced by the completion handler, with
 * _isStoppingLightning deciding what follows Appearance.
 */
using System;
using UnityEngine;

public class WaypointRegular : Waypoint
{
    public WaypointAnimator Animator;
    public GameObject BoundsContainer;
    public tk2dSprite BoundsExternal;
    public tk2dSprite BoundsInternal;
    public tk2dSpriteAnimator Lightning;
    public WaypointCenterLight CenterLight;
    public ParticleSystem Sparks;

    /// <summary>
    /// Zero means not measured yet; it is measured lazily from the external sprite the first time
    /// Radius is read or set.
    /// </summary>
    [NonSerialized]
    int _actualBoundsRadius; // This is unscaled
    [NonSerialized]
    bool _isStoppingLightning;
    [NonSerialized]
    bool _isDisabling;
    [NonSerialized]
    Vector3 _tmpScale = new Vector3(0, 0, 1);

    public override WaypointStyle Style
    {
        get
        {
            return WaypointStyle.Regular;
        }
    }

    public event EventHandler RadiusScaleChanged;
    public float RadiusScale { get; private set; }

    public override int Radius
    {
        get
        {
            // On the first read, assigning Radius runs the setter, so RadiusScale and the sprite
            // scales exist even if Radius was never set.
            if (_actualBoundsRadius == 0)
            {
                _actualBoundsRadius = GetActualRadius();
                Radius = _actualBoundsRadius;
            }
            return base.Radius;
        }
        set
        {
            if (_actualBoundsRadius == 0)
            {
                _actualBoundsRadius = GetActualRadius();
            }
            base.Radius = value;
            // If the external sprite's unscaled half-width is 64 and the radius is 96, RadiusScale
            // is 1.5 and both sprites get scale (1.5, 1.5, 1).
            RadiusScale = (float)value / _actualBoundsRadius;
            _tmpScale.x = RadiusScale;
            _tmpScale.y = RadiusScale;
            if (BoundsInternal != null)
            {
                BoundsInternal.scale = _tmpScale;
            }
            if (BoundsExternal != null)
            {
                BoundsExternal.scale = _tmpScale;
            }
            // Raised after the sprites are rescaled, so a running WaypointAnimator can recompute
            // its scale endpoints.
            RadiusScaleChanged.InvokeThreadSafe(this, EventArgs.Empty);
        }
    }

    public override void Configure(WaypointStyle style, WaypointType type, int radius, Line line, int lineIndex, bool isPlateau,
                                   int levelIndex, Stage stage, Level level, Vector3 pos, int direction, int rotationSpeed,
                                   WaypointSettings settings)
    {
        base.Configure(style, type, radius, line, lineIndex, isPlateau, levelIndex, stage, level, pos, direction, rotationSpeed, settings);
        if (BoundsInternal != null)
        {
            BoundsInternal.color = Type.Color;
        }
    }

    public override void Enable(bool immediate)
    {
        base.Enable(immediate);
        _isStoppingLightning = false;
        if (CenterLight != null)
        {
            CenterLight.Hide();
        }
        _isDisabling = false;
        // Init runs before the animator is played so that its radius subscription is in place.
        // Immediate mode only forces the alphas to 1; the scales come from the Radius setter.
        Animator.Init();
        IsCatchable = true;
        BoundsContainer.SetActive(true);
        Lightning.gameObject.SetActive(false);
        if (immediate)
        {
            Animator.AppearImmediate();
        }
        else
        {
            Animator.PlayAppearance();
        }
        if (Sparks != null)
        {
            Sparks.Clear();
            Sparks.gameObject.SetActive(false);
        }
    }

    public override bool Disable(bool immediate)
    {
        // A repeated Disable returns false without restarting the disappearance; Enable clears the
        // flag.
        if (_isDisabling)
        {
            return false;
        }
        _isDisabling = true;
        // Immediate mode hides the container at once. Otherwise the animator fades it out, and
        // Animator_DisappearanceCompleted hides it later.
        if (immediate)
        {
            BoundsContainer.SetActive(false);
            Animator.Stop();
        }
        else
        {
            Animator.PlayDisappearance();
        }
        base.Disable(immediate);
        return true;
    }

    public override void Reset()
    {
        Animator.Stop();
        base.Reset();
    }

    public override void Catch(Vector2 directionFromPlayer)
    {
        base.Catch(directionFromPlayer);
        StartLightning();
        if (Sparks != null)
        {
            Sparks.gameObject.SetActive(true);
            Sparks.Clear();
            Sparks.enableEmission = true;
            Sparks.Play();
        }
    }

    public override void Leave()
    {
        base.Leave();
        if (CenterLight != null)
        {
            // The center light fades in using the type's light color.
            CenterLight.Show(Type.LightColor);
        }
        StopLightning();
        if (Sparks != null)
        {
            Sparks.enableEmission = false;
        }
    }

    protected virtual int GetActualRadius()
    {
        // Half-width of the external sprite's unscaled bounds, truncated to int.
        return (int)BoundsExternal.GetBoundsNotScaled().extents.x;
    }

    protected void StartLightning()
    {
        Lightning.gameObject.SetActive(true);
        Lightning.Play("Appearance", true);
    }

    protected void StopLightning()
    {
        // The flag is set first, so every path ends in Disappearance. An inactive lightning object
        // plays Appearance, and the completion handler then switches to Disappearance. Idle
        // switches straight to Disappearance. A running Appearance is handed over by the
        // completion handler when it ends.
        _isStoppingLightning = true;
        if (!Lightning.gameObject.activeSelf)
        {
            StartLightning();
        }
        else if (Lightning.CurrentClip.name == "Idle")
        {
            Lightning.Play("Disappearance", false);
        }
    }

    protected override void Start()
    {
        base.Start();
        if (Animator != null)
        {
            // The handlers are attached in Start, once per object, not in Enable.
            Animator.DisappearanceCompleted += Animator_DisappearanceCompleted;
        }
        if (Lightning != null)
        {
            Lightning.AnimationCompleted += Lightning_AnimationCompleted;
        }
    }

    void Animator_DisappearanceCompleted(object sender, EventArgs e)
    {
        BoundsContainer.SetActive(false);
    }

    void Lightning_AnimationCompleted(tk2dSpriteAnimator animator, tk2dSpriteAnimationClip clip)
    {
        if (clip.name == "Disappearance")
        {
            // The end of Disappearance hides the lightning object; the end of Appearance either
            // loops Idle or heads to Disappearance if a stop was requested meanwhile.
            Lightning.gameObject.SetActive(false);
        }
        else if (clip.name == "Appearance")
        {
            if (_isStoppingLightning)
            {
                Lightning.Play("Disappearance", false);
            }
            else
            {
                Lightning.Play("Idle", true);
            }
        }
    }
}
