/// <summary>
/// Events that make the player talk; each name selects a balloon sprite.
/// </summary>
public enum PlayerTalkEvent
{
    ZeroHealth,
    Combo6,
    Combo12,
    Combo18,
    Combo24,
    LevelStart,
    NegativeObjectCollision,
    PlateauReached
}
