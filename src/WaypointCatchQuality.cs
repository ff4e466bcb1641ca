/// <summary>
/// Immutable set of four values fixed by the constructor: a percentage, two flags about breaking a
/// combo on a fixed or a short hand, and a score size multiplier.
/// </summary>
public class WaypointCatchQuality
{
    public readonly float Percent;
    public readonly bool IsBreakComboOnFixedHand;
    public readonly bool IsBreakComboOnShortHand;
    public readonly float ScoreSizeMultilplier;

    public WaypointCatchQuality(float percent, bool isBreakComboOnFixedHand, bool isBreakComboOnShortHand, float scoreSizeMultilplier)
    {
        Percent = percent;
        IsBreakComboOnFixedHand = isBreakComboOnFixedHand;
        IsBreakComboOnShortHand = isBreakComboOnShortHand;
        ScoreSizeMultilplier = scoreSizeMultilplier;
    }
}
