/// <summary>
/// The player's three states: in the air, on a point, or dying.
/// </summary>
public enum PlayerState
{
    InAir,
    OnPoint,
    Dying
}
