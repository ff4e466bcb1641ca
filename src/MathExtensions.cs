using System;

public static class MathExtensions
{
    /// <summary>
    /// Rounds half away from zero (2.5 -> 3, -2.5 -> -3), unlike Mathf.RoundToInt (half to even).
    /// </summary>
    public static int RoundArithmetic(float value)
    {
        return (int)Math.Round(value, MidpointRounding.AwayFromZero);
    }

    public static bool IsBetween(this float value, float min, float max)
    {
        return value >= min && value <= max;
    }
}
