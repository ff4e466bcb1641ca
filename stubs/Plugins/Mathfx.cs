// Replacement for the Mathfx interpolation helper: only Sinerp, written from its definition.
using UnityEngine;

public static class Mathfx
{
    // Eases out: Lerp(start, end, sin(value * pi / 2)).
    public static float Sinerp(float start, float end, float value)
    {
        return Mathf.Lerp(start, end, Mathf.Sin(value * Mathf.PI * 0.5f));
    }
}
