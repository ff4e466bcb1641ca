/*
 * A serializable integer 2D point. Widening to Vector2, or to Vector3 with z 0, is implicit.
 * Narrowing is explicit because it rounds each coordinate, so (1.5, 2.4) becomes (2, 2) and any z
 * is dropped.
 */
using System;
using UnityEngine;

[Serializable]
public struct Vector2Int
{
    public int x;
    public int y;

    public Vector2Int(int x, int y)
    {
        this.x = x;
        this.y = y;
    }

    public static implicit operator Vector2(Vector2Int v)
    {
        return new Vector2(v.x, v.y);
    }

    public static implicit operator Vector3(Vector2Int v)
    {
        return new Vector3(v.x, v.y, 0);
    }

    public static explicit operator Vector2Int(Vector2 v)
    {
        return new Vector2Int(Mathf.RoundToInt(v.x), Mathf.RoundToInt(v.y));
    }

    public static explicit operator Vector2Int(Vector3 v)
    {
        return new Vector2Int(Mathf.RoundToInt(v.x), Mathf.RoundToInt(v.y));
    }
}
