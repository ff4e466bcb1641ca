/*
 * A regular waypoint that repeatedly disappears and reappears, and is catchable only while its
 * BoundsContainer is active. Three animator events drive the cycle. When the appearance timer
 * ends, the disappearance plays. When the disappearance finishes, the container is hidden. When
 * the disappearance timer ends, the container is shown again and the appearance replays. The
 * static fields are shared by all instances, so successive immediate enables alternate between
 * starting in the appearing phase and the disappearing phase.
 */
using UnityEngine;
using System;


public class WaypointDisappearing : WaypointRegular
{
    #region Pseudo-Constants

    #endregion

    #region Static Pseudo-Readonly

    #endregion

    #region Variables

    [NonSerialized]
    private static bool _isStartFromAppearance = false; // Invert every time when we play a disappearing animation, so every instance gets aware of Appear and Disappear states

    [NonSerialized]
    private static UniqueRandom _appearanceRand = new UniqueRandom(0, 5);
    [NonSerialized]
    private static UniqueRandom _disappearanceRand = new UniqueRandom(0, 5);

    #endregion

    #region Properties

    public override WaypointStyle Style { get { return WaypointStyle.Disappearing; } }

    public override bool IsCatchable { get { return base.IsCatchable && BoundsContainer.activeSelf; } protected set { base.IsCatchable = value; } }

    #endregion

    #region Behaviour Functions

    protected override void Start()
    {
        base.Start();
        Animator.DisappearingDisappearanceCompleted += Animator_DisappearingDisappearanceCompleted;
        Animator.DisappearingAppearanceTimerCompleted += Animator_DisappearingAppearanceTimerCompleted;
        Animator.DisappearingDisappearanceTimerCompleted += Animator_DisappearingDisappearanceTimerCompleted;
    }

    public override void Enable(bool immediate)
    {
        // The base is always enabled with immediate set to true, whatever the caller passed.
        base.Enable(true);

        if (immediate)
        {
            // Play appearance or disappearance animation first
            if (_isStartFromAppearance) { Animator.PlayDisappearingAppearance((float)_appearanceRand.GetNext() / (_appearanceRand.Range.Max - 1)); }
            else { Animator.PlayDisappearingDisappearance((float)_disappearanceRand.GetNext() / (_disappearanceRand.Range.Max - 1)); }

            _isStartFromAppearance = !_isStartFromAppearance;
        }
        else
        {
            // When using additive waypoint, enable totally new waypoints
            Animator.PlayDisappearingAppearance(0f);
        }
    }

    #endregion

    #region Event Handlers

    private void Animator_DisappearingAppearanceTimerCompleted(object sender, EventArgs e)
    {
        // Only continues the cycle while still catchable, so a caught or disabled waypoint stops
        // disappearing.
        if (IsCatchable) { Animator.PlayDisappearingDisappearance(0f); }
    }

    private void Animator_DisappearingDisappearanceTimerCompleted(object sender, EventArgs e)
    {
        // Checks base.IsCatchable rather than the override, because the container is inactive at
        // this point and the override would report false.
        if (base.IsCatchable)
        {
            BoundsContainer.SetActive(true);
            Animator.PlayDisappearingAppearance(0f);
        }
    }
    
    private void Animator_DisappearingDisappearanceCompleted(object sender, EventArgs e)
    {
        BoundsContainer.SetActive(false);
    }

    #endregion
}
