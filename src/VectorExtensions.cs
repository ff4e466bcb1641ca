using UnityEngine;

public static class VectorExtensions
{
    public static Vector3 MulitplyXY(this Vector3 vector, float multiplier)
    {
        return new Vector3(vector.x * multiplier, vector.y * multiplier, vector.z);
    }

    /// <summary>
    /// Clockwise angle in degrees [0, 360) to turn from <paramref name="from"/> to <paramref name="to"/>
    /// (i.e. the angle of <paramref name="from"/> measured counterclockwise from <paramref name="to"/>).
    /// </summary>
    public static float Angle(this Vector2 from, Vector2 to)
    {
        var angle = (Mathf.Atan2(from.y, from.x) - Mathf.Atan2(to.y, to.x)) * Mathf.Rad2Deg;
        return angle < 0 ? angle + 360f : angle;
    }
}
