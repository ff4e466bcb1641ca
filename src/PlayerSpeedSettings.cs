/// <summary>
/// Forces and speed limit of the player. The default (Consts.Player.DefaultSpeedSettings) is built from absolute
/// values; the objects' settings (bonus or malus) from multipliers of that default. Compared by reference.
/// </summary>
public class PlayerSpeedSettings
{
    // Argument order of both constructors (default values; AddForce acts for one 0.02 s step on a mass of 1):
    //   rotationForce - RotationForceNormalHand, swing force while held by a point (820, close to gravity's 840)
    //   jumpForce     - JumpForce, push along the velocity on release (7700: +154 px/s)
    //   dashForce     - DashForce, push of a dash (20000: +400 px/s)
    //   maxSpeed      - MaxSpeed, velocity limit (760 px/s); MaxSpeedSquare = MaxSpeed * MaxSpeed
    //   maxHandFactor - RotationForceMaxHand = RotationForceNormalHand * 1.25 with the longest hand
    //                   (the multiplier constructor scales both rotation forces by rotationForce)

    public PlayerSpeedSettings(bool isNegative, float rotationForce, float jumpForce, float dashForce, float maxSpeed, float maxHandFactor)
    {
        IsNegative = isNegative;
        RotationForceNormalHand = rotationForce;
        RotationForceMaxHand = rotationForce * maxHandFactor;
        JumpForce = jumpForce;
        DashForce = dashForce;
        MaxSpeed = maxSpeed;
        MaxSpeedSquare = maxSpeed * maxSpeed;
    }

    public PlayerSpeedSettings(bool isNegative, float rotationForce, float jumpForce, float dashForce, float maxSpeed)
    {
        var defaults = Consts.Player.DefaultSpeedSettings;
        IsNegative = isNegative;
        RotationForceNormalHand = defaults.RotationForceNormalHand * rotationForce;
        RotationForceMaxHand = defaults.RotationForceMaxHand * rotationForce;
        JumpForce = defaults.JumpForce * jumpForce;
        DashForce = defaults.DashForce * dashForce;
        MaxSpeed = defaults.MaxSpeed * maxSpeed;
        MaxSpeedSquare = MaxSpeed * MaxSpeed;
    }

    public bool IsNegative { get; private set; }
    public float JumpForce { get; private set; }
    public float DashForce { get; private set; }
    public float MaxSpeed { get; private set; }
    public float MaxSpeedSquare { get; private set; }
    public float RotationForceNormalHand { get; private set; }
    public float RotationForceMaxHand { get; private set; }
}
