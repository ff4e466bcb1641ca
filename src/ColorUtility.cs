using UnityEngine;

public static class ColorUtility
{
    /// <summary>
    /// Opaque colour from 0-255 components.
    /// </summary>
    public static Color Rgb(int r, int g, int b)
    {
        return new Color(r / 255f, g / 255f, b / 255f, 1f);
    }
}
