/*
 * Positive pickup with no health change, an active time of 14 and true for CanRandom. Its speed
 * settings are one static instance, built by the first Start to run, so SpeedSettings returns null
 * until then.
 */
using UnityEngine;

/// <summary>
/// Class that describes Speed bonus object behaviour.
/// </summary>
public class SpeedBonus : PositiveObject
{
    #region PositiveObject implementation
  
    public override ObjectType Type
    {
        get
        {
            return ObjectType.SpeedBonus;
        }
    }

    public override int HealthDelta
    {
        get
        {
            return 0;
        }
    }

    private static PlayerSpeedSettings _speedSettings = null;

    public override PlayerSpeedSettings SpeedSettings
    {
        get
        {
            return _speedSettings;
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

    #region CachedBehavior implementation

    protected override void Start()
    {
        base.Start();

        if (_speedSettings == null)
        {
            // Unlike the negative objects' settings, this passes false first and values above 1.
            _speedSettings = new PlayerSpeedSettings(false, 1.2f, 1.4f, 1.3f, 1.4f);
        }
    }

    #endregion
}
