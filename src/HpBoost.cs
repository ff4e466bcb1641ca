/*
 * Positive pickup whose overrides report the HpBoost type, a health change of +100, the default
 * player speed settings from Consts, and true for CanRandom.
 */
using UnityEngine;

public class HpBoost : PositiveObject
{
    #region WorldObject implementation
  
    public override ObjectType Type
    {
        get
        {
            return ObjectType.HpBoost;
        }
    }

    public override int HealthDelta
    {
        get
        {
            return 100;
        }
    }

    public override PlayerSpeedSettings SpeedSettings
    {
        get
        {
            return Consts.Player.DefaultSpeedSettings;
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
