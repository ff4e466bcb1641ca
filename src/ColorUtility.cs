/*
 * Opaque Color from 0–255 channels: Rgb(255, 51, 0) gives (1, 0.2, 0, 1).
 */
using UnityEngine;

public static class ColorUtility
{
    public static Color Rgb(int r, int g, int b)
    {
        return new Color(r / 255f, g / 255f, b / 255f, 1f);
    }
}
