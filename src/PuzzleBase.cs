/*
 * Base for puzzle pickups: no health change, an "Idle" start animation and false for CanRandom.
 * Its disappearance also plays a serialized particle system, which Reset clears and hides.
 */
using UnityEngine;

public abstract class PuzzleBase : PositiveObject
{
    #region WorldObject implementation

    public override int HealthDelta
    {
        get
        {
            return 0;
        }
    }

    protected override string StartAnimationName
    {
        get
        {
            return "Idle";
        }
    }

    public override bool CanRandom
    {
        get
        {
            return false;
        }
    }

    public override void Reset()
    {
        base.Reset();
        // The particle field must be assigned in the inspector, because Reset and
        // PlayDisappearance use it without a null check.
        this._disapperanceParticles.Clear();
        this._disapperanceParticles.gameObject.SetActive(false);
    }

    protected override void PlayDisappearance()
    {
        base.PlayDisappearance();

        _disapperanceParticles.gameObject.SetActive(true);
        this._disapperanceParticles.Clear();
        this._disapperanceParticles.Play();
    }

    public override int GetHalfWidth(ObjectSettings settings)
    {
        // This stacks on PositiveObject's 0.9; e.g. a WorldObject half width of 50 becomes 45,
        // then 63.
        return (int)(base.GetHalfWidth(settings) * 1.4f);
    }

    #endregion

    #region Fields

    [SerializeField]
    private ParticleSystem _disapperanceParticles;

    #endregion
}
