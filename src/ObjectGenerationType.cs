/// <summary>
/// Enum with two generation choices, CloseLinePoint and NextLinePoint, in that order.
/// </summary>
public enum ObjectGenerationType
{
    CloseLinePoint,
    NextLinePoint
}
