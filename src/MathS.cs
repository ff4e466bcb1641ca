/*
 * Linear interpolation: Lerp clamps t to 0..1, so Lerp(0, 10, 1.5) gives 10; LerpUnclamped gives
 * 15.
 */
using UnityEngine;

public static class MathS
{
    public static float Lerp(float a, float b, float t)
    {
        return a + (b - a) * Mathf.Clamp01(t);
    }

    public static float LerpUnclamped(float a, float b, float t)
    {
        return a + (b - a) * t;
    }
}
