/// <summary>
/// Class that describes Land bonus bonus behaviour.
/// </summary>
using UnityEngine;

public class LandBonus : PositiveObject
{
    #region PositiveObject implementation
  
    public override ObjectType Type
    {
        get
        {
            return ObjectType.LandBonus;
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
            return true;
        }
    }

    public override float ActiveTime
    {
        get
        {
            return 14f;
        }
    }

    /// <summary>
    /// Shared by all land bonuses and left at 0 until the first Start computes them from the world
    /// scale.
    /// </summary>
    public static int PushOutMinForce;
    public static int PushOutMaxForce;

    #endregion

    #region CachedBehavior implementation
    private static PlayerSpeedSettings _speedSettings = null;

    protected override void Start()
    {
        base.Start();

        // A zero maximum means the bounds are not set yet, so only the first Start fills them;
        // e.g. world scale 0.5 gives 4500 and 12500.
        if (PushOutMaxForce == 0)
        {
            PushOutMinForce = (int)(9000 * Consts.World.Scale);
            PushOutMaxForce = (int)(25000 * Consts.World.Scale);
        }
    }

    #endregion
}
