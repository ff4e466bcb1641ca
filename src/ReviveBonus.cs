/*
 * Positive pickup with no health change that returns false for CanRandom, and it overrides nothing
 * else.
 */
using UnityEngine;

/// <summary>
/// Class that describes Revive bonus object behaviour.
/// </summary>
public class ReviveBonus : PositiveObject
{
    #region PositiveObject implementation
  
    public override ObjectType Type
    {
        get
        {
            return ObjectType.ReviveBonus;
        }
    }

    public override int HealthDelta
    {
        get
        {
            return 0;
        }
    }

    public override bool CanRandom
    {
        get
        {
            return false;
        }
    }

    #endregion
}
