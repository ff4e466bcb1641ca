/*
 * Base for helpful pickups: not negative, generated at the next line point, starting with the
 * "Appearance" animation, and 10% narrower than the inherited half width; e.g. 50 becomes 45.
 */
using UnityEngine;

/// <summary>
/// Base class for positive objects.
/// </summary>
public abstract class PositiveObject : WorldObject
{
    #region WorldObject implementation

    public override bool IsNegative
    {
        get
        {
            return false;
        }
    }

    public override ObjectGenerationType GenerationType
    {
        get
        {
            return ObjectGenerationType.NextLinePoint;
        }
    }

    protected override string StartAnimationName
    {
        get
        {
            return "Appearance";
        }
    }

    public override int GetHalfWidth(ObjectSettings settings)
    {
        return (int)(base.GetHalfWidth(settings) * 0.9f);
    }

    #endregion
}
