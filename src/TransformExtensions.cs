/*
 * Extension methods that overwrite one or two coordinates of a Transform's position and keep the
 * rest. Each copies the Vector3, edits it and assigns it back, because a Vector3 returned by a
 * property is a copy and cannot be changed in place. ReplaceXY and ReplaceZ work in world space;
 * the others work in the parent's local space.
 */
using UnityEngine;

public static class TransformExtensions
{
    public static void ReplaceXLocal(this Transform transform, float x)
    {
        var pos = transform.localPosition;
        pos.x = x;
        transform.localPosition = pos;
    }

    public static void ReplaceYLocal(this Transform transform, float y)
    {
        var pos = transform.localPosition;
        pos.y = y;
        transform.localPosition = pos;
    }

    public static void ReplaceZLocal(this Transform transform, float z)
    {
        var pos = transform.localPosition;
        pos.z = z;
        transform.localPosition = pos;
    }

    public static void ReplaceXYLocal(this Transform transform, float x, float y)
    {
        var pos = transform.localPosition;
        pos.x = x;
        pos.y = y;
        transform.localPosition = pos;
    }

    public static void ReplaceXYLocal(this Transform transform, Vector2 xy)
    {
        ReplaceXYLocal(transform, xy.x, xy.y);
    }

    public static void ReplaceXY(this Transform transform, Vector2 xy)
    {
        var pos = transform.position;
        pos.x = xy.x;
        pos.y = xy.y;
        transform.position = pos;
    }

    public static void ReplaceZ(this Transform transform, float z)
    {
        var pos = transform.position;
        pos.z = z;
        transform.position = pos;
    }
}
