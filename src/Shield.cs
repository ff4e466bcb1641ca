/*
 * Positive pickup with no health change, an active time of 14 and true for CanRandom; it keeps the
 * inherited speed settings.
 */
using UnityEngine;

/// <summary>
/// Class that describes Shield bonus object behaviour.
/// </summary>
public class Shield : PositiveObject
{
    #region PositiveObject implementation
  
    public override ObjectType Type
    {
        get
        {
            return ObjectType.Shield;
        }
    }

    public override int HealthDelta
    {
        get
        {
            return 0;
        }
    }

    public override float ActiveTime
    {
        get
        {
            return 14;
        }
    }

    public override bool CanRandom
    {
        get
        {
            return true;
        }
    }

    #endregion
}
